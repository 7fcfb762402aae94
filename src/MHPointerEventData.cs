using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The pointer data of a touch or drag step with its positions in world space, where the
/// board's cards move (BoardChannel calls it TorleMex).
/// </summary>
public class MHPointerEventData
{
	public Vector3 worldPositionPress;
	public Vector3 worldPositionCurrent;

	public MHPointerEventData(PointerEventData e)
	{
		worldPositionPress = ToWorld(e.pressPosition);
		worldPositionCurrent = ToWorld(e.position);
	}

	/// <summary>
	/// Without a camera the screen and the world share their coordinates.
	/// </summary>
	private static Vector3 ToWorld(Vector2 screenPosition)
	{
		Camera camera = Camera.main;
		return camera == null ? (Vector3)screenPosition : camera.ScreenToWorldPoint(screenPosition);
	}
}
