/*
 * Turns a finished game into the global stop sequence. On a win it waits one second plus whatever
 * board animations are still running, then publishes BeforeStopGame, waits 1.5 seconds more and
 * publishes StopGame followed by TheGameHasFinished. It also publishes UserFinishedGame on the
 * board bus when a new single-player game is pressed, and it drops its global listeners on stop,
 * on finish or on release.
 */
using DG.Tweening;
using Jalbelio.Events;

namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Class that, after receving a finishGame event, waits for animations not related to enteringTheBoard to finish and sends an event to stop the game. At the end runs a GameChannel.TheGameHasFinished event.
    /// </summary>
    public partial class EndGameManagerBoardV2 : SolitaireBoardComponent
    {
        protected const float beforeStopGameDelay = 1f;
        protected const float stopGameDelay = 1.5f;

        public EndGameManagerBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {
            AttachListeners();
        }

        protected virtual void AttachListeners()
        {
            myBoard.myBus.AddListener<BoardChannel.UserFinishedGame>(this, AtFinishedGame);
            EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, AtNewGameSinglePlayerPressed);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtTheGameHasStopped);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        }

        private void AtNewGameSinglePlayerPressed(GameChannel.NewGameSinglePlayerPressed e)
        {
            myBoard.myBus.Publish<BoardChannel.UserFinishedGame>(new BoardChannel.UserFinishedGame(myBoard.player, false, true));
        }

        private void AtTheGameHasStopped(GameChannel.StopGame e)
        {
            DetachListeners();
        }
        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            DetachListeners();
        }

        /// <summary>
        /// Returns 0 when the board, its animator, its managers or the running-animations object is
        /// missing.
        /// </summary>
        protected float RunningAnimationsTimeLeft()
        {
            float runningAnimationsTimeLeft = 0f;
            if (myBoard != null && myBoard.boardAnimator != null && myBoard.managers != null)
            {
                BoardRunningAnimations boardRunningAnimations = myBoard.boardAnimator.GetBoardRunningAnimations();
                if (boardRunningAnimations != null)
                {
                    runningAnimationsTimeLeft = boardRunningAnimations.GetMaxAnimationsDuration();
                }
            }
            return runningAnimationsTimeLeft;
        }

        /// <summary>
        /// Example: on a win with 0.8 seconds of animation left after the first second,
        /// BeforeStopGame comes at 1.8 s and StopGame at 3.3 s. A non-win skips both waits before
        /// BeforeStopGame.
        /// </summary>
        protected void GameFinished(IEndGameResult result)
        {
            if (result.IsAnyWin())
            {
                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(beforeStopGameDelay);
                seq.AppendCallback(() =>
                {
                    DoEndGameSequence(result, RunningAnimationsTimeLeft());
                });
                seq.Play();
                return;
            }
            DoEndGameSequence(result);
        }

        protected virtual void DoEndGameSequence(IEndGameResult result, float delay = 0f)
        {
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(delay);
            seq.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new GameChannel.BeforeStopGame(result));
            });
            seq.AppendInterval(stopGameDelay);
            seq.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new GameChannel.StopGame());
                EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(result));
            });
            seq.Play();
        }

        /// <summary>
        /// Removes only this object's EventBus.Instance listeners; the UserFinishedGame listener on
        /// the board bus stays attached.
        /// </summary>
        private void DetachListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        protected override void CustomRelease()
        {
            DetachListeners();
        }
    }
}
