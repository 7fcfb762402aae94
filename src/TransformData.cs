using UnityEngine;

/// <summary>
/// A RectTransform's rect, kept so a cell's layout can be restored.
/// </summary>
public class TransformData
{
	public Rect rect;
}
