using System;
using Jalbelio.Base;
using UnityEngine;


/// <summary>
/// Insertable object is the object, that should fit into slot.
/// The children of the insertable object must be only Slots.
/// </summary>
///
/// <remarks>
/// All Replacer GameObjects, that's the GameObjects with graphic prefabs to insert into slots must have this script.
/// Graphic objects are for instance CardView or CanvasView
/// </remarks>
///
public class Insertable : LanmeLia
{
    /// <summary>
    /// A slot and an insertable fit when at least one label is equal in both arrays; the comparison
    /// is case-sensitive.
    /// </summary>
    public string[] labels;

    public Insertable()
    {
    }

    public bool Fits(Slot slot)
    {
        return slot.Fits(this);
    }

    public string[] GetLabels()
    {
        return labels;
    }

    /// <summary>
    /// Used in the manager's mismatch exceptions to show which labels failed to match.
    /// </summary>
    public override String ToString()
    {
        string text = gameObject.name + " labels : ";
        if (labels != null && labels.Length > 0) {
            foreach (String label in labels)
            {
                text += label + " ";
            }
        }

        return text;
    }
}
