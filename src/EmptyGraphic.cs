using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty graphic. Used from raycast walls
/// </summary>
public class EmptyGraphic : Graphic
{
    /// <summary>
    /// Draws no geometry, yet as a Graphic it can still be a raycast target and catch pointer
    /// events.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
