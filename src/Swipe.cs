/// <summary>
/// The horizontal swipe SwipeManager detected, or None for a gesture too short to count.
/// </summary>
public enum Swipe
{
	None,
	Left,
	Right
}
