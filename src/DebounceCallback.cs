/*
 * Calls a callback once per burst of triggers, after throttleTime seconds with no new trigger. It
 * does this by rewinding and replaying a paused, endlessly looping DOTween tween. The callback
 * runs when a loop step completes, and it pauses the tween first so that it fires once.
 * ForceFinish runs that same path straight away.
 */
using System;
using DG.Tweening;

public class DebounceCallback : ThrottleCallback {
	protected Tween timer;

	public DebounceCallback (Action callback, string debugName) : base (callback, debugName) {
		int i = 0;
		// The tween only counts a local from 0 to 100 and is kept for its timing. SetLoops(-1)
		// keeps it alive after each step so that Trigger can restart it.
		timer = DOTween.To (() => i, x => i = x, 100, throttleTime).OnStepComplete(ActuallyCallTheCallback).SetLoops(-1).SetId("DebounceCallback" + debugName).SetEase(Ease.Linear).SetDelay(0).Pause().OnPlay(() => {if (debug) Log("OnPlay " + debugName);});
	}

	public DebounceCallback (Action callback, float throttleTime, string debugName = "") : base (callback, debugName) {
		int i = 0;
		this.debugName = debugName;
		this.throttleTime = throttleTime;
		timer = DOTween.To (() => i, x => i = x, 100, throttleTime).OnStepComplete(ActuallyCallTheCallback).SetLoops(-1).SetId("DebounceCallback" + debugName).SetEase(Ease.Linear).SetDelay(0).Pause().OnPlay(() => {if (debug) Log("OnPlay " + debugName);});
	}

	public override void Trigger () {
		if (debug) Log("Trigger " + debugName);
		// Records whether this trigger cut short a wait that was already running.
		ignoredTrigger = timer.IsPlaying();
		timer.Pause();
		timer.Restart();
		timer.PlayForward();
	}

	public void ForceFinish() {
		ActuallyCallTheCallback();
	}

	protected void ActuallyCallTheCallback () {
		timer.Pause();
		if (debug) Log("ActuallyCallTheCallback " + debugName);
		if (callback != null) {
			callback();
		}
	}
}
