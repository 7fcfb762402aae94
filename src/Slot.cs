using System;
using Jalbelio.Base;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This script should be attached to slot gameObjects.
/// Each slot has some labels which identify the type of slot. 
/// <see cref="Insertable"/>
/// </summary>
///
/// <example>
/// Example: RightSlot gameObject has a CardView script attached.
/// The Slot will be set a searchLabel which is equal to the name of the GameObject
/// </example>
///
/// <remarks>
/// All Slot Gamebjects must have the Slot.cs attached
/// </remarks>
[DisallowMultipleComponent]
public class Slot : Insertable
{
    /// <summary>
    ///   <para>Event called after gameobject is attached into this slot, to be able to do something after view is attached to the slot.</para>
    ///   <see cref="SlotManager.AfterAttach"/>
    /// </summary>
    public UnityEvent AtAttached;

    public Slot()
    {
    }

    /// <summary>
    /// Null label arrays on either side never fit. Empty arrays also never fit, because the loops
    /// find nothing.
    /// </summary>
    public bool Fits(Insertable insertable)
    {
        if (labels == null || insertable.labels == null)
        {
            Logger.Info("labels are null");
            return false;
        }
        foreach (String insertableLabel in insertable.GetLabels())
        {
            foreach (String slotLabel in GetLabels())
            {
                if (slotLabel.Equals(insertableLabel))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SendToBack()
    {
        // Earlier siblings draw first in Unity UI, so this puts the slot behind the others under
        // the same parent.
        transform.SetAsFirstSibling();
    }

    public void BringToFront()
    {
        transform.SetAsLastSibling();
    }

    
}
