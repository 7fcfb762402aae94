/*
 * Runs an end-game countdown shown as m:ss, with remainingSeconds driven by a DOTween sequence.
 * The sequence waits half a second, then runs a linear leg that lasts the soon duration, then a
 * callback that may publish Elapsed20SecondsTimer. After that comes a linear leg down to zero and
 * a final callback that hides the object and publishes ElapsedEndGameTimer on endManagerBus.
 * Durations and flags come from EndGameTimerMHModule, fetched once and cached. Global PauseGame
 * and ResumeGame pause and replay the sequence, and BeforeStopGame kills it and removes this
 * object's global listeners.
 */
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
	public class EndGameTimerManager : Jalbelio.Base.LanmeLia
	{
        /// <summary>
        /// Receives both elapsed events, so it has to be assigned before the sequence reaches its
        /// callbacks.
        /// </summary>
        public IEventBus endManagerBus;

        [SerializeField] private Text endGameTimerText;
        [SerializeField] private Text timeUnitText;
        /// <summary>
        /// Starting point of the countdown; the first leg ends at totalTime minus the soon
        /// duration.
        /// </summary>
        private int totalTime;
        /// <summary>
        /// Seconds shown on screen; the tweens write it and UpdateEndGameTimerText reads it.
        /// </summary>
        private int remainingSeconds;
        private Sequence internalTween;

        private EndGameTimerMHModule endGameTimerMHModule;
        private bool sendEndGameFasterEvent = true;

        void Start()
        {
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        EndGameTimerMHModule GetModule()
        {
            if(endGameTimerMHModule == null)
            {
                endGameTimerMHModule = GetMHModule<EndGameTimerMHModule>();
            }

            return endGameTimerMHModule;
        }

        public void AddMinutesToCounter(int minutes, bool isFromNarrowLoss = false)
		{
            // Remaining time is added on top of totalTime, then capped at the configured duration.
            // Example: after the timer elapsed both are 0, so 2 minutes gives 120; with totalTime
            // 180, 30 remaining and 1 minute, 270 is capped to 180.
            totalTime += remainingSeconds + (minutes * 60);
            if(totalTime > GetModule().end_game_timer_duration.AsInt)
            {
                totalTime = GetModule().end_game_timer_duration.AsInt;
            }
            remainingSeconds = totalTime;

            if(isFromNarrowLoss)
            {
                sendEndGameFasterEvent = false;
            }
            else
            {
                sendEndGameFasterEvent = GetModule().end_game_soon.AsBool;
            }

            StartTimer(isFromNarrowLoss);
		}

        public void StartTimer(bool isFromNarrowLoss = false)
        {
            gameObject.SetActive(true);
            // A fresh start resets to the full duration; a narrow-loss start keeps whatever
            // AddMinutesToCounter set, even zero.
            if(!isFromNarrowLoss && remainingSeconds == 0)
            {
                SetSecondsToCount(GetModule().end_game_timer_duration.AsInt);
            }

            if(isFromNarrowLoss)
            {
                sendEndGameFasterEvent = false;
            }
            else
            {
                sendEndGameFasterEvent = GetModule().end_game_soon.AsBool;
            }

            UpdateEndGameTimerText();

            int seconds = GetModule().end_game_soon_duration.AsInt;
            if(GetModule().end_game_soon_random_duration.AsBool)
            {
                // Unity's int Random.Range excludes the max, so the defaults 5 and 15 give 5 to 14
                // seconds.
                seconds = UnityEngine.Random.Range(GetModule().end_game_soon_random_duration_min.AsInt, GetModule().end_game_soon_random_duration_max.AsInt);
            }

            // Kills the previous sequence so two tweens never write remainingSeconds at once.
            if(internalTween != null)
            {
                internalTween.Kill();
            }

            internalTween = DOTween.Sequence();

            internalTween.AppendInterval(0.5f);

            // Tweens from the current remainingSeconds to totalTime minus seconds over that many
            // seconds; with 180 and 20 the display goes from 180 to 160 in 20 s, and the next leg
            // takes 160 to 0 in 160 s.
            internalTween.Append(DOTween.To(() => remainingSeconds, x => remainingSeconds = x, totalTime - seconds, seconds)
                .SetEase(Ease.Linear)
                .OnUpdate(UpdateEndGameTimerText));

            internalTween.AppendCallback(EndGameFaster);

            internalTween.Append(DOTween.To(() => remainingSeconds, x => remainingSeconds = x, 0, totalTime - seconds)
                .SetEase(Ease.Linear)
                .OnUpdate(UpdateEndGameTimerText));

            internalTween.AppendCallback(AtEndGameTimerElapsed);

            // Independent update ignores Time.timeScale, so pausing happens only through the
            // PauseGame and ResumeGame handlers.
            internalTween.SetUpdate(UpdateType.Normal, true);

            internalTween.Play();
        }

        private void AtEndGameTimerElapsed()
		{
            // Unity's overloaded null check avoids touching a destroyed object, but the event is
            // still published.
            if(this != null)
            {
                totalTime = 0;
                gameObject.SetActive(false);
            }
			endManagerBus.Publish<BoardChannel.ElapsedEndGameTimer>(new BoardChannel.ElapsedEndGameTimer());
        }

        private void EndGameFaster()
        {
            if(sendEndGameFasterEvent)
            {
                endManagerBus.Publish<BoardChannel.Elapsed20SecondsTimer>(new BoardChannel.Elapsed20SecondsTimer());
            }
        }

        private void SetSecondsToCount(int seconds)
        {
            totalTime = seconds;
            remainingSeconds = totalTime;
        }

        private void UpdateEndGameTimerText()
        {
            // Example: 125 gives 2:05 with the minutes label, and 45 gives 0:45 with the seconds
            // label.
            int minutes = remainingSeconds / 60;
            int seconds = remainingSeconds % 60;
            endGameTimerText.text = minutes.ToString() + ":" + seconds.ToString("00");

            if(timeUnitText != null)
            {
                if(minutes > 0)
                {
                    timeUnitText.text = Language.Get("END_GAME_TIMER_MINUTES");
                }
                else
                {
                    timeUnitText.text = Language.Get("END_GAME_TIMER_SECONDS");
                }
            }
        }

        private void FinishTimer()
		{
            if(this != null)
            {
                totalTime = 0;
                remainingSeconds = 0;
                gameObject.SetActive(false);
                internalTween.Kill();
            }
			
            Jalbelio.Events.EventBus.Instance.RemoveAllListeners(this);
        }

		private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			try
			{
                // Exceptions are logged here so they don't escape the BeforeStopGame handler.
                FinishTimer();
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            internalTween.Pause();
        }

        private void AtResumeGame(GameChannel.ResumeGame e)
        {
            internalTween.Play();
        }
    }
}
