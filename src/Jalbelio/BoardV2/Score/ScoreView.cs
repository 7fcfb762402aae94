/*
 * Displays a board's score as en-US formatted text and reacts to game events. AttachToBoardBus
 * must be called first: it stores the board, remembers the current parent and subscribes through
 * the virtual AddListeners. Updates set the text, and for an opponent who is ahead a RedScore
 * tween plays. Game start shows the tower or CHA1 score, stop kills the red tweens and
 * unsubscribes, resume restores the parent, and pool release resets the text to zero.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2.Score
{
    public class ScoreView : LanmeLia, IPoolRelease
    {
        public Text scoreText;

        protected SolitaireBoardModel myBoard;
        protected bool animateBeingBehind = false;
        protected Transform parent = null;

        public void AttachToBoardBus(SolitaireBoardModel board)
        {
            myBoard = board;
            // Remembered so AtResumeGame can move the view back if it was reparented in the
            // meantime.
            parent = transform.parent;

            if (scoreText == null)
            {
                // Falls back to a Text on the same object when none was assigned.
                scoreText = this.gameObject.GetComponent<Text>();
            }

            AddListeners();
        }

        protected virtual void AddListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.ScoreUpdateEvent>(this,AtScoreUpdateEvent);

            EventBus.Instance.AddListener<BoardChannel.AnimateBeingBehind>(this, AtAnimateBeingBehind);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
        }

        protected virtual void AtScoreUpdateEvent(BoardV2Channel.ScoreUpdateEvent e)
        {
            SetScoreText(e.score);

            // just handle this for opponent - the local player will have the score animated after the FloatingScore finish
            if (animateBeingBehind == true && e.player.isLocalPlayer == false)
            {
                // Restarts the RedScore tween on the object of every child DOTween animation, once
                // per opponent update.
                foreach (DOTweenAnimation animation in gameObject.GetComponentsInChildren<DOTweenAnimation>())
                {
                    DOTween.Restart(animation.gameObject, "RedScore", true, -1);
                }
            }
        }

        // Animate the opponent score only when you are being behind ( when his score is bigger than yours)
        public void AtAnimateBeingBehind(BoardChannel.AnimateBeingBehind e)
        {
            animateBeingBehind = e.shouldAnimate;
            if (animateBeingBehind == true)
            {
                AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "RedScore");
            }
        }

        protected virtual void AtStartGame(GameChannel.StartGame e)
        {
            // Tower scoring takes precedence when both exist; with neither, the text is left as it
            // is.
            if (myBoard.managers.playerScoreTower != null)
            {
                SetScoreText(myBoard.managers.playerScoreTower.GetScore());
            }
            else if (myBoard.managers.playerScoreCHA1 != null)
            {
                SetScoreText(myBoard.managers.playerScoreCHA1.GetScore());
            }
        }

        public void AtStopGame(GameChannel.StopGame e)
        {
            // Wrapped so that a failure while killing tweens during teardown is logged instead of
            // breaking the stop event.
            try
            {
                if (this.gameObject != null)
                {
                    AnimationHelper.KillDOTweenAnimationsInChildren(this.gameObject, "RedScore");
                    AnimationHelper.KillDOTweenAnimationsInChildren(this.gameObject, "RedScoreOut");
                }
                // After this, the view ignores all events until AttachToBoardBus runs again.
                RemoveListeners();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
        }

        protected void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (transform.parent != parent)
            {
                transform.SetParent(parent);
                // Scale is reset because SetParent keeps world scale by default, which can leave
                // an unexpected local scale under the restored parent.
                transform.localScale = Vector3.one;
            }
        }

        protected virtual void SetScoreText(long score)
        {
            scoreText.text = FormattingUtils.GetFormattedNumberLocalized(score, FormattingUtils.EN_US);
        }

        protected void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);

            // The board bus may already be gone at teardown.
            if (myBoard.myBus != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }
        }

        public void ReleaseObject()
        {
            // The pool release shows 0, so a reused view does not display the previous score.
            SetScoreText(0);
        }
    }
}
