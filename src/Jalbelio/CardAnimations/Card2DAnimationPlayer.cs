/*
 * Plays a 2D celebration in which the cards on the user's foundation piles fly along a path taken
 * from a prefab chosen at random or by index. The coroutine gathers card transforms through the
 * view-model board and then through the BoardV2 model and view. It moves them under the
 * "AnimationLayer" object, remembering each original parent, and clones the prefab to read its
 * DOTweenPath and extra DOTweenAnimations. Each card gets a path tween, optional rotate or scale
 * tweens and an optional fade, staggered by delayBetweenCards, and the last animated card reports
 * Finished. Release kills the tweens, hides the cards, restores their parents and destroys the
 * clone.
 */
using System.Collections;
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.UI;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using AlraVex;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
using Card = Jalbelio.BoardV2.Card;

namespace Jalbelio.CardAnimations
{
    public class Card2DAnimationPlayer : CardAnimationPlayer
    {
        /// <summary>
        /// Candidate animation prefabs; each needs a DOTweenPath and CardAnimationOptions and may
        /// carry DOTweenAnimations for rotation or scaling.
        /// </summary>
        public GameObject[] fourKings2DAnimations;
        
        private DOTweenPath pathComponent;
        private DOTweenAnimation[] otherAnimations;
        private CardAnimationOptions animationOptions;
        private System.Collections.Generic.List<Transform> cards;
        /// <summary>
        /// Parent each card had before it was moved to the animation layer, so Release can put it
        /// back.
        /// </summary>
        private System.Collections.Generic.Dictionary<Transform, Transform> originalParents;
        private Transform cardContainer;
        private CustomCanvasScaler canvasScaler;
        /// <summary>
        /// Suit sequence used when reading the view-model foundations in GetCards.
        /// </summary>
        private CardSuit[] suitOrder = {CardSuit.HEART, CardSuit.CLUB, CardSuit.DIAMOND, CardSuit.SPADE};
        
        /// <summary>
        /// Returns 0 when no prefab array is assigned.
        /// </summary>
        public override int AnimationCount()
        {
            if (fourKings2DAnimations == null)
            {
                return 0;
            }
            
            return fourKings2DAnimations.Length;
        }

        public override void Play()
        {
            StartCoroutine(PlayCoroutine());
        }

        public override void Play(int index)
        {
            StartCoroutine(PlayCoroutine(index));
        }

        /// <summary>
        /// An index of -1 means pick at random; the first yield delays all work by one frame.
        /// </summary>
        private IEnumerator PlayCoroutine(int index = -1)
        {
            yield return true;
            canvasScaler = GetMyCustomCanvasScaler();
            animationTweens = new System.Collections.Generic.List<Tween>();
            
            if (index == -1)
            {
                // Random.Range with int arguments excludes the upper bound, giving 0 to Length-1.
                index = Random.Range(0, fourKings2DAnimations.Length);
            }
            
            // A missing or empty prefab array, an index outside it or an index pointing at an
            // empty slot ends the animation at once through Finished.
            if (fourKings2DAnimations == null || fourKings2DAnimations.Length == 0)
            {
                Finished();
                yield break;
            }

            if (index < -1 || index >= fourKings2DAnimations.Length || fourKings2DAnimations[index] == null)
            {
                Finished();
                yield break;
            }

            animationOptions = fourKings2DAnimations[index].GetComponent<CardAnimationOptions>();
            cardContainer = GameObject.Find("AnimationLayer").transform;
            GetCards();
            GetCardsBoardV2();
            
            // Ends immediately if neither gathering route found any cards, logging only when
            // logging is enabled.
            if (cards == null || cards.Count == 0)
            {
                if (enabledLogging)
                {
                    Logger.Warn("Four king animation did not find any cards!");
                }
                
                Finished();
                yield break;
            }
            
            // Moves the source prefab to its first waypoint before cloning, so the instantiated
            // copy starts there.
            fourKings2DAnimations[index].transform.position = fourKings2DAnimations[index].GetComponent<DOTweenPath>().wps[0];
            // The clone supplies live DOTweenPath and DOTweenAnimation components whose settings
            // drive the card tweens; Release destroys it through pathComponent.
            GameObject tempHolder = Instantiate(fourKings2DAnimations[index]);
            pathComponent = tempHolder.GetComponent<DOTweenPath>();
            otherAnimations = tempHolder.GetComponents<DOTweenAnimation>();
            
            // stopCardsOnPath selects the variant where each card halts at its own point along the
            // path instead of running the whole path.
            if (!animationOptions.stopCardsOnPath)
            {
                StartNormalAnimation();
            }
            else
            {
                StartStopOnWaypointAnimation();    
            }
        }

        /// <summary>
        /// Card tweens and CanvasGroup fades are killed by target before each card gets its
        /// collider back, is hidden and is returned to its recorded parent.
        /// </summary>
        protected override void Release()
        {
            if (cards != null)
            {
                foreach (Transform card in cards)
                {
                    DOTween.Kill(card.transform);
                    DOTween.Kill(card.GetComponent<CanvasGroup>());
                    
                    BoxCollider2D boxCollider = card.GetComponent<BoxCollider2D>();
                    if (boxCollider != null) 
                    { 
                        boxCollider.enabled = true;
                    }
                    card.gameObject.SetActive(false);
                    card.transform.SetParent(originalParents[card]);
                }
            }

            if (originalParents != null)
            {
                originalParents.Clear();
                originalParents = null;
            }
            
            cards = null;
            
            if (pathComponent != null)
            {
                Destroy(pathComponent.gameObject);
            }

            animationTweens.Clear();
            pathComponent = null;
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override void Stop()
        {
            throw new UnityException("Card2DAnimationPlayer Stop Not implemented!");
        }

        /// <summary>
        /// Sets the playback speed of every path and fade tween this run created; tweens started by
        /// ApplyOtherAnimation are not in the list.
        /// </summary>
        public void SetTweensTimeScaleDelayed(float timeScale)
        {
            if (animationTweens != null)
            {
                foreach (Tween tween in animationTweens)
                {
                    tween.timeScale = timeScale;
                }
            }
        }
        
        /// <summary>
        /// Finds the user board view model, first through a sticky provider event and then through
        /// the scene object named SolitaireBoardUser, and collects the cards of its four foundation
        /// piles.
        /// </summary>
        private void GetCards()
        {
            SolitaireBoardKlondikeVM boardView = null;
            
            // If the handler has run by the time of the check below, its board view is used;
            // otherwise the scene lookup takes over.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<GameKlondikeBase>>(this, (ev) => 
                                                 {
                                                     boardView = ev.instance.userSolitaireBoardViewModel;
                                                 });
            
            if (boardView == null)
            {
                GameObject userBoard = GameObject.Find("SolitaireBoardUser");

                if (userBoard != null)
                {
                    boardView = userBoard.GetComponent<SolitaireBoardViewModel>();
                    
                    if (boardView == null)
                    {
                        Logger.Info("SolitaireBoardViewModel is null!");
                        return;
                    }
                }
            }
            
            if (boardView == null)
            {
                Logger.Info("SolitaireBoardViewModel is null!");
                return;
            }
            
            System.Collections.Generic.Dictionary<CardSuit, CardPileViewModel> pileViewModels = boardView.pileFoundationsView;
            
            if (pileViewModels == null)
            {
                Logger.Info("Could not find piles view model!");
                return;
            }

            // A capacity of 52 holds a full deck spread over the four foundations.
            cards = new System.Collections.Generic.List<Transform>(52);

            // Suite order lists all cards of each suit in suitOrder sequence, then reverses the
            // list so it begins with the last card read from the spade pile.
            if (animationOptions.cardOrder == CardAnimationOptions.CardOrder.Suite)
            {
                for (int p = 0; p < suitOrder.Length; p ++)
                {
                    System.Collections.Generic.List<CardViewModel> cardsTemp = pileViewModels[suitOrder[p]].GetAllCardViews();

                    foreach (CardViewModel card in cardsTemp)
                    {
                        cards.Add(card.transform);
                    }
                }
                
                cards.Reverse();
            }
            else
            {
                System.Collections.Generic.Dictionary<CardSuit, System.Collections.Generic.List<Transform>> orderDictionary = new System.Collections.Generic.Dictionary<CardSuit, System.Collections.Generic.List<Transform>>();
                
                for (int p = 0; p < suitOrder.Length; p ++)
                {
                    System.Collections.Generic.List<CardViewModel> cardsTemp = pileViewModels[suitOrder[p]].GetAllCardViews();
                    System.Collections.Generic.List<Transform> allCardsForSuit = new System.Collections.Generic.List<Transform>();

                    foreach (CardViewModel card in cardsTemp)
                    {
                        allCardsForSuit.Add(card.transform);
                    }
                    
                    orderDictionary.Add(suitOrder[p], allCardsForSuit);
                }
                
                // Otherwise cards are interleaved by index from 12 down to 0, one per suit each
                // round: index 12 of heart, club, diamond and spade, then index 11 of each. This
                // needs every pile to hold at least 13 cards.
                for (int i = 12; i >= 0; i--)
                {
                    for (int p = 0; p < suitOrder.Length; p ++)
                    {
                        cards.Add(orderDictionary[suitOrder[p]][i]);                    
                    }
                }
            }

            originalParents = new System.Collections.Generic.Dictionary<Transform, Transform>();
            
            // Colliders are disabled while the cards fly, and Release enables them again.
            // SetParent with true keeps each card's world position while moving it under the
            // animation layer.
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                BoxCollider2D boxCollider = cards[i].GetComponent<BoxCollider2D>();
                if (boxCollider != null) 
                { 
                    boxCollider.enabled = false;
                }
                
                originalParents[cards[i]] = cards[i].transform.parent;
                cards[i].transform.SetParent(cardContainer, true);
                cards[i].gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// When a user board model and its view exist, rebuilds cards and originalParents from the
        /// model's foundations, replacing the list GetCards produced.
        /// </summary>
        private void GetCardsBoardV2()
        {
            if (GameKlondikeBase.Instance == null)
            {
                return;
            }

            SolitaireBoardModel userBoard = GameKlondikeBase.Instance.GetUserBoard();

            if (userBoard == null)
            {
                return;
            }

            SolitaireBoardView boardView = GameKlondikeBase.Instance.GetBoardView(userBoard);
            
            if (boardView == null)
            {
                Logger.Info("Could not find user board view");
                return;
            }
            
            System.Collections.Generic.List<Pile> allFoundations = userBoard.boardController.boardState.GetFoundations();
            
            cards = new System.Collections.Generic.List<Transform>(52);

            if (animationOptions.cardOrder == CardAnimationOptions.CardOrder.Suite)
            {
                foreach (Pile pile in allFoundations)
                {
                    foreach (Card cardData in pile.cards)
                    {
                        CardView view = boardView.GetCardView(cardData);
                        cards.Add(view.transform);
                    }
                }
                
                cards.Reverse();
            }
            else
            {
                // Interleaved order uses the first foundation's count for every pile, so each
                // foundation needs at least that many cards. With 13 cards each, i runs from 12 to
                // 0 and each round adds one card per pile.
                int count = allFoundations[0].cards.Count;
                
                for (int i = count - 1; i >= 0; i--)
                {
                    foreach (Pile pile in allFoundations)
                    {
                        Card cardData = pile.cards[i];
                        CardView view = boardView.GetCardView(cardData);
                        cards.Add(view.transform);
                    } 
                }
            }

            originalParents = new System.Collections.Generic.Dictionary<Transform, Transform>();
            
            // Unlike GetCards, this route leaves colliders enabled.
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                originalParents[cards[i]] = cards[i].transform.parent;
                cards[i].transform.SetParent(cardContainer, true);
                cards[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fades an object to zero alpha over fadeDuration after the given delay. Card views fade
        /// through the CanvasGroup on their animation container, while other objects use their own
        /// CanvasGroup or get one added. Alpha is reset to 1 first, so the fade always starts fully
        /// visible.
        /// </summary>
        private Tween AddFadeScript(GameObject go, float delay)
        {
            CanvasGroup cg;
            if (go.GetComponent<CardView>() != null)
            {
                CardView cardView = go.GetComponent<CardView>();
                cg = cardView.animationContainer.GetComponent<CanvasGroup>();
            }
            else
            {
                cg = go.GetComponent<CanvasGroup>();
                if (cg == null)
                {
                    cg = go.AddComponent<CanvasGroup>();
                }
            }
            
            cg.alpha = 1;
            Tween tween = cg.DOFade(0, animationOptions.fadeDuration).SetDelay(delay);
            
            return tween;
        }

        /// <summary>
        /// Every card follows the full prefab path for the path's duration, each starting
        /// delayBetweenCards after the previous one.
        /// </summary>
        private void StartNormalAnimation()
        {
            // Waypoints are remapped through ApplyScaling when a canvas scaler was found.
            Vector3[] path = pathComponent.wps.ToArray();
            
            if (canvasScaler != null)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    path[i] = ApplyScaling(path[i]);
                }
            }
                
            float delay = 0;
            float fadeDelay = animationOptions.fadeDelay;

            // In All mode every card fades once the last card has arrived: fadeDelay 0.5, 10
            // cards, a 0.1 s stagger and a 2 s path give 0.5 + 1.0 + 2 = 3.5 s. AllWhilePlaying
            // keeps the base delay for every card, and Single adds the stagger per card.
            if (animationOptions.fadeMode == CardAnimationOptions.FadeMode.All)
            {
                fadeDelay += Mathf.Min(animationOptions.cardCount, cards.Count) * animationOptions.delayBetweenCards + pathComponent.duration;
            }

            if (animationOptions.fadeMode == CardAnimationOptions.FadeMode.AllWhilePlaying)
            {
                fadeDelay = animationOptions.fadeDelay;
            }
                
            // Only the first cardCount cards move, and the loop stops early when fewer were found.
            // The last card moved carries the completion callback.
            for (int i = 0; i < animationOptions.cardCount; i++)
            {
                if (i >= cards.Count)
                {
                    break;
                }
                
                AnimateCardOnPath(cards[i].transform, path, pathComponent.duration, delay, fadeDelay, 
                    i == Mathf.Min(animationOptions.cardCount, cards.Count) - 1);
                
                foreach (DOTweenAnimation anim in otherAnimations)
                {
                    ApplyOtherAnimation(cards[i].transform, anim, delay);
                }
                    
                delay += animationOptions.delayBetweenCards;
                
                if (animationOptions.fadeMode == CardAnimationOptions.FadeMode.Single)
                {
                    fadeDelay += animationOptions.delayBetweenCards;
                }
            }
        }
        
        /// <summary>
        /// Each card stops at a different point on the path: card 0 runs to the end, and each later
        /// card stops at a point nearer the start, with its duration shortened to match.
        /// </summary>
        private void StartStopOnWaypointAnimation()
        {
            float t = 0;
            
            // The path tween must be initialized before PathLength and PathGetPoint can be used.
            if (!pathComponent.GetTween().IsInitialized())
            {
                pathComponent.GetTween().ForceInit();
            }
            
            // t is the straight distance from the first card to the first waypoint as a fraction
            // of the path length, and it gives even the shortest run a minimum share of the
            // duration.
            float artificialDist = Vector2.Distance(cards[0].transform.position, pathComponent.wps[0]);
            float artificialPathLength = pathComponent.GetTween().PathLength();

            if (artificialPathLength != 0)
            {
                t = artificialDist / artificialPathLength;    
            }

            System.Collections.Generic.List<Vector3> finalPath = new System.Collections.Generic.List<Vector3>();
            float[] durations = new float[animationOptions.cardCount];
            float delay = 0;
            float fadeDelay = animationOptions.fadeDelay;
            
            if (animationOptions.fadeMode == CardAnimationOptions.FadeMode.AllWhilePlaying)
            {
                fadeDelay = animationOptions.fadeDelay;
            }
            
            for (int i = 0; i < animationOptions.cardCount; i++)
            {
                // h samples the path at fractions 1, 1-1/n and so on, with the last one forced to
                // 0; for a cardCount of 4 that is 1, 0.75, 0.5 and 0. Points equal to Vector3.zero
                // are not added.
                float h = 1 - i / (float) animationOptions.cardCount;

                if (i == animationOptions.cardCount - 1)
                {
                    h = 0;
                }

                Vector3 position = pathComponent.GetTween().PathGetPoint(h);

                if (position != Vector3.zero)
                {
                    finalPath.Add(ApplyScaling(position));
                }
                    
                // The duration is t·D + D·h·(1−t). With D = 2 s and t = 0.25, h = 1 gives 2 s, h =
                // 0.5 gives 1.25 s and h = 0 gives 0.5 s.
                durations[i] = (t * pathComponent.duration) + (pathComponent.duration * (h * (1-t)));
                            
                // In All mode the shared fade delay grows by one stagger per card, plus the last
                // card's duration.
                if (animationOptions.fadeMode == CardAnimationOptions.FadeMode.All)
                {
                    fadeDelay += animationOptions.delayBetweenCards;
                    
                    if (i == animationOptions.cardCount - 1)
                    {
                        fadeDelay += durations[i];
                    }
                }
            }        
                
            // Reversed, the list runs from the h = 0 point to the h = 1 point, so card i's path is
            // the first cardCount − i points. Card 0 gets all of them, and the last card gets only
            // the h = 0 point.
            finalPath.Reverse();
            
            for (int i = 0; i < animationOptions.cardCount; i++)
            {
                if (i >= cards.Count)
                {
                    break;
                }
                
                Vector3[] path = finalPath.GetRange(0, animationOptions.cardCount - i).ToArray();
                AnimateCardOnPath(cards[i], path, durations[i], delay, fadeDelay,
                    i == Mathf.Min(animationOptions.cardCount, cards.Count) - 1);
                
                foreach (DOTweenAnimation anim in otherAnimations)
                {
                    ApplyOtherAnimation(cards[i], anim, delay);
                }
                    
                delay += animationOptions.delayBetweenCards;
                
                if (animationOptions.fadeMode == CardAnimationOptions.FadeMode.Single)
                {
                    fadeDelay += animationOptions.delayBetweenCards;
                }
            }
        }
        
        /// <summary>
        /// Creates one card's path tween with the prefab's path type, mode, resolution, ease and
        /// loops, and reactivates the card when the tween starts. For the final card, if the
        /// movement would end after the fade, Finished fires when the fade completes; otherwise
        /// FinishDelayed runs when the movement completes. For example, a delay of 0.9 and a
        /// duration of 2 end at 2.9, before a fade ending at 4, so Finished comes 0.5 s after 2.9.
        /// Without fading, FinishDelayed runs at the end of the movement.
        /// </summary>
        private void AnimateCardOnPath(Transform card, Vector3[] path, float duration, float delay, float fadeDelay, bool hasOnComplete)
        {
            Tween tween = card.transform.DOPath(path, duration, pathComponent.pathType, pathComponent.pathMode, pathComponent.pathResolution)
                              .SetDelay(delay)
                              .SetEase(pathComponent.easeType)
                              .SetLoops(pathComponent.loops, pathComponent.loopType)
                              .OnStart(() =>
                                               {
                                                   if (!card.gameObject.activeSelf)
                                                   {
                                                       card.gameObject.SetActive(true);
                                                   }
                                               });
            
            animationTweens.Add(tween);
                        
            if (animationOptions.fadeMode != CardAnimationOptions.FadeMode.None)
            {
                Tween fadeTween = AddFadeScript(card.gameObject, fadeDelay);
                animationTweens.Add(fadeTween);
                
                if (hasOnComplete)
                {
                    if (delay + duration > fadeDelay + animationOptions.fadeDuration)
                    {
                        fadeTween.OnComplete(Finished);    
                    }
                    else
                    {
                        tween.OnComplete(FinishDelayed);
                    }
                }
            }
            else if (hasOnComplete)
            {
                tween.OnComplete(FinishDelayed);
            }
        }
        
        /// <summary>
        /// Replays a prefab DOTweenAnimation on a card; only Rotate and Scale are handled, and
        /// other types do nothing. For Scale, optionalBool0 selects a uniform scale from
        /// endValueFloat instead of endValueV3.
        /// </summary>
        private void ApplyOtherAnimation(Transform card, DOTweenAnimation anim, float delay = 0)
        {
            switch (anim.animationType)
            {
                case DOTweenAnimationType.Rotate:
                    card.transform.DORotate(anim.endValueV3, anim.duration, anim.optionalRotationMode)
                                  .SetDelay(delay)
                                  .SetEase(anim.easeType)
                                  .SetLoops(anim.loops, anim.loopType);
                    break;
                case DOTweenAnimationType.Scale:
                    Vector3 scaleTo = anim.optionalBool0 ? new Vector3 (anim.endValueFloat, anim.endValueFloat, anim.endValueFloat) : anim.endValueV3;
                    card.transform.DOScale(scaleTo, anim.duration)
                                  .SetDelay(delay)
                                  .SetEase(anim.easeType)
                                  .SetLoops(anim.loops, anim.loopType);
                    break;
            }
        }

        private void FinishDelayed()
        {
            StartCoroutine(FinishDelayedRoutine());
        }

        private IEnumerator FinishDelayedRoutine()
        {
            // Waits half a second before reporting Finished.
            yield return new WaitForSeconds(0.5f);
            Finished();
        }
        
        /// <summary>
        /// Scales a position's offset from the canvas scaler's transform by the scaled holder's x
        /// scale. A scaler at the origin, the point (100, 50, 0) and a scale of 0.5 give (50, 25,
        /// 0). Without a scaler the position is returned unchanged.
        /// </summary>
        private Vector3 ApplyScaling(Vector3 originalPosition)
        {
            if (canvasScaler == null)
            {
                return originalPosition;
            }
            
            Vector3 distanceToCanvas = originalPosition - canvasScaler.transform.position;
            Vector3 distanceToCanvasScaled = canvasScaler.GetScaledHolder().transform.localScale.x * distanceToCanvas; 
            Vector3 finalPosition = canvasScaler.transform.position + distanceToCanvasScaled;
            return finalPosition;
        }
    }
}
