/*
 * Drives automatic hints from DOTween timers that restart after each player card move. A paused
 * initial sequence calls CheckFirstHint after availableCardMoveFirstTime seconds and
 * CheckSecondHint once noCardMoveFirstTime seconds have passed. Whichever of the two shows a hint
 * starts a paused, endlessly looping sequence that calls CheckHint every hintLoopTime seconds.
 * Game events and board-bus events flip the enabled flag and restart, stop or kill the timers.
 * Each timer callback checks enabled before acting, and CustomRelease kills both sequences and
 * nulls their fields.
 */
using System;
using DG.Tweening;
using Jalbelio.BoardV2.Animations;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardV2.Hint
{
    public class AutoHint : SolitaireBoardComponent, IMoveCallbackListener
    {
        /// <summary>
        /// Gates the timer callbacks and the per-move callbacks. Start, resume and resume-auto-hint
        /// set it true. Pause, pause-auto-hint, stop and auto-win set it false.
        /// </summary>
        public bool enabled { get; private set; }

        protected Sequence initialTimer;
        protected Sequence loopTimer;

        /// <summary>
        /// Delays in seconds, which split-test data can overwrite. The constructor reads them once
        /// when it builds the sequences, so later changes to these fields don't alter existing
        /// timers.
        /// </summary>
        public int availableCardMoveFirstTime = 6;
        public int noCardMoveFirstTime = 10;
        public int hintLoopTime = 10;

        public AutoHint(SolitaireBoardModel boardModel) : base(boardModel)
        {
            // Registered before the sequences are built, so that split-test values set during this
            // call replace the defaults before the intervals below read them.
            RequestValuesForSplitTests();

            this.initialTimer = DOTween.Sequence();
            // With the defaults, CheckFirstHint runs at 6 s, then a 10 - 6 = 4 s interval follows,
            // so CheckSecondHint runs 10 s after Play.
            this.initialTimer.AppendInterval(availableCardMoveFirstTime);
            this.initialTimer.AppendCallback(() =>
            {
                if (enabled)
                {
                    CheckFirstHint();
                }
            });
            this.initialTimer.AppendInterval(noCardMoveFirstTime - availableCardMoveFirstTime);
            this.initialTimer.AppendCallback(() =>
            {
                if (enabled)
                {
                    CheckSecondHint();
                }
            });
            // Kept paused here; it is played only from RestartTimer.
            this.initialTimer.Pause();

            this.loopTimer = DOTween.Sequence();
            this.loopTimer.AppendInterval(hintLoopTime);
            this.loopTimer.AppendCallback(() =>
            {
                if (enabled)
                {
                    CheckHint();
                }
            });
            // A loop count of -1 repeats forever until the sequence is rewound or killed. Only
            // CheckFirstHint or CheckSecondHint start it playing.
            this.loopTimer.SetLoops(-1);
            this.loopTimer.Pause();

            AddEventBusListeners();
            AddBoardBusListeners();
        }

        private void RequestValuesForSplitTests()
        {
            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<SplitTests.SplitTestsManager>>(this,
                ev =>
                {
                    // Without split-test data the three fields keep their defaults.
                    if (ev.instance.HasData())
                    {
                        availableCardMoveFirstTime = ev.instance.GetCurrentData().GetValueFor("auto_hint_available_moves_time", "6").AsInt;
                        noCardMoveFirstTime = ev.instance.GetCurrentData().GetValueFor("auto_hint_no_moves_time", "10").AsInt;
                        hintLoopTime = ev.instance.GetCurrentData().GetValueFor("auto_hint_repeat_time", "10").AsInt;
                    }
                });
        }

        private void AddEventBusListeners()
        {
            Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            Events.EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            Events.EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            Events.EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            Events.EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
        }

        protected virtual void AddBoardBusListeners()
        {
            myBoard.myBus.AddListener<AutoHintChannel.PauseAutoHint>(this, AtPauseAutoHint);
            myBoard.myBus.AddListener<AutoHintChannel.ResumeAutoHint>(this, AtResumeAutoHint);
            myBoard.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
        }

        // Interface

        public void AttachListeners(MovePayload movePayload)
        {
            // Moves made before the game has started get no hint callbacks, so they don't restart
            // the countdown.
            if (!GameKlondikeBase.Instance.gameStarted)
                return;
            
            // Hint is it's own move, ignore it
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
                return;

            // The callbacks are attached per payload. One fires when the move is accepted, the
            // other when its animation ends, and both can restart the countdown.
            movePayload.animationFinished += AtAnimationFinished;
            movePayload.validCallback += AtValidMove;
        }

        private void AtValidMove(MovePayload movePayload)
        {
            if (!enabled)
                return;
            
            // Hint is it's own move, ignore it
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
                return;

            // Only restart for card moves or initial drag (where moveCardType is changed from CardTap to DragStart)
            if (movePayload.IsCardMove() || movePayload.moveCardType == MovePayload.Type.DragStart)
            {
                // A drag start only clears the hint currently shown. The countdown restarts on the
                // card move that follows.
                CancelAutoHintAnimation();

                if (movePayload.moveCardType != MovePayload.Type.DragStart)
                {
                    RestartTimer();
                }
            }
        }

        private void AtAnimationFinished(MovePayload movePayload)
        {
            if (!enabled)
                return;
            
            // Hint is it's own move, ignore it
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
                return;

            // Restarting again when the animation ends makes the idle delay count from when the
            // board settles, not from when the move was accepted.
            if (movePayload.IsCardMove())
            {
                CancelAutoHintAnimation();

                if (movePayload.moveCardType != MovePayload.Type.DragStart)
                {
                    RestartTimer();
                }
            }
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            enabled = true;
            // RestartTimer rewinds both sequences and then plays only the initial one.
            RestartTimer();
        }

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            enabled = false;
            // DOTween's Rewind also pauses, so nothing fires until a resume restarts the
            // countdown.
            StopTimer();
        }

        private void AtResumeGame(GameChannel.ResumeGame e)
        {
            enabled = true;
            RestartTimer();
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            enabled = false;
            CancelAutoHintAnimation();
            // Removes listeners and kills the timers. BeforeStopGame and StopGame both do this,
            // and the second call finds both timer fields already null.
            CustomRelease();
        }

        private void AtStopGame(GameChannel.StopGame e)
        {
            enabled = false;
            CancelAutoHintAnimation();
            CustomRelease();
        }
        
        private void AtPauseAutoHint(AutoHintChannel.PauseAutoHint e)
        {
            enabled = false;
            StopTimer();
        }

        private void AtResumeAutoHint(AutoHintChannel.ResumeAutoHint e)
        {
            enabled = true;
            RestartTimer();
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            enabled = false;
            CancelAutoHintAnimation();
            // Listeners are removed here, so later resume events no longer reach this instance and
            // hinting stays off for the game.
            CustomRelease();
        }

        // Logic
        protected virtual Hint GetHint()
        {
            // No hint is returned while the player drags a card. Callers treat null as nothing to
            // show.
            if (myBoard.boardAnimator.IsDragging)
                return null;
            
            // The hint comes from the MovePayload pool. Callers either run it through the board or
            // mark it for release.
            Hint hint = myBoard.managers.hintManager.strategy.GetAvailableHint();
            return hint;
        }

        /// <summary>
        /// Casts to the concrete BoardAnimator to stop any hint animation that is playing.
        /// </summary>
        protected void CancelAutoHintAnimation()
        {
            ((BoardAnimator) myBoard.boardAnimator).CancelHintAnimation();
        }

        protected virtual void RestartTimer()
        {
            // Rewinding resets and pauses both sequences, and only the initial one is played
            // again. The loop therefore waits until a first or second hint starts it. After
            // CustomRelease the null checks make this a no-op.
            if (initialTimer != null)
            {
                initialTimer.Rewind();
            }

            if (loopTimer != null)
            {
                loopTimer.Rewind();
            }

            if (initialTimer != null)
            {
                initialTimer.Play();
            }
        }

        protected void StopTimer()
        {
            // Unlike RestartTimer, this has no null checks, so it requires that the timers have
            // not been released.
            initialTimer.Rewind();
            loopTimer.Rewind();
        }

        private void CheckFirstHint()
        {
            Hint hint = GetHint();

            if (hint == null)
                return;

            // Only a card-move hint is shown at the first checkpoint. A draw, reset, reshuffle or
            // magic hint waits for CheckSecondHint at noCardMoveFirstTime.
            if (hint.type == HintPowerUp.HintType.CardMove)
            {
                // Rewinding here drops the pending CheckSecondHint callback, so the hint isn't
                // shown twice.
                initialTimer.Rewind();

                myBoard.myBus.Publish(new BoardChannel.AutoHintActionEvent());
                AnimateHint(hint);
                loopTimer.Play();
            }
            else
            {
                // The unused hint goes back to the pool by being marked for release and finishing
                // its processing.
                hint.releaseAfterProcessing = true;
                hint.FinishedProcessing();
            }
        }

        protected void CheckSecondHint()
        {
            // Rewound first, so that a call made outside the timer, such as from the settings
            // toggle, also leaves the initial sequence stopped.
            initialTimer.Rewind();

            Hint hint = GetHint();
            if (hint != null)
            {
                myBoard.myBus.Publish(new BoardChannel.AutoHintActionEvent());
                AnimateHint(hint);
            }

            // The loop restarts from zero even when no hint was found, so CheckHint keeps polling
            // every hintLoopTime seconds.
            loopTimer.Rewind();
            loopTimer.Play();
        }

        private void CheckHint()
        {
            Hint hint = GetHint();

            if (hint == null)
                return;

            // Repeated hints don't publish AutoHintActionEvent. Only the first and second checks
            // publish it.
            AnimateHint(hint);
        }

        private void AnimateHint(Hint hint)
        {
            // The hint is processed by the board like a move. Because its source is Hint,
            // AttachListeners skips it, so showing a hint doesn't restart the timer.
            myBoard.ProcessMovePayload(hint);
        }

        protected override void CustomRelease()
        {
            RemoveListeners();

            if (initialTimer != null)
            {
                initialTimer.Kill();
            }
            // Nulling the fields lets RestartTimer's null checks turn later restarts into no-ops.
            initialTimer = null;

            if (loopTimer != null)
            {
                loopTimer.Kill();
            }
            loopTimer = null;
        }

        private void RemoveListeners()
        {
            // The board bus is checked because it may already be gone during teardown. The global
            // EventBus instance is used without a check.
            if (myBoard != null && myBoard.myBus != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }

            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
