/*
 * Counts down countToSeconds seconds of real time from the moment StartCount is called. Each tick
 * recomputes the remaining seconds from Time.realtimeSinceStartup instead of summing ticks, so
 * time spent paused still counts when ResumeCount runs. A looping DOTween tween, found by an id
 * built from debugName and the hash code, calls Refresh once per secondsBetweenUpdates. Refresh
 * sets the remaining seconds, moves the status to Finished at zero, and lets
 * RecalculateDisplayPeriods pick the next tick length and raise StepChanged.
 */
using System;
using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.Timers
{
	public class SmarterCountdown : TimeCounter, ICounter
	{
		public enum Status
		{
			Waiting,
			Started,
			Finished
		}

		public class StatusUnityEvent : UnityEvent<Status>
		{
		}

		public class StringUnityEvent : UnityEvent<SmarterCountdown>
		{
		}

		protected Status _currentStatus;

		public StatusUnityEvent StatusChanged = new StatusUnityEvent();

		public int countToSeconds = 86400;

		public StringUnityEvent StepChanged = new StringUnityEvent();

		/// <summary>
		/// When set, RecalculateDisplayPeriods uses this as the tick length instead of deriving it
		/// from the periods on display.
		/// </summary>
		public int? forcedTickSeconds;

		/// <summary>
		/// Length of one loop of the internal tween; it starts at 0, so the first
		/// RecalculateDisplayPeriods always sees a change and starts the tween.
		/// </summary>
		protected float secondsBetweenUpdates;

		protected float timeRealStartedCount;

		public SmarterCountdown(string debugName, int? forcedTickSeconds = null)
		{
			this.debugName = debugName;
			this.forcedTickSeconds = forcedTickSeconds;
		}

		public Status CurrentStatus
		{
			get
			{
				return this._currentStatus;
			}
			set
			{
				var currentStatus = this._currentStatus;
				if (currentStatus != value)
				{
					this._currentStatus = value;
					StatusChanged.Invoke(value);
				}
			}
		}

		public virtual void StartCount()
		{
			// Only a Waiting counter may start; nothing in this class sets the status back to
			// Waiting, so a second call throws.
			if (CurrentStatus != Status.Waiting)
			{
				throw new UnityException("Try to start a new SmarterCountdown " + debugName + " , currentStatus = " + CurrentStatus);
			}

			timeRealStartedCount = Time.realtimeSinceStartup;
			CurrentStatus = Status.Started;
			ResumeCount();
		}

		public void StopCount()
		{
			StopInternalTimer();
		}

		public void PauseCount()
		{
			StopInternalTimer();
		}

		public void ResumeCount()
		{
			Refresh();
			restartInternalTimer();
		}

		public virtual void Refresh()
		{
			var time = Time.realtimeSinceStartup;
			// Example: countToSeconds 90 and 30.4 s elapsed gives round(59.6) = 60; the clamp
			// keeps the result within 0..countToSeconds.
			countSecondsCurrentStep = Mathf.Clamp(Mathf.RoundToInt(countToSeconds - (time - timeRealStartedCount)), 0, countToSeconds);
			if (countSecondsCurrentStep <= 0)
			{
				StopCount();
				CurrentStatus = Status.Finished;
			}
			RecalculateDisplayPeriods();
		}

		protected virtual void restartInternalTimer()
		{
			// Kills any tween with the same id first, so a restart never leaves two loops running.
			StopCount();
			var fakeValue = 0f;
			// The tweened value is only a dummy; OnStepComplete fires Refresh at the end of each
			// loop, and SetLoops(-1) repeats until the tween is killed.
			DOTween.To(() => fakeValue, x => fakeValue = x, 1000f, secondsBetweenUpdates)
				.SetId("countdown_" + debugName + this.GetHashCode())
				.OnStepComplete(() =>
				{
					Refresh();
				})
				.SetLoops(-1)
				.Play();
		}

		protected virtual void StopInternalTimer()
		{
			DOTween.Kill("countdown_" + debugName + this.GetHashCode(), false);
		}

		/// <summary>
		/// Recalculates the display periods.
		/// </summary>
		protected void RecalculateDisplayPeriods()
		{
			timeSpan = TimeSpan.FromSeconds(countSecondsCurrentStep);
			int tickTime = 1;
			Period? firstIrereallywanttoshow = null;
			if (!forcedTickSeconds.HasValue)
			{

				// The scan runs from day down to second, and the last assignment wins. Example
				// with periodsDisplayCount 2 and 1 day 3 h 0 min 5 s: day is first, so the
				// threshold is minute. Day sets 3600, hour sets 60, zero minutes are skipped, and
				// second is below the threshold, so the tick is 60.
				foreach (Period per in periodsAsReversedList)
				{

					if (GetValueFor(per) > 0)
					{
						if (!firstIrereallywanttoshow.HasValue)
						{
							firstIrereallywanttoshow = per;
						}

						if (per >= (firstIrereallywanttoshow.Value - periodsDisplayCount))
						{
							if (per == Period.second)
							{
								tickTime = 1;
							}
							else
							{
								tickTime = periodsToSeconds[per - 1];
							}
						}
					}
				}
			}
			else
			{
				tickTime = forcedTickSeconds.Value;
			}

			// The timer restarts only when the tick length changes, so a running loop is not reset
			// on every tick.
			if (tickTime != secondsBetweenUpdates)
			{
				secondsBetweenUpdates = tickTime;
				restartInternalTimer();
			}

			StepChanged.Invoke(this);
		}

		public override string ToString()
		{
			return string.Format("[SmarterCountdown: Name={0} CurrentStatus={1}]", debugName, CurrentStatus);
		}
	}
}
