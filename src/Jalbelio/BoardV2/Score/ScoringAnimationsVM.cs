/*
 * Spawns a pooled floating "+N" text for each positive score update and flies it from the scored
 * card to this component's position. Init stores the board and subscribes. AtScoreUpdateEvent
 * filters updates, GenerateFloatingScore spawns and parents an instance into
 * lastFloatingScoreInstance, and PositionAndStartAnimate places and tweens it, after a delay for
 * bonus updates. Every spawned instance is kept in allFloatingScores, so that a game stop can kill
 * their tweens, return them to the pool and release this object as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.TelvoZo;

namespace Jalbelio.BoardV2.Score
{
    /* 
     * Animates the Number from low corner
     * Defined as Prefab for pooling purpose. Every prefab have 
     * his own access to Score View!  
     */
    public class ScoringAnimationsVM : SolitaireBoardGOComponent
    {
        /// <summary>
        /// Hand-off from GenerateFloatingScore to its caller; it is null when the spawn failed.
        /// </summary>
        private GameObject lastFloatingScoreInstance = null;
        /// <summary>
        /// Half-range of the random jitter, computed lazily from the first instance; 0 means not
        /// yet computed. For example, width 200 with factor 0.3 gives ±60.
        /// </summary>
        protected float maxRandomOffset = 0;
        /// <summary>
        /// Seconds a bonus update waits before it flies, so it follows the base gain.
        /// </summary>
        private float bonusPointAnimationDelay = 0.5f;

        /// <summary>
        /// Every instance spawned here, without duplicates, because the pool hands back reused
        /// objects.
        /// </summary>
        protected List<GameObject> allFloatingScores = new List<GameObject>();

        public float numberMoveAnimDuration = 2f;
        public float widthRandomFactor = 0.3f;

        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;

            AddListeners();
        }

        protected virtual void AddListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtGameStop);
        }

        #region Render Floating Score

        // Player score changed at PlayerScore class - this script will trigger the number animation float to TotalText
        protected virtual void AtScoreUpdateEvent(BoardV2Channel.ScoreUpdateEvent e)
        {

            // this is getting trigger after the board is hidden due to dismantle - so all classes are null and we get NullReferenceException here       
            if (this == null)
            {
                // This works because Unity's == reports a destroyed component as null.
                return;
            }
            if (enabled == false)
            {
                return;
            }
            // No floating scores appear before the game has started.
            if (GameKlondikeBase.Instance.gameStarted == false)
            {
                return;
            }

            try
            {
                // Only gains tied to a move with cards can be placed, since positioning uses the
                // first card.
                if (e.isPositive() == false || e.movePayload == null || e.movePayload.cards == null || e.movePayload.cards.Count == 0)
                {
                    return;
                }

                GenerateFloatingScore();

                if (lastFloatingScoreInstance == null)
                {
                    Debug.LogError("AtScoreUpdateEvent but lastFloatingScoreInstance is null ");
                    return;
                }

                // Bonus updates start after bonusPointAnimationDelay; all others start at once.
                PositionAndStartAnimate(lastFloatingScoreInstance, e.movePayload, e.isBonus ? bonusPointAnimationDelay : 0);

                // Shows the gain; for example, score 115 with old score 100 gives "+15".
                string text = "+" + (e.score - e.oldScore).ToString();

                Text textComponent = lastFloatingScoreInstance.GetComponent<Text>();
                if (textComponent == null)
                {
                    Debug.LogError("Floating text does not have Text component");
                }
                else
                {
                    textComponent.text = text;
                }
            }
            catch (Exception e1)
            {
                // Failures are logged so that one broken animation does not stop the event
                // dispatch.
                Debug.LogException(e1);
            }
        }

        protected void GenerateFloatingScore()
        {
            lastFloatingScoreInstance = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("FloatingScores", "ScoreAnimationNumber"));
            if (lastFloatingScoreInstance == null)
            {
                Debug.LogError("ScoreAnimationNumber prefab was destroyed but put to Pool.");
                return;
            }

            // The pool may return an instance already tracked, so it is added only once.
            if (allFloatingScores.Contains(lastFloatingScoreInstance) == false)
            {
                allFloatingScores.Add(lastFloatingScoreInstance);
            }
            
            lastFloatingScoreInstance.SetActive(true);

            lastFloatingScoreInstance.gameObject.name = "ScoreAnimationNumber(on)";

            // parent stuff and reset positions
            lastFloatingScoreInstance.transform.SetParent(myBoard.boardController.myBoardView.animationContainer.transform);
            // Reset after parenting so that leftover transform values from an earlier pooled use
            // do not offset the new instance.
            GameObjectHelper.ResetLocalPositionScaleRotation(lastFloatingScoreInstance, false);
        }

        protected virtual void PositionAndStartAnimate(GameObject floatingScoreInstance, MovePayload movePayload, float animationDelay = 0)
        {
            if (floatingScoreInstance == null)
            {
                throw new UnityException("lastFloatingScoreInstance is null after generate");
            }

            if (myBoard == null || myBoardView == null || myBoard.player == null)
            {
                throw new UnityException("boardView/is null after cards destination");
            }

            // Starts at the view position of the first moved card.
            CardView cardView = myBoardView.GetCardView(movePayload.cards[0]);
            floatingScoreInstance.transform.position = cardView.transform.position;
            if (maxRandomOffset == 0)
            {
                maxRandomOffset = floatingScoreInstance.GetComponent<RectTransform>().sizeDelta.x * widthRandomFactor;
            }
            // Jitter in X and Y keeps overlapping gains apart; the two-argument Vector3 sets local
            // Z to 0.
            floatingScoreInstance.transform.localPosition = new Vector3(floatingScoreInstance.transform.localPosition.x + UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset),
                                                           floatingScoreInstance.transform.localPosition.y + UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset));

            Sequence seq = DOTween.Sequence();
            // A zero delay adds no interval, so the callback runs as soon as the sequence starts
            // playing.
            if (animationDelay != 0)
            {
                seq.AppendInterval(animationDelay);
            }
            seq.AppendCallback(
                    () =>
                    {
                        // Checked when the callback fires, since the game may stop during the
                        // delay.
                        if (GameKlondikeBase.Instance.gameStarted == false)
                        {
                            return;
                        }
                        floatingScoreInstance.gameObject.SetActive(true);

                        if (floatingScoreInstance == null)
                        {
                            throw new UnityException("lastFloatingScoreInstance is null after generate (2)");
                        }

                        // Flies to this component's own world position over numberMoveAnimDuration
                        // seconds.
                        floatingScoreInstance.transform.DOMove(transform.position, numberMoveAnimDuration);
                        // Includes inactive children; each child tween that already exists is
                        // played.
                        DOTweenAnimation[] childDotweens = floatingScoreInstance.GetComponentsInChildren<DOTweenAnimation>(true);
                        foreach (DOTweenAnimation dt in childDotweens)
                        {
                            if (dt.tween != null)
                            {
                                dt.tween.Play();
                            }
                        }

                    });
            seq.Play();
        }

        #endregion

        private void AtGameStop(GameChannel.StopGame e)
        {
            ReleaseObject();
        }

        private void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            ReleaseObject();
        }

        private void RemoveListeners()
        {
            if (myBoard != null && myBoard.myBus != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void ReleaseObject()
        {
            // Listeners are removed first, so no new floating score is spawned during release.
            RemoveListeners();

            lastFloatingScoreInstance = null;
            foreach (GameObject go in allFloatingScores)
            {
                // Tweens on each instance are killed before it returns to the pool, so an old
                // tween does not move the recycled object.
                DOTween.Kill(go.transform);
                go.GetComponent<IPoolRelease>().ReleaseObject();
            }
            allFloatingScores.Clear();

            // This component's object also goes back to the pool, and Init must run again before
            // it is used.
            PoolManager.ReleaseObject(gameObject);
        }
    }
}
