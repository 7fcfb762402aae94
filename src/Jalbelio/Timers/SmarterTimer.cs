/*
 * Reuses SmarterCountdown's status and display logic but drives the value with one speed-based
 * linear tween. The tween moves currentValueSeconds from startValueSeconds to endValueSeconds at
 * one unit per second, in either direction. Each update calls Refresh, which clamps the value,
 * recomputes the display and finishes at the end value. Pausing keeps the tween, so resuming
 * continues from the current value.
 */
using DG.Tweening;
using UnityEngine;

namespace Jalbelio.Timers
{
	public class SmarterTimer : SmarterCountdown
	{
		protected DG.Tweening.Tween internalTween;

		protected int currentValueSeconds;

		public int startValueSeconds;

		public int endValueSeconds;

		public bool runInBackground;

		public SmarterTimer(string debugName, int? forcedTickSeconds = null)
			: base(debugName, forcedTickSeconds)
		{
		}

		public override void StartCount()
		{
			// Resets the status to Waiting so the base guard accepts repeated starts; this raises
			// StatusChanged if the status was different.
			CurrentStatus = Status.Waiting;
			currentValueSeconds = startValueSeconds;
			base.StartCount();
		}

		public bool IsTimerFromLowToHigh()
		{
			return startValueSeconds < endValueSeconds;
		}

		public override void Refresh()
		{
			bool shouldStop = false;
			if (IsTimerFromLowToHigh())
			{
				// The clamp bounds are ordered by direction, so Mathf.Clamp gets min ≤ max in both
				// branches.
				countSecondsCurrentStep = Mathf.Clamp(currentValueSeconds, startValueSeconds, endValueSeconds);

				shouldStop = currentValueSeconds >= endValueSeconds;
			}
			else
			{
				countSecondsCurrentStep = Mathf.Clamp(currentValueSeconds, endValueSeconds, startValueSeconds);


				shouldStop = currentValueSeconds <= endValueSeconds;
			}
			RecalculateDisplayPeriods();


			// The finish check comes after the display update, so the end value is shown before
			// the status becomes Finished.
			if (shouldStop)
			{
				StopCount();
				CurrentStatus = Status.Finished;
			}
		}

		/// <summary>
		/// RecalculateDisplayPeriods calls this when the tick length changes; here that only pauses
		/// and replays the same tween, so the tick length does not set the update rate.
		/// </summary>
		protected override void restartInternalTimer()
		{
			StopCount();
			// The tween is built once; later calls only play the existing one.
			if (internalTween == null)
			{
				currentValueSeconds = startValueSeconds;
				internalTween = DOTween.To(
						() => { return currentValueSeconds; },
						x => { currentValueSeconds = x; }, endValueSeconds, 1f)
					.SetId<DG.Tweening.Tween>("countdown_" + debugName + this.GetHashCode())
					.OnUpdate(() =>
					{
						Refresh();
					})
					.SetSpeedBased()
					.SetEase(Ease.Linear)
					.SetUpdate(runInBackground);
			}
			internalTween.Play<DG.Tweening.Tween>();
		}

		protected override void StopInternalTimer()
		{
			if (internalTween != null && internalTween.IsPlaying())
			{
				internalTween.Pause<DG.Tweening.Tween>();
			}
		}
	}
}
