using System;
using UnityEngine;

/// <summary>
/// Runs its callback at once on Trigger and ignores the triggers that follow within throttleTime,
/// so a repeated click runs the action once.
/// </summary>
public class ThrottleCallback {
	protected Action callback;
	protected string debugName;
	public float throttleTime = 0.5f;
	public bool debug = false;
	/// <summary>
	/// Whether the last Trigger was ignored.
	/// </summary>
	public bool ignoredTrigger;
	protected float lastCallTime = float.NegativeInfinity;

	public ThrottleCallback (Action callback, string debugName = "") {
		this.callback = callback;
		this.debugName = debugName;
	}

	public virtual void Trigger () {
		float now = Time.realtimeSinceStartup;
		ignoredTrigger = now - lastCallTime < throttleTime;
		if (ignoredTrigger) {
			if (debug) Log("Ignored " + debugName);
			return;
		}
		lastCallTime = now;
		if (debug) Log("Trigger " + debugName);
		if (callback != null) {
			callback();
		}
	}

	protected void Log (string message) {
		Debug.Log("[ThrottleCallback] " + message);
	}
}
