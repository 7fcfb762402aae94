/*
 * Counts seconds upward at one unit per second with a linear, speed-based tween on
 * countSecondsCurrentStep. It runs toward countToSeconds, or toward int.MaxValue when that is 0.
 * The constructor builds the tween paused, and StartCount plays it. OnUpdate calls Refresh, which
 * raises OnTimeUpdate only when the integer value changes, and OnComplete raises
 * OnStopWatchFinished. StopCount and completion both drop the tween, after which StartCount
 * rebuilds it from the current count.
 */
using System;
using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.Timers
{
	public class SmarterStopwatch : TimeCounter, ICounter
	{
		public class TimeUpdateEvent : UnityEvent<SmarterStopwatch>
		{
		}

		private DG.Tweening.Tween internalTween;

		protected int startValue;

		protected int countToSeconds;

		/// <summary>
		/// Passed to SetUpdate, which makes the tween ignore Time.timeScale when true.
		/// </summary>
		protected bool runInBackground;

		/// <summary>
		/// The last value reported, so OnTimeUpdate fires once per whole-second change rather than
		/// on every frame.
		/// </summary>
		protected int lastKnownValue;

		public TimeUpdateEvent OnTimeUpdate = new TimeUpdateEvent();

		public UnityEvent OnStopWatchFinished = new UnityEvent();

		public SmarterStopwatch(int startValue = 0, int countToSeconds = 0, bool runInBackground = false)
		{
			this.countSecondsCurrentStep = startValue;
			this.countToSeconds = countToSeconds;
			this.runInBackground = runInBackground;
			InitTween();
		}

		public SmarterStopwatch(string debugName, int startValue = 0, int countToSeconds = 0, bool runInBackground = false)
		{
			this.countSecondsCurrentStep = startValue;
			this.debugName = debugName;
			this.countToSeconds = countToSeconds;
			this.runInBackground = runInBackground;
			InitTween();
		}

		protected void InitTween()
		{
			// With SetSpeedBased the 1f is a speed, so the value rises one unit per second
			// whatever the distance to the target.
			internalTween = DOTween.To(() =>
				{
					return countSecondsCurrentStep;
				},
				(int x) =>
				{
					countSecondsCurrentStep = x;
				},
				(countToSeconds == 0) ? int.MaxValue : countToSeconds,
				1f)
				.SetEase(Ease.Linear)
				.SetSpeedBased()
				.OnStart(Started)
				.OnUpdate(Refresh)
				.OnComplete(Finished)
				.SetUpdate(runInBackground);
			if (debugName != string.Empty)
			{
				internalTween.id = debugName + "Tween";
			}
			// Built paused, so creating a stopwatch does not start counting.
			internalTween.Pause<DG.Tweening.Tween>();
		}

		protected void Started()
		{
			lastKnownValue = countSecondsCurrentStep;
			timeSpan = new TimeSpan(0, 0, countSecondsCurrentStep);
			OnTimeUpdate.Invoke(this);
		}

		protected void Finished()
		{
			// Clearing the tween lets a later StartCount rebuild it.
			internalTween = null;
			OnStopWatchFinished.Invoke();
		}

		public void StartCount()
		{
			if (internalTween == null)
			{
				InitTween();
			}
			internalTween.Play<DG.Tweening.Tween>();
		}

		public void StopCount()
		{
			if (internalTween == null)
			{
				// Stop, pause and resume without a tween only log a warning and return.
				Logger.Warn("SmarterStopwatch " + debugName + " trying to stop but not running!");
				return;
			}
			internalTween.Kill(false);
			internalTween = null;
		}

		public void PauseCount()
		{
			if (internalTween == null)
			{
				Logger.Warn("SmarterStopwatch " + debugName + " trying to pause but not running!");
				return;
			}
			internalTween.Pause<DG.Tweening.Tween>();
		}

		public void ResumeCount()
		{
			if (internalTween == null)
			{
				Logger.Warn("SmarterStopwatch " + debugName + " trying to resume but not running!");
				return;
			}
			internalTween.PlayForward();
		}

		public void Refresh()
		{
			if (countSecondsCurrentStep != lastKnownValue)
			{
				lastKnownValue = countSecondsCurrentStep;
				timeSpan = new TimeSpan(0, 0, countSecondsCurrentStep);
				OnTimeUpdate.Invoke(this);
			}
		}

		/// <summary>
		/// Discards any current tween and at once plays a fresh one from startValue toward the same
		/// target.
		/// </summary>
		public void RestartFromValue(int startValue)
		{
			if (internalTween != null)
			{
				internalTween.Kill(false);
			}
			countSecondsCurrentStep = startValue;
			InitTween();
			internalTween.Play<DG.Tweening.Tween>();
		}
	}
}
