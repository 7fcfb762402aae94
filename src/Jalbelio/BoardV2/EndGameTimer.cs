/*
 * Runs a board's end-game countdown as a DOTween sequence and reports each whole-second change
 * through timerUpdate. The board events StartEndGameTimer and StartNarrowLossTimer both go through
 * AddSecondsToCounter. It adds time to what is left, caps the total, rebuilds the sequence with
 * InitTimer and plays it. The sequence counts down in two linear stages and publishes board events
 * at the stage boundary and at zero. Global pause, resume and before-stop events pause, resume or
 * kill the sequence, and CustomRelease kills it and drops all subscribers.
 */
using DG.Tweening;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Sound;

namespace Jalbelio.BoardV2
{
    public class EndGameTimer : SolitaireBoardComponent
    {
        public delegate void TimerUpdate(int remainingSeconds);
        public event TimerUpdate timerUpdate;

        private EndGameTimerMHModule endGameTimerMHModule;

        private Sequence internalTween;
        private int totalTime;
        private int remainingSeconds;
        /// <summary>
        /// -1 never equals a real second count, so the first TweenUpdate after a reset always
        /// notifies.
        /// </summary>
        private int lastRemainingTime = -1;

        public EndGameTimer(SolitaireBoardModel boardModel) : base(boardModel)
        {
            endGameTimerMHModule = GetMHModule<EndGameTimerMHModule>();

            AddListeners();
        }

        protected override void CustomRelease()
        {
            if (internalTween != null)
                internalTween.Kill();

            timerUpdate = null;

            EventBus.Instance.RemoveAllListeners(this);
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

            myBoard.myBus.AddListener<BoardChannel.StartEndGameTimer>(this, AtEndGameTimerStart);
            myBoard.myBus.AddListener<BoardChannel.StartNarrowLossTimer>(this, AtNarrowLossTimerStart);
        }

        /// <summary>
        /// Builds a paused sequence with five steps. It waits 0.5 s, then counts linearly from
        /// totalTime down to totalTime - fasterDuration over fasterDuration seconds. Next comes the
        /// optional faster-stage event, then a linear count to 0 over the remaining seconds, then
        /// TimerFinish. E.g. 60 and 20 count 60 to 40 over 20 s, then 40 to 0 over 40 s, dropping
        /// one per second.
        /// </summary>
        private void InitTimer(int totalDuration, int fasterDuration, bool sendFasterEvent)
        {
            totalTime = totalDuration;
            remainingSeconds = totalTime;
            lastRemainingTime = -1;

            TweenUpdate(totalTime);

            // Killing the previous sequence first keeps two sequences from writing the same
            // remainingSeconds field.
            if (internalTween != null)
                internalTween.Kill();
            internalTween = DOTween.Sequence();
            internalTween.AppendInterval(0.5f);
            internalTween.Append(DOTween.To(() => remainingSeconds, x => { remainingSeconds = x; TweenUpdate(remainingSeconds); }, totalTime - fasterDuration, fasterDuration).SetEase(Ease.Linear));
            internalTween.AppendCallback(() => { if (sendFasterEvent) TimerFasterFinish(); });
            internalTween.Append(DOTween.To(() => remainingSeconds, x => { remainingSeconds = x; TweenUpdate(remainingSeconds); }, 0, totalTime - fasterDuration).SetEase(Ease.Linear));
            internalTween.AppendCallback(() => TimerFinish());
            // Independent update: the sequence runs on unscaled time, unaffected by
            // Time.timeScale.
            internalTween.SetUpdate(UpdateType.Normal, true);
            internalTween.Pause();
            internalTween.OnKill(() =>
            {
                Log("Killing end game timer!");
            });
        }

        private void TweenUpdate(int remainingTime)
        {
            // The tween setter runs every frame, often with the same integer, so only changes are
            // passed on to listeners.
            if (remainingTime != lastRemainingTime)
            {
                lastRemainingTime = remainingTime;

                if (timerUpdate != null)
                    timerUpdate(remainingTime);
            }
        }

        private void TimerFasterFinish()
        {
            myBoard.myBus.Publish<BoardChannel.Elapsed20SecondsTimer>(new BoardChannel.Elapsed20SecondsTimer());
        }

        private void TimerFinish()
        {
            myBoard.myBus.Publish<BoardChannel.ElapsedEndGameTimer>(new BoardChannel.ElapsedEndGameTimer());
        }

        private void StartTimer()
        {
            Log("Starting timer " + totalTime);
            internalTween.Play();
        }

        private void FinishTimer()
        {
            totalTime = 0;
            remainingSeconds = 0;

            // Kill(false) stops without completing, so the pending TimerFinish callback does not
            // fire; a paused sequence is left in place.
            if (internalTween != null && internalTween.IsPlaying())
                internalTween.Kill(false);
        }

        private void AddSecondsToCounter(int totalDuration, int fasterDuration, bool sendFasterEvent)
        {
            // Adds the new duration to the time left, then caps it at the configured end-game
            // duration.
            totalTime = remainingSeconds + totalDuration;

            if (totalTime > endGameTimerMHModule.end_game_timer_duration.AsInt)
                totalTime = endGameTimerMHModule.end_game_timer_duration.AsInt;

            // E.g. 30 s left plus 120 s against a 90 s cap gives 90, and the rebuilt sequence
            // starts from this value.
            remainingSeconds = totalTime;

            InitTimer(totalTime, fasterDuration, sendFasterEvent);
            StartTimer();
        }

        // Events

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            FinishTimer();
        }

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            if (internalTween != null && internalTween.IsPlaying())
                internalTween.Pause();
        }

        private void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (internalTween != null && !internalTween.IsPlaying())
                internalTween.Play();
        }

        private void AtEndGameTimerStart(BoardChannel.StartEndGameTimer e)
        {
            bool isLocalPlayer = true;
            int totalDuration = endGameTimerMHModule.end_game_timer_duration.AsInt;
            int fasterDuration = endGameTimerMHModule.end_game_soon_duration.AsInt;

            if(endGameTimerMHModule.end_game_soon_random_duration.AsBool)
            {
                int minDuration = endGameTimerMHModule.end_game_soon_random_duration_min.AsInt;
                int maxDuration = endGameTimerMHModule.end_game_soon_random_duration_max.AsInt;
                // Unity's integer Random.Range excludes maxDuration, so the result lies between
                // min and max - 1.
                fasterDuration = Random.Range(minDuration, maxDuration);
            }

            // The faster-stage event is published only when the timer was started for the local
            // player.
            var sendFasterEvent = (e.player.isLocalPlayer == isLocalPlayer);

            AddSecondsToCounter(totalDuration, fasterDuration, sendFasterEvent);
        }

        private void AtNarrowLossTimerStart(BoardChannel.StartNarrowLossTimer e)
        {
            // With fasterDuration 0 the first stage has zero length and no faster event is sent,
            // so the whole time counts down in the second stage.
            AddSecondsToCounter((e.minutes * 60), 0, false);
        }
    }
}
