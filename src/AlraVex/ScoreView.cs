/*
 * Keeps a UI Text in step with a solitaire board's score and plays a "RedScore" tween highlight.
 * AttachToBoardBus must run first. It stores the board, its event bus and the current parent, then
 * subscribes to score updates on the board bus. It also subscribes to the behind-animation flag
 * and to game start, stop and resume on the global EventBus. Score updates rewrite the text and,
 * while the flag is set, restart the red tweens for an opponent's score; stopping the game kills
 * those tweens and unsubscribes from both buses.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class ScoreView : LanmeLia, IPoolRelease
    {
        public Text scoreText;
        protected SolitaireBoardModel board;
        protected IEventBus boardBus;
        protected bool animateBeingBehind;
        /// <summary>
        /// Parent captured at attach time; AtResumeGame puts the view back under it if it has been
        /// moved elsewhere.
        /// </summary>
        protected Transform parent;


        #region SETUP
        public void AttachToBoardBus(SolitaireBoardModel board)
        {
            this.board = board;
            boardBus = board.myBus;
            parent = transform.parent;
            
            AddListeners();
        }

        protected virtual void AddListeners()
        {
            boardBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
            EventBus.Instance.AddListener<BoardChannel.AnimateBeingBehind>(this, AtAnimateBeingBehind);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
        }

        protected void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);

            // boardBus is null before AttachToBoardBus and after AtStopGame, so a repeated call
            // still clears the global bus without touching the board bus.
            if (boardBus != null)
            {
                boardBus.RemoveAllListeners(this);
            }
        }
        #endregion

        #region EVENT HANDLING

        protected void AtResumeGame(GameChannel.ResumeGame e)
        {
            if (transform.parent != parent) // DESTROYED in rematch & recovery
            {
                transform.SetParent(parent);
                // SetParent keeps the world transform by default, which can leave an odd local
                // scale, so the scale is reset after moving back.
                transform.localScale = Vector3.one;
            }
        }

        public void AtAnimateBeingBehind(BoardChannel.AnimateBeingBehind e)
        {
            animateBeingBehind = e.shouldAnimate;

            // Only switching the flag on starts the tweens; switching it off just stops later
            // score updates from restarting them.
            if(animateBeingBehind)
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "RedScore");
            }
        }

        protected void AtScoreUpdateEvent(BoardChannel.ScoreUpdateEvent e)
        {
            scoreText.text = e.score.GetFormattedNumberLocalized(FormattingUtils.EN_US);

            // With the flag set, an update for a non-local player restarts every child tween whose
            // id is "RedScore", while the local player's own updates only change the text.
            if(animateBeingBehind && !e.player.isLocalPlayer)
            {
                DOTweenAnimation[] allAnimations = gameObject.GetComponentsInChildren<DOTweenAnimation>();

                for(int i = 0; i < allAnimations.Length; i++)
                {
                    DOTween.Restart(allAnimations[i].gameObject, "RedScore");
                }
            }
        }

        protected void AtStartGame(GameChannel.StartGame e)
        {
            // Reads the score already stored in the board player's game data instead of showing a
            // fixed zero.
            scoreText.text = board.player.gameData.GetPlayerScore().GetFormattedNumberLocalized(FormattingUtils.EN_US);
        }

        public void AtStopGame(GameChannel.StopGame e)
        {
            try
            {
                // Unity's overloaded comparison reports a destroyed object as null, so tweens are
                // only killed while the object still exists.
                if(gameObject != null)
                {                    
                    AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "RedScore");
                    AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "RedScoreOut");
                }
                RemoveListeners();
                // Clearing boardBus makes any later RemoveListeners call skip the board bus.
                boardBus = null;
            }
            catch (System.Exception e1)
            {
                Debug.LogException(e1);
            }
        }
        #endregion EVENT HANDLING

        #region Implementation of IPoolRelease

        public void ReleaseObject()
        {
            // Resets the text when the view is released, so a reused view starts at zero.
            scoreText.text = "0";
        }

        #endregion Implementation of IPoolRelease
    }
}
