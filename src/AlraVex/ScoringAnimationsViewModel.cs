/*
 * Shows a floating "+N" label whenever a board reports a positive score change. AttachToBoardBus
 * must be called first: it stores the board view and subscribes to the board model's bus. Each
 * score event spawns a pooled label and places it at the first scored card for the local player,
 * or at the matching suit foundation for an opponent. The label is jittered, then after an
 * optional bonus delay moves to this object's position while its child tweens play. Every spawned
 * label is remembered so that ReleaseObject can return all of them to the pool along with this
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.TelvoZo;

namespace AlraVex
{
    public class ScoringAnimationsViewModel : LanmeLia, IPoolRelease
    {
        protected SolitaireBoardKlondikeVM boardView;
        protected IEventBus boardBus;
        private GameObject lastFloatingScoreInstance;
        /// <summary>
        /// Computed once from the first label's width times widthRandomFactor and then reused; a
        /// value of zero means it has not been computed yet.
        /// </summary>
        protected float maxRandomOffset;
        /// <summary>
        /// Holds distinct instances only, because the pool can hand back an object that has already
        /// been tracked.
        /// </summary>
        protected List<GameObject> allFloatingScores = new List<GameObject>();
        public float numberMoveAnimDuration = 2f;
        public float widthRandomFactor = 0.3f;
        /// <summary>
        /// Seconds a bonus score's label waits before it starts moving.
        /// </summary>
        float bonusPointAnimationDelay = 0.5f;

        public void AttachToBoardBus(SolitaireBoardKlondikeVM boardView)
        {
            this.boardView = boardView;
            boardBus = boardView.getModel().myBus;
            AddListeners();
        }

        protected virtual void AddListeners()
        {
            boardBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
        }

        protected virtual void AtScoreUpdateEvent(BoardChannel.ScoreUpdateEvent e)
        {
            // Unity's overloaded equality makes this true for a destroyed component whose listener
            // is still registered.
            if (this == null)
            {
                return;
            }

            if (!this.enabled)
            {
                return;
            }

            try
            {
                // Only positive updates whose first card is set produce a label.
                if (!e.isPositive() || e.cards == null || e.cards[0]==null)
                {
                    return;
                }

                GenerateFloatingScore();

                if (lastFloatingScoreInstance == null)
                {
                    Debug.LogError("AtScoreUpdateEvent but lastFloatingScoreInstance is null ");
                    return;
                }

                // Bonus updates wait bonusPointAnimationDelay before the label moves.
                PositionAnStartAnimate(lastFloatingScoreInstance, e.cards, e.isBonus ? bonusPointAnimationDelay : 0f);


                // The label shows the difference in score; for example, oldScore 40 and score 55
                // give "+15".
                string scoreToDisplay = "+"+(e.score - e.oldScore);
                Text text = lastFloatingScoreInstance.GetComponent<Text>();
                if (text == null)
                {
                    Debug.LogError("Floating text does not have Text component");
                    return;
                }
                text.text = scoreToDisplay;

            }
            catch (Exception ex)
            {
                // Exceptions thrown while positioning or animating are logged here instead of
                // propagating to the bus publisher.
                Debug.LogException(ex);
            }
        }

        protected void GenerateFloatingScore()
        {
            // A null spawn ends generation and leaves lastFloatingScoreInstance null, which the
            // caller checks.
            lastFloatingScoreInstance = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("FloatingScores", "ScoreAnimationNumber"));
            if (lastFloatingScoreInstance == null)
            {
                Debug.LogError("ScoreAnimationNumber prefab was destroyed but put to Pool.");
                return;
            }

            if (!allFloatingScores.Contains(lastFloatingScoreInstance))
            {
                allFloatingScores.Add(lastFloatingScoreInstance);
            }

            lastFloatingScoreInstance.SetActive(true);
            lastFloatingScoreInstance.gameObject.name = "ScoreAnimationNumber(on)";
            // Reparents the label to the board's animation layer and resets its local transform
            // before positioning.
            lastFloatingScoreInstance.transform.SetParent(boardView.animationLayer.transform);

            GameObjectHelper.ResetLocalPositionScaleRotation(lastFloatingScoreInstance); 
        }

        protected virtual void PositionAnStartAnimate(GameObject floatingScoreInstance, List<Card> cards, float animationDelay = 0f)
        {
            if (floatingScoreInstance == null)
            {
                throw new UnityException("lastFloatingScoreInstance is null after generate");
            }

            if (boardView == null || boardView.getModel() == null || boardView.getModel().player == null)
            {
                throw new UnityException("boardView/is null after cards destination");
            }

            // Local boards look up the card's view through cardModelToViewModel. Opponent boards
            // are cast to SolitaireBoardOpponentViewModel and use the foundation for the card's
            // suit.
            if (boardView.getModel().player.isLocalPlayer)
            {
                if (boardView.cardModelToViewModel == null)
                {
                    Logger.Warn("ScoringAnimationsViewModel CardsReach The game is finished or not started");
                    return;
                }

                if (!boardView.cardModelToViewModel.ContainsKey(cards[0]))
                {
                    throw new UnityException("ScoringAnim cannot find the model for card " + cards[0].ToString());
                }

                CardViewModel cardVM = boardView.cardModelToViewModel[cards[0]];
                floatingScoreInstance.transform.position = cardVM.transform.position;
            }
            else
            {
                floatingScoreInstance.transform.position = ((SolitaireBoardOpponentViewModel)boardView).suitFoundations[cards[0].Suit].gameObject.transform.position;
            }

            if (maxRandomOffset == 0f)
            {
                // Example: a width of 100 with a factor of 0.3 gives a maximum offset of 30 units
                // on each axis.
                maxRandomOffset = floatingScoreInstance.GetComponent<RectTransform>().sizeDelta.x * widthRandomFactor;
            }

            // The jitter is applied in local space after the world position is set, so labels from
            // the same card do not land on exactly the same spot.
            floatingScoreInstance.transform.localPosition = new Vector3(floatingScoreInstance.transform.localPosition.x + UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset), floatingScoreInstance.transform.localPosition.y + UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset));


            Sequence sequence = DOTween.Sequence();
            if (animationDelay != 0f)
            {
                sequence.AppendInterval(animationDelay);
            }
            sequence.AppendCallback(() =>
            {
                floatingScoreInstance.gameObject.SetActive(true);
                if (floatingScoreInstance == null)
                {
                    throw new UnityException("lastFloatingScoreInstance is null after generate (2)");
                }
                // Moves in world space to this view model's own position over
                // numberMoveAnimDuration seconds.
                floatingScoreInstance.transform.DOMove(this.transform.position, numberMoveAnimDuration);
                var animComponents = floatingScoreInstance.GetComponentsInChildren<DOTweenAnimation>(true);
                foreach (var animComponent in animComponents)
                {
                    if (animComponent.tween != null)
                        animComponent.tween.Play();
                }
            });
            sequence.Play();

        }

        void RemoveListeners()
        {
            if (boardBus != null)
            {
                boardBus.RemoveAllListeners(this);
            }
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Unsubscribes and clears references, then releases each tracked label through its
        /// IPoolRelease, and finally returns this object to the pool.
        /// </summary>
        public void ReleaseObject()
        {
            RemoveListeners();
            boardBus = null;
            this.boardView = null;
            lastFloatingScoreInstance = null;
            foreach (var floatingScore in allFloatingScores)
            {
                floatingScore.GetComponent<IPoolRelease>().ReleaseObject();
            }
            allFloatingScores.Clear();
            PoolManager.ReleaseObject(this.gameObject);
        }

    }
}
