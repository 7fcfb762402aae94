/*
 * Classifies a single touch or a mouse drag as a left or right swipe and stores the result in the
 * static SwipeDirection. DetectSwipe reads per-frame input, so it must run each frame to catch the
 * press and release. It records the start position on touch-began or mouse-down. On release, it
 * takes the drag vector, rejects drags shorter than MinSwipeLength and tests the normalised
 * direction against left and right. With touch, a result persists until the next release; with the
 * mouse, it is reset to None on each frame with no press.
 */
using UnityEngine;

public class SwipeManager
{

	private class GetCardinalDirections
	{
		public static readonly Vector2 Up = new Vector2( 0,  1);
		public static readonly Vector2 Down = new Vector2( 0, -1);
		public static readonly Vector2 Right = new Vector2( 1,  0);
		public static readonly Vector2 Left = new Vector2(-1,  0);
		public static readonly Vector2 UpRight = new Vector2( 1,  1);
		public static readonly Vector2 UpLeft = new Vector2(-1,  1);
		public static readonly Vector2 DownRight = new Vector2( 1,  -1);
		public static readonly Vector2 DownLeft = new Vector2(-1,  -1);
	}
	/// <summary>
	/// Measured in screen pixels, as touch and mouse positions are.
	/// </summary>
	public float MinSwipeLength= 5f;
	private Vector2 _firstPressPos;
	private Vector2 _secondPressPos;
	private Vector2 _currentSwipe;

	public static Swipe SwipeDirection;

	public SwipeManager ()	{	}

	public void DetectSwipe(){
		
		float posMenu = Camera.main.ViewportToWorldPoint (new Vector3 (1, 0, 0)).x;
		float posCam = Camera.main.ViewportToWorldPoint (new Vector3 (1, 0, 0)).x;

		if(posMenu == posCam){
		}

		if(Input.touches.Length > 0){

			Touch t = Input.GetTouch(0);
			if(t.phase == TouchPhase.Began)
			{
				_firstPressPos = new Vector2(t.position.x,t.position.y);
			}

			if(t.phase == TouchPhase.Ended ){
				_secondPressPos = new Vector2(t.position.x,t.position.y );
				// The Vector3 becomes a Vector2 on assignment, dropping z.
				_currentSwipe = new Vector3( _secondPressPos.x - _firstPressPos.x, _secondPressPos.y - _firstPressPos.y);
				// Drags shorter than 5 pixels by default count as no swipe.
				if( _currentSwipe.magnitude < MinSwipeLength ){
					SwipeDirection =  Swipe.None;
					return;
				}
				_currentSwipe.Normalize();

				// A dot product above 0.5 means within 60 degrees of the axis. Example: (-30,10)
				// normalises to about (-0.95,0.32), giving 0.95 and so Left. A mostly vertical
				// drag matches neither test and leaves SwipeDirection as it was.
				if( Vector2.Dot(_currentSwipe, GetCardinalDirections.Left) > 0.5f) {
					SwipeDirection = Swipe.Left;
					return;
				}
				if( Vector2.Dot(_currentSwipe, GetCardinalDirections.Right) > 0.5f) {
					SwipeDirection = Swipe.Right;
					return;
				}
			}

		}else{
			
			// The else branch clears the result on every frame without a new press, including the
			// release frame before it is set again below.
			if(Input.GetMouseButtonDown(0)){
				_firstPressPos = new Vector2(Input.mousePosition.x,Input.mousePosition.y);
			}
			else
				SwipeDirection =  Swipe.None;

			if(Input.GetMouseButtonUp(0)){
				_secondPressPos = new Vector2(Input.mousePosition.x,Input.mousePosition.y);
				_currentSwipe = new Vector3( _secondPressPos.x - _firstPressPos.x, _secondPressPos.y - _firstPressPos.y);
				if( _currentSwipe.magnitude < MinSwipeLength ){
					SwipeDirection =  Swipe.None;
					return;
				}
				_currentSwipe.Normalize();

				if( Vector2.Dot(_currentSwipe, GetCardinalDirections.Left) > 0.5f) {
					SwipeDirection = Swipe.Left;
					return;
				}
				if( Vector2.Dot(_currentSwipe, GetCardinalDirections.Right) > 0.5f) {
					SwipeDirection = Swipe.Right;
					return;
				}
			}
			
		}

	}
}
