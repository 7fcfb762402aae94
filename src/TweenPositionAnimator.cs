using Jalbelio.Base;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Additional Animator to get game object move in steps. e.g. diagonal movements with two points on x and y
/// States are imported from MovementStepList in WorldBoard
/// Can be used via Start Command in Animator. Callback is triggered at the end
/// </summary>
[
	DisallowMultipleComponent
]
public class TweenPositionAnimator : LanmeLia {
	/// <summary>
	/// True from the first step until the callback runs or a forced stop.
	/// </summary>
	public bool isRunning {get;private set;}
	private BoardChannel.AtFinish callback;
	private List<TweenPositionAnimatorStep> stepsRemaining;
	private bool useLocalPosition;
	private Tweener tween;
	
	/// <summary>
	/// Throws if a run is active; the single step is wrapped in a new list.
	/// </summary>
	public void AnimateAtPosition(TweenPositionAnimatorStep oneStep, BoardChannel.AtFinish callback, bool useLocalPosition = false) {
		if (isRunning) {
			throw new UnityException("Another Animation is already running on this object " + gameObject.name);
		}
		
		this.stepsRemaining = new List<TweenPositionAnimatorStep>() {oneStep};
		this.callback = callback;
		this.useLocalPosition = useLocalPosition;
		InitAndStart();
	}
	
	/// <summary>
	/// The given list is consumed in place: steps are removed as they run, and a forced stop clears
	/// it.
	/// </summary>
	public void AnimateAtPosition(List<TweenPositionAnimatorStep> stepsRemaining, BoardChannel.AtFinish callback, bool useLocalPosition = false) {
		if (isRunning) {
			throw new UnityException("Another Animation is already running on this object " + gameObject.name);
		}
		
		this.stepsRemaining = stepsRemaining;
		this.callback = callback;
		this.useLocalPosition = useLocalPosition;
		InitAndStart();
	}
	
	void InitAndStart() {
		if (useLocalPosition) {
			CalculateLocalPositionBeforeStart();
		}
		NextStep();
	}
	
	// typically needed for Canvas elements (e.g. Cards), since world elements have been already converted to local in ConvertWorldMovementStepsToLocal
	void CalculateLocalPositionBeforeStart() {
		foreach(TweenPositionAnimatorStep step in this.stepsRemaining) {
			// Needs a parent transform; each step's world target is converted into the parent's
			// local space once, before the run.
			step.localPosition = this.gameObject.transform.parent.InverseTransformPoint(step.worldPosition);
		}
	}
	
	void NextStep() {
		isRunning = true;
		if(this.stepsRemaining.Count > 0) {
			TweenPositionAnimatorStep currentStep = this.stepsRemaining[0];
			this.stepsRemaining.RemoveAt(0);
			
			// Do not animate when duration is 0
			if (currentStep.duration == 0) {
				if (useLocalPosition) {
					this.gameObject.transform.localPosition = currentStep.localPosition;
				} else {
					this.gameObject.transform.position = currentStep.worldPosition;
				}
				NextStep(); // nothing to wait for
			} else {
				if (useLocalPosition) {
					tween = this.transform.DOLocalMove(currentStep.localPosition, currentStep.duration);
				} else {
					tween = this.transform.DOMove(currentStep.worldPosition, currentStep.duration);
				}
				tween.SetDelay(currentStep.delay);
				tween.SetEase(currentStep.easeType);		// has to be set at least
				tween.OnComplete(()=>{
					tween = null; // so that StopIfRunning works
					NextStep();
				});
				tween.PlayForward();
			}
		} else {
			isRunning = false;
			// Called with true on normal completion and with false from ForceStopIfRunning.
			this.callback(true);
		}
	}
	
	void OnDestroy() {
		if (tween != null && tween.IsPlaying()) {
			tween.Kill();
			tween = null;
		}
	}
	
	public void ForceStopIfRunning(bool callCallback = true) {
		if (isRunning) {
			this.stepsRemaining.Clear();
			// tween is null during a zero-duration step or after OnComplete nulls it.
			tween.Kill();
			isRunning = false;
			if (callCallback) {
				this.callback(false); // not finished, cancel
			}
		}
	}
}

/// <summary>
/// One movement step. worldPosition is fixed at creation; localPosition is filled in only for
/// local-space runs.
/// </summary>
public class TweenPositionAnimatorStep {
	
	public TweenPositionAnimatorStep(Vector3 worldPosition, float duration, Ease easeType = Ease.Linear, float delay = 0) {
		this.worldPosition = worldPosition;
		this.duration = duration;
		this.easeType = easeType;
		this.delay 		= delay;
	}
	
	public Vector3 worldPosition {get; private set;}
	public float duration {get; private set;}
	public Ease easeType {get; private set;}
	public Vector3 localPosition;
	public float delay { get; private set; }
}
