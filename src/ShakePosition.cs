/*
 * Shakes a RectTransform horizontally whenever its CustomEvent fires. Play builds a DOTween
 * Sequence that moves right and left by distancePerc of the width, loops times. It then returns to
 * the stored anchored position in half a loop's time. Stop also runs on completion: it pauses the
 * sequence, restores the stored position and invokes onComplete.
 */
using UnityEngine;
using Jalbelio.Base;
using DG.Tweening;

public class ShakePosition : TriggerCustom {

	public byte loops = 3;
	public float loop_duration = 0.03f; // per loop
	public UnityEngine.Events.UnityEvent onComplete;
	public UnityEngine.Events.UnityEvent onStart;

	public float distancePerc = 0.05f;
	protected DG.Tweening.Sequence  runningRotateAnim;
	protected Vector2 			oldPosition;
	protected RectTransform 	rectTr;
	// Use this for initialization

	void Start(){
		base.Start();
		rectTr 	=  GetComponent<RectTransform>();
		CustomEvent.AddListener(Play);
	}

	public void Play(){
		// Stopping first puts a shake that is still running back at its rest position, so the new
		// shake measures from there and not from a point mid-swing.
		Stop();

		if (onStart != null)
			onStart.Invoke();
			
		runningRotateAnim   = DG.Tweening.DOTween.Sequence();

		// For example, a width of 200 and distancePerc of 0.05 give 10 units to each side.
		float width = rectTr.GetWidthFromLocalCorners() * distancePerc;

		oldPosition = rectTr.anchoredPosition;

		Vector2 rightPos = new Vector2(1,0) * width + oldPosition;
		Vector2 leftPos = new Vector2(-1,0) * width + oldPosition;

        this.Log("ShakePosition", "oldPosition" + oldPosition.ToString());
		this.Log("ShakePosition", "width/distance" + rectTr.GetWidthFromLocalCorners()  + "/"+width);
		this.Log("ShakePosition", "right/left" + rightPos  + "/"+leftPos);

		for(int i = 0; i<loops; i++){
			
			runningRotateAnim.Append( rectTr.DOAnchorPos(rightPos,loop_duration) );
			runningRotateAnim.Append( rectTr.DOAnchorPos(leftPos,loop_duration) );
		}
		
		// With the defaults, the whole shake takes 3 × 2 × 0.03 + 0.015 = 0.195 seconds.
		runningRotateAnim.Append( rectTr.DOAnchorPos(oldPosition,loop_duration/2f) );

		runningRotateAnim.OnComplete(Stop);
		runningRotateAnim.PlayForward();
	}

	public void Stop(){

		// Only a running shake has a stored position to restore.
		if(runningRotateAnim != null){
			runningRotateAnim.Pause();
			runningRotateAnim = null;
			rectTr.anchoredPosition = oldPosition;
		}

		oldPosition = Vector3.zero;

		if (onComplete != null)
			onComplete.Invoke();
	}
}
