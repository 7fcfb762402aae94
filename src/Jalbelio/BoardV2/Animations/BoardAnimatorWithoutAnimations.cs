/*
 * Applies card moves instantly, with no tweening, and is the base the animated board classes build
 * on. Animate is the entry point. It skips move types that are not animated, passes drag start and
 * drag end to their handlers, and may lock the discard pile. It then calls AnimateMove, which lays
 * out the source and destination piles and ends in AnimateFinished; that fires the payload's
 * callback, drops the pile locks the payload holds and releases the payload. ValidateMove and the
 * drag handlers share lockedPiles, so a pile that another payload is still using turns new moves
 * back to their source. The class also keeps the duration table, a registry of running tweens that
 * turns card input off until they finish, and the rules that show or hide the cards in each pile.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Animations;
using Jalbelio.TelvoZo;
using Jalbelio.BoardV2.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2.Animations
{
    public class BoardAnimatorWithoutAnimations : BoardDragHandler, IMoveValidator, IMoveAnimator
    {
        /// <summary>
        /// Maps each pile to the payloads holding a lock on it. A pile counts as locked only while
        /// its list is non-empty; the keys stay after their lists empty, until CustomRelease clears
        /// the map.
        /// </summary>
        protected Dictionary<Pile, List<MovePayload>> lockedPiles;

        /// <summary>
        /// Records the tweens running on each card's animation container. RemoveAnimatingCard(s)
        /// uses it to decide when a card may take input again.
        /// </summary>
        protected BoardRunningAnimations runningAnimations;

        /// <summary>
        /// Durations in seconds, looked up by key. The properties below and
        /// GetCardAnimationDuration index the table directly, so a key not listed here throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, float> cardAnimationDuration =  new Dictionary<string, float>
        {
            { "player_deck_reset", 0.3f },
            { "player_magic", 0.7f },
            { "player_draw", 0.3f },
            { "player_foundation", 0.6f },
            { "player_default", 0.3f },

            { "invalid_drag", 0.05f },
            { "correct_drag", 0.05f },

            { "flip_animation_delay", 0.1f },
            { "arrange_pile", 0.15f },

            { "light_card_grow", 0.1f },
            { "magic_card_reveal", 0.5f },
            { "magic_card_reveal_delay_before_move", 0.4f }
        };

        public BoardAnimatorWithoutAnimations(SolitaireBoardModel boardModel) : base(boardModel)
        {
            lockedPiles = new Dictionary<Pile, List<MovePayload>>();

            runningAnimations = new BoardRunningAnimations();
        }

        protected float flipAnimationDelay => cardAnimationDuration["flip_animation_delay"];

        protected float arrangePileDuration => cardAnimationDuration["arrange_pile"];

        public bool revealMagicCardAnimation = false;

        public float magicCardRevealDuration => cardAnimationDuration["magic_card_reveal"];

        public float magicCardRevealDelayBeforeMove => cardAnimationDuration["magic_card_reveal_delay_before_move"];

        /// <summary>
        /// Picks a duration from the move's validity and type. For example, a valid CardTap onto a
        /// foundation gives 0.6 and onto a tableau gives 0.3, and an invalid DragEnd gives 0.05.
        /// Any other invalid move, or a valid type not listed in the switch, falls through to
        /// player_default, 0.3.
        /// </summary>
        public float GetCardAnimationDuration(MovePayload movePayload)
        {
            if (movePayload.isValid)
            {
                switch (movePayload.moveCardType)
                {
                    case MovePayload.Type.CardTap:
                    case MovePayload.Type.PileToPile:
                        // Taps and pile-to-pile moves share their timing, but reaching a
                        // foundation takes the longer 0.6s.
                        if (movePayload.destination.type == Pile.Type.Foundation)
                        {
                            return cardAnimationDuration["player_foundation"];
                        }
                        else
                        {
                            return cardAnimationDuration["player_default"];
                        }
                    case MovePayload.Type.DrawDeckReset:
                        return cardAnimationDuration["player_deck_reset"];
                    case MovePayload.Type.DragEnd:
                        return cardAnimationDuration["correct_drag"];
                    case MovePayload.Type.Magic:
                    case MovePayload.Type.FreeMagic:
                        return cardAnimationDuration["player_magic"];
                    case MovePayload.Type.LightCardGrow:
                        return cardAnimationDuration["light_card_grow"];
                }
            }
            else if(movePayload.moveCardType == MovePayload.Type.DragEnd)
            {
                return cardAnimationDuration["invalid_drag"];
            }

            return cardAnimationDuration["player_default"];
        }

        public BoardRunningAnimations GetBoardRunningAnimations()
        {
            return runningAnimations;
        }

        /// <summary>
        /// Checks a move against the pile locks. On rejection, the destination is reset to the
        /// source so the payload describes a return to where the cards came from. Moves whose
        /// source is neither PlayerInput nor Controller, such as Magnet moves, always pass, apart
        /// from DragEnd.
        /// </summary>
        public bool ValidateMove(MovePayload movePayload)
        {
            if (movePayload.moveCardType == MovePayload.Type.DragEnd)
            {
                // Dropping cards back on their own pile is always allowed. HandleDragStart locks
                // the source while dragging, so without this check a drop back onto it would be
                // rejected.
                if (movePayload.source == movePayload.destination)
                {
                    return true;
                }

                // Only the destination is checked for a drag end, because the source lock belongs
                // to the drag itself.
                bool locked = lockedPiles.ContainsKey(movePayload.destination) && lockedPiles[movePayload.destination].Count > 0;

                if (locked)
                {
                    movePayload.destination = movePayload.source;
                }

                return !locked;
            }

            // For taps and controller moves, a lock on either end rejects the move. Either end may
            // be null, hence the null checks.
            if (movePayload.moveCardSource == MovePayload.Source.PlayerInput || movePayload.moveCardSource == MovePayload.Source.Controller)
            {
                var sourceLocked = movePayload.source != null && lockedPiles.ContainsKey(movePayload.source) && lockedPiles[movePayload.source].Count > 0;
                var destinationLocked = movePayload.destination != null && lockedPiles.ContainsKey(movePayload.destination) && lockedPiles[movePayload.destination].Count > 0;

                if (sourceLocked || destinationLocked)
                {
                    movePayload.destination = movePayload.source;
                    return false;
                }
            }

            return true;
        }

        protected bool ShouldAnimateMove(MovePayload movePayload)
        {
            // BatteryRefill is the only move type that skips the animation path.
            if (movePayload.moveCardType == MovePayload.Type.BatteryRefill)
            {
                return false;
            }

            return true;
        }

        public void Animate(MovePayload movePayload)
        {
            if (!ShouldAnimateMove(movePayload))
            {
                // Skipped moves still go through AnimateFinished, so their callback fires, their
                // locks are released and the payload is released.
                AnimateFinished(movePayload);
                return;
            }

            // The drag handlers run before AnimateMove because AnimateFinished at the end of it
            // releases this payload's locks and the payload itself.
            switch (movePayload.moveCardType)
            {
                case MovePayload.Type.DragStart:
                    HandleDragStart(movePayload);
                    break;
                case MovePayload.Type.DragEnd:
                    HandleDragEnd(movePayload);
                    break;
            }

            // When a magnet move takes a card from the discard pile while the draw pile is empty,
            // the discard pile is locked by this payload until AnimateFinished releases it.
            // Meanwhile, player and controller moves touching it are rejected.
            if (movePayload.IsCardMove() && movePayload.moveCardSource == MovePayload.Source.Magnet && movePayload.source.type == Pile.Type.DeckDiscard && myBoard.boardController.boardState.GetDrawPileCardsCount() == 0)
            {
                SetPileLocked(movePayload.source, true, movePayload);
            }

            AnimateMove(movePayload);
        }

        /// <summary>
        /// Registers one tween for a group of cards: the first card's container is the root and the
        /// rest are passed as children. For a stack of three, card 0 is the root and cards 1 and 2
        /// are the children. Every card's input is turned off until RemoveAnimatingCards reports
        /// that all of its animations are done. An empty list throws.
        /// </summary>
        public void AddAnimatingCards(List<CardView> cardViews, MovePayload movePayload, Tween animation)
        {
            BoardRunningAnimations.AnimationType animationType = runningAnimations.GetAnimationTypeForMovePayload(movePayload);

            if (cardViews.Count == 0)
            {
                throw new UnityException("Trying to add empty animating card list!");
            }

            if(cardViews.Count == 1)
            {
                cardViews[0].cardViewInput.inputEnabled = false;
                runningAnimations.AddAnimation(cardViews[0].animationContainer, animationType, animation);
            }
            else
            {
                List<Transform> children = new List<Transform>();

                for (int i = 0; i < cardViews.Count; i++)
                {
                    CardView cardView = cardViews[i];

                    if (i > 0)
                    {
                        children.Add(cardView.animationContainer);
                    }

                    cardView.cardViewInput.inputEnabled = false;
                }

                runningAnimations.AddAnimation(cardViews[0].animationContainer, children, animationType, animation);
            }
        }

        /// <summary>
        /// Registers the group the same way as AddAnimatingCards, but in the registry of all
        /// animations, and leaves card input untouched.
        /// </summary>
        public void AddAnimatingCardsInAllAnimations(List<CardView> cardViews, MovePayload movePayload, Tween animation)
        {
            if (cardViews.Count == 0)
            {
                throw new UnityException("Trying to add empty animating card list!");
            }

            if (cardViews.Count == 1)
            {
                runningAnimations.AddAnimationInAllAnimations(cardViews[0].animationContainer, runningAnimations.GetAnimationTypeForMovePayload(movePayload), animation);
            }
            else
            {
                List<Transform> children = new List<Transform>();

                for (int i = 0; i < cardViews.Count; i++)
                {
                    CardView cardView = cardViews[i];

                    if (i > 0)
                    {
                        children.Add(cardView.animationContainer);
                    }
                }

                runningAnimations.AddAnimationInAllAnimations(cardViews[0].animationContainer, children, runningAnimations.GetAnimationTypeForMovePayload(movePayload), animation);
            }
        }

        /// <summary>
        /// Single-card form of AddAnimatingCards: it turns off input and registers the tween under
        /// the card's container.
        /// </summary>
        public void AddAnimatingCard(CardView cardView, MovePayload movePayload, Tween animation)
        {
            BoardRunningAnimations.AnimationType animationType = runningAnimations.GetAnimationTypeForMovePayload(movePayload);

            cardView.cardViewInput.inputEnabled = false;

            runningAnimations.AddAnimation(cardView.animationContainer, animationType, animation);
        }

        public void AddAnimatingCardInAllAnimations(CardView cardView, MovePayload movePayload, Tween animation)
        {
            runningAnimations.AddAnimationInAllAnimations(cardView.animationContainer, runningAnimations.GetAnimationTypeForMovePayload(movePayload), animation);
        }

        /// <summary>
        /// For each card, the tween is removed from both registries. Input comes back only when the
        /// callback reports that every animation on that card is finished, so a card with another
        /// tween still running stays disabled.
        /// </summary>
        public void RemoveAnimatingCards(List<CardView> cardViews, Tween animation)
        {
            foreach (var cardView in cardViews)
            {
                //Remove from all animations
                runningAnimations.RemoveAnimationFromAllAnimations(cardView.animationContainer, animation, null);

                runningAnimations.RemoveAnimation(cardView.animationContainer, animation, (finishedAllAnimations) =>
                {
                    cardView.cardViewInput.inputEnabled = finishedAllAnimations;
                });
            }
        }

        public void RemoveAnimatingCard(CardView cardView, Tween animation)
        {
            //Remove from all animations
            runningAnimations.RemoveAnimationFromAllAnimations(cardView.animationContainer, animation, null);

            runningAnimations.RemoveAnimation(cardView.animationContainer, animation, (finishedAllAnimations) =>
            {
                cardView.cardViewInput.inputEnabled = finishedAllAnimations;
            });
        }

        /// <summary>
        /// Only the first card's container is used, matching the root chosen in AddAnimatingCards.
        /// The list must hold at least one card, or the index throws.
        /// </summary>
        public void KillRunningAnimations(List<CardView> cardViews, MovePayload movePayload)
        {
            KillRunningAnimations(cardViews[0], movePayload);
        }

        public void KillRunningAnimations(CardView cardView, MovePayload movePayload)
        {
            // Kills the tweens of this payload's animation type, and also any WrongMove tween, on
            // the card's container.
            var animationType = runningAnimations.GetAnimationTypeForMovePayload(movePayload);
            runningAnimations.KillRunningAnimations(cardView.animationContainer, animationType);
            runningAnimations.KillRunningAnimations(cardView.animationContainer, BoardRunningAnimations.AnimationType.WrongMove);
        }

        /// <summary>
        /// Default, instant move. When CheckIfShouldLockDeckReset is true, DeckDraw input is locked
        /// around the layout step and unlocked again within this same call, before the payload
        /// finishes.
        /// </summary>
        protected virtual void AnimateMove(MovePayload movePayload)
        {
            var lockDeck = CheckIfShouldLockDeckReset(movePayload);

            if (lockDeck)
            {
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.DeckDraw, movePayload);
            }

            List<Pile> pilesToArrange = new List<Pile>()
            {
                movePayload.source,
                movePayload.destination
            };

            // Before the game starts no layout happens; the payload is only finished.
            if (GameKlondikeBase.Instance.gameStarted)
            {
                ArrangePiles(pilesToArrange);
                OptimizePileViews(pilesToArrange);
            }

            if (lockDeck)
            {
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.DeckDraw, movePayload);
            }

            AnimateFinished(movePayload);
        }

        /// <summary>
        /// Fires the move's callback, then drops every pile lock this payload holds, then releases
        /// the payload. The order matters because the payload is needed by both earlier steps.
        /// Face-change payloads that arrive before the game starts are flagged to be released after
        /// processing instead of right away.
        /// </summary>
        protected void AnimateFinished(MovePayload movePayload)
        {
            movePayload.TriggerAnimationFinishedCallback();

            ReleaseLockedPiles(movePayload);

            //release move payload here
            if (movePayload.IsCardFaceChange() && !GameKlondikeBase.Instance.gameStarted)
            {
                movePayload.releaseAfterProcessing = true;
            }
            else
            {
                movePayload.Release();
            }
        }

        private void SetPileLocked(Pile pile, bool locked, MovePayload movePayload)
        {
            // A null pile is ignored, which allows moves with a missing source or destination.
            if (pile == null)
            {
                return;
            }

            if (!lockedPiles.ContainsKey(pile))
            {
                lockedPiles.Add(pile, new List<MovePayload>());
            }

            // Locking the same payload twice adds it twice, and unlocking removes one occurrence
            // (List.Remove removes the first match), so every lock needs its own unlock.
            if (locked)
            {
                lockedPiles[pile].Add(movePayload);
            }
            else
            {
                if (lockedPiles[pile].Contains(movePayload))
                {
                    lockedPiles[pile].Remove(movePayload);
                }
            }
        }

        /// <summary>
        /// Clears this payload's locks on both ends, including those taken by HandleDragStart or by
        /// the magnet rule in Animate.
        /// </summary>
        protected void ReleaseLockedPiles(MovePayload movePayload)
        {
            SetPileLocked(movePayload.source, false, movePayload);
            SetPileLocked(movePayload.destination, false, movePayload);
        }

        /// <summary>
        /// Invalid drags are ignored. A valid drag watches the first card and locks the source
        /// pile. It then chains the dragged cards under the animation container and re-runs the
        /// visibility rules on the source, so the cards left behind are shown correctly.
        /// </summary>
        protected override void HandleDragStart(MovePayload movePayload)
        {
            if (!movePayload.isValid)
            {
                return;
            }

            WatchDraggedCard(movePayload.cards[0]);

            SetPileLocked(movePayload.source, true, movePayload);

            PrepareCardsForDrag(movePayload, null);
            OptimizePileView(movePayload.source);
        }

        /// <summary>
        /// Unlocks the source whether or not the drag was valid. It reads cards[0], so the payload
        /// must carry at least one card.
        /// </summary>
        protected override void HandleDragEnd(MovePayload movePayload)
        {
            SetPileLocked(movePayload.source, false, movePayload);

            UnwatchDraggedCard(movePayload.cards[0]);
        }

        /// <summary>
        /// Lays out every pile in a fixed order: foundations, tableau, discard, draw, then the
        /// LightDeck if the board has one. Backgrounds are left as they are (withBackground false).
        /// Discard and draw at index 0 are used without a null check; only the LightDeck is
        /// optional.
        /// </summary>
        public virtual void ArrangeAllPiles()
        {
            BoardState bs = myBoard.boardController.boardState;

            List<Pile> pileList = bs.GetFoundations();
            foreach (var pile in pileList)
            {
                ArrangePile(pile);
                OptimizePileView(pile, false);
            }

            pileList = bs.GetTableauPiles();
            foreach (var pile in pileList)
            {
                ArrangePile(pile);
                OptimizePileView(pile, false);
            }

            var pileModel = bs.GetPile(Pile.Type.DeckDiscard, 0);
            ArrangePile(pileModel);
            OptimizePileView(pileModel, false);

            pileModel = bs.GetPile(Pile.Type.DeckDraw, 0);
            ArrangePile(pileModel);
            OptimizePileView(pileModel, false);

            pileModel = bs.GetPile(Pile.Type.LightDeck, 0);
            if (pileModel != null)
            {
                ArrangePile(pileModel);
                OptimizePileView(pileModel, false);
            }
        }

        /// <summary>
        /// Same pile order as ArrangeAllPiles, but it only applies the visibility rules, and it
        /// updates the backgrounds too.
        /// </summary>
        public void OptimizeAllPiles()
        {
            BoardState bs = myBoard.boardController.boardState;

            List<Pile> pileList = bs.GetFoundations();
            foreach (var pile in pileList)
            {
                OptimizePileView(pile);
            }

            pileList = bs.GetTableauPiles();
            foreach (var pile in pileList)
            {
                OptimizePileView(pile);
            }

            var pileModel = bs.GetPile(Pile.Type.DeckDiscard, 0);
            OptimizePileView(pileModel);

            pileModel = bs.GetPile(Pile.Type.DeckDraw, 0);
            OptimizePileView(pileModel);

            pileModel = bs.GetPile(Pile.Type.LightDeck, 0);
            if (pileModel != null)
            {
                OptimizePileView(pileModel);
            }
        }

        /// <summary>
        /// Skips null piles, Initial piles and duplicates. A move whose source and destination are
        /// the same pile is therefore arranged once.
        /// </summary>
        private void ArrangePiles(List<Pile> pilesToArrange)
        {
            List<Pile> pilesArranged = new List<Pile>();
            foreach (var pile in pilesToArrange)
            {
                if (pile != null && pile.type != Pile.Type.Initial && !pilesArranged.Contains(pile))
                {
                    pilesArranged.Add(pile);
                }
            }

            foreach (var pile in pilesArranged)
            {
                ArrangePile(pile);
            }
        }

        /// <summary>
        /// Lays out a pile from its current model. Piles with no view are skipped. The height is
        /// set before the positions are read, and position i is used for card i, so the calculator
        /// must return at least one position per card. Each card is re-added to the pile view and
        /// snapped into place with no rotation.
        /// </summary>
        protected virtual void ArrangePile(Pile pileModel, bool updateUI = true)
        {
            PileView pileView = myBoardView.GetPileView(pileModel);

            if (pileView == null)
            {
                return;
            }

            UpdatePileHeight(pileView);

            Vector3[] allCardPositions = myBoardView.pileViewHeightCalculator.GetCardPositions(pileView.myPile);

            for (int i = 0; i < pileModel.cards.Count; i++)
            {
                Card card = pileModel.cards[i];
                CardView cardView = myBoardView.GetCardView(card);
                pileView.AddCard(cardView);

                cardView.transform.localPosition = allCardPositions[i];
                cardView.transform.localRotation = Quaternion.identity;

                if (updateUI)
                {
                    cardView.UpdateUI();
                }
            }
        }

        /// <summary>
        /// Like ArrangePile, but it uses the payload's after-move board state when there is one, so
        /// the view shows the result of the move. If the number of positions does not match the
        /// number of cards, this throws.
        /// </summary>
        protected void ArrangePileUsingBoardState(Pile pileModel, MovePayload movePayload, bool updateUI)
        {
            PileView pileView = myBoardView.GetPileView(pileModel);

            if (pileView == null)
            {
                return;
            }

            Pile pileToArrangeModel = pileModel;

            if (movePayload.boardStateAfter != null)
            {
                // Looks up the matching pile in the after-move state.
                pileToArrangeModel = movePayload.boardStateAfter.GetPile(pileModel);
            }

            UpdatePileHeight(pileView, pileToArrangeModel);

            Vector3[] allCardPositions = myBoardView.pileViewHeightCalculator.GetCardPositions(pileToArrangeModel);

            if (pileToArrangeModel.Count != allCardPositions.Length)
            {
                throw new UnityException("Card count mismatch");
            }

            for (int i = 0; i < pileToArrangeModel.cards.Count; i++)
            {
                Card card = pileToArrangeModel.cards[i];
                CardView cardView = myBoardView.GetCardView(card);
                
                pileView.AddCard(cardView, i, allCardPositions[i]);

                if (updateUI)
                {
                    cardView.UpdateUI();
                }
            }
        }

        /// <summary>
        /// Sizes the view from the pile it already holds.
        /// </summary>
        protected void UpdatePileHeight(PileView pileView)
        {
            float height = myBoardView.pileViewHeightCalculator.GetPileHeight(pileView.myPile);

            pileView.SetHeight(height);
        }

        /// <summary>
        /// Sizes the view from the given model, such as a pile from the after-move state.
        /// </summary>
        protected void UpdatePileHeight(PileView pileView, Pile pileModel)
        {
            float height = myBoardView.pileViewHeightCalculator.GetPileHeight(pileModel);

            pileView.SetHeight(height);
        }

        /// <summary>
        /// Parents the first dragged card to the given transform, or to the board's animation
        /// container when it is null. Each later card becomes a child of the card before it, so
        /// moving the first card carries the whole chain. ResetLocalPositionZ is called on every
        /// link.
        /// </summary>
        protected void PrepareCardsForDrag(MovePayload movePayload, Transform parent)
        {
            if (parent == null)
            {
                parent = myBoardView.animationContainer;
            }

            CardView firstCardView = myBoardView.GetCardView(movePayload.cards[0]);
            firstCardView.transform.SetParent(parent);
            firstCardView.transform.ResetLocalPositionZ();

            Transform lastParent = firstCardView.transform;
            for (int i = 1; i < movePayload.cards.Count; i++)
            {
                Card card = movePayload.cards[i];
                CardView cardView = myBoardView.GetCardView(card);
                cardView.transform.SetParent(lastParent);
                cardView.transform.ResetLocalPositionZ();
                lastParent = cardView.transform;
            }
        }

        protected Transform PrepareCardForAnimation(string animationId, CardView cardView, MovePayload movePayload)
        {
            Transform dummyContainer = myBoardView.GetDummyContainerOnAnimationLayer(animationId + "_" + cardView.myCard.ToString(), cardView.transform, true);
            ForceUpdateFollowTransform(dummyContainer);

            cardView.animationContainer.SetParent(dummyContainer);
            cardView.animationContainer.ResetLocalPositionZ();

            // Player-started magic moves get a star-trail prefab and a highlight. Any other move
            // destroys a trail left by an earlier move and clears the highlight.
            if (movePayload.IsMagicMove() && movePayload.moveCardSource == MovePayload.Source.PlayerInput)
            {
                var cardStarTrailHighlight = UnityEngine.Object.Instantiate(ResourceLoader.LoadPrefab("Card", "CardStarTrail", null));
                cardStarTrailHighlight.name = "CardStarTrail";
                cardStarTrailHighlight.transform.SetParent(cardView.animationContainer);
                cardStarTrailHighlight.transform.localPosition = Vector3.zero;
                cardStarTrailHighlight.transform.localScale = Vector3.one;

                cardView.SetHighlight(true);
            }
            else
            {
                Transform existingCardStarTrail = cardView.animationContainer.Find("CardStarTrail");
                if (existingCardStarTrail != null)
                {
                    UnityEngine.Object.Destroy(existingCardStarTrail.gameObject);
                }

                cardView.SetHighlight(false);
            }

            return dummyContainer;
        }

        /// <summary>
        /// Moves the animation container back under its card as the first child and resets its
        /// local scale, position and rotation. The trail and highlight are cleared only for player
        /// magic moves, the same case in which PrepareCardForAnimation added them.
        /// </summary>
        protected void PrepareCardAfterAnimation(Card c, MovePayload movePayload)
        {
            var cardView = myBoardView.GetCardView(c);
            cardView.animationContainer.SetParent(cardView.transform);
            cardView.animationContainer.SetAsFirstSibling();

            cardView.animationContainer.localScale = Vector3.one;
            cardView.animationContainer.localPosition = Vector3.zero;
            cardView.animationContainer.localRotation = Quaternion.identity;

            if (movePayload.IsMagicMove() && movePayload.moveCardSource == MovePayload.Source.PlayerInput)
            {
                Transform existingCardStarTrail = cardView.animationContainer.Find("CardStarTrail");
                if (existingCardStarTrail != null)
                {
                    UnityEngine.Object.Destroy(existingCardStarTrail.gameObject);
                }

                cardView.SetHighlight(false);
            }
        }

        /// <summary>
        /// Empties and nulls both the registry and the lock map; PrintLockedPiles checks
        /// lockedPiles for null.
        /// </summary>
        protected override void CustomRelease()
        {
            runningAnimations.Clear();
            runningAnimations = null;

            lockedPiles.Clear();
            lockedPiles = null;
        }

        /// <summary>
        /// True only for a valid single-card move between the draw and discard piles that leaves
        /// the source empty. The after-move state is used when it is present. Example: moving the
        /// last draw card to discard has 1 card and an after-state source count of 0, so it returns
        /// true; with 3 cards left on the draw pile it returns false.
        /// </summary>
        protected bool CheckIfShouldLockDeckReset(MovePayload movePayload)
        {
            if (!movePayload.isValid || movePayload.cards == null || movePayload.cards.Count == 0)
            {
                return false;
            }

            bool sourcedestination = (movePayload.source.type == Pile.Type.DeckDraw && movePayload.destination.type == Pile.Type.DeckDiscard) ||
                                     (movePayload.source.type == Pile.Type.DeckDiscard && movePayload.destination.type == Pile.Type.DeckDraw);

            if (!sourcedestination)
            {
                return false;
            }

            int sourceCardCount = movePayload.source.cards.Count;

            if (movePayload.boardStateAfter != null)
            {
                sourceCardCount = movePayload.boardStateAfter.GetPile(movePayload.source).cards.Count;
            }

            return movePayload.cards.Count == 1 && sourceCardCount == 0;
        }

        /// <summary>
        /// Removes duplicates and Initial piles, then applies the visibility rules to each
        /// remaining pile's view.
        /// </summary>
        protected void OptimizePileViews(List<Pile> piles)
        {
            List<Pile> pilesOptimized = new List<Pile>();
            foreach (var pile in piles)
            {
                if (!pilesOptimized.Contains(pile) && pile.type != Pile.Type.Initial)
                {
                    pilesOptimized.Add(pile);
                }
            }

            foreach (var pile in pilesOptimized)
            {
                OptimizePileView(myBoardView.GetPileView(pile));
            }
        }

        /// <summary>
        /// Piles with no view are skipped.
        /// </summary>
        protected void OptimizePileView(Pile pile, bool withBackground = true)
        {
            PileView pileView = myBoardView.GetPileView(pile);

            if (pileView != null)
            {
                OptimizePileView(pileView, withBackground);
            }
        }

        /// <summary>
        /// Applies per-type visibility rules. Tableau piles only update their background.
        /// Foundation, discard, draw and Initial piles show at most their top two cards. LightDeck
        /// piles hide every card.
        /// </summary>
        protected void OptimizePileView(PileView pileView, bool withBackground = true)
        {
            Card card = null;
            CardView cardView = null;

            switch (pileView.myPile.type)
            {
                case Pile.Type.Tableau:

                    if (withBackground)
                    {
                        pileView.SetBackgroundActive(pileView.CardViewCount == 0);
                    }

                    break;
                case Pile.Type.Foundation:
                case Pile.Type.DeckDiscard:
                case Pile.Type.DeckDraw:
                case Pile.Type.Initial:
                    // The smaller of the view's card count and the model's card count, so indices
                    // stay valid in both.
                    int cardCount = Mathf.Min(pileView.CardViewCount, pileView.myPile.Count);

                    int maximumCardsToShow = 2;

                    if (cardCount > maximumCardsToShow)
                    {
                        // Hides every card below the top two. Example with 5 cards: indices 2, 1
                        // and 0 are hidden here, and the next loop shows 4 and 3.
                        for (int i = cardCount - (maximumCardsToShow + 1); i >= 0; --i)
                        {
                            card = pileView.myPile.cards[i];
                            cardView = myBoardView.GetCardView(card);

                            if (cardView.gameObject.activeSelf)
                            {
                                cardView.gameObject.SetActive(false);
                            }


                        }

                        for (int i = cardCount - 1; i >= cardCount - 2; --i)
                        {
                            if (i < 0 || i > pileView.myPile.Count - 1)
                            {
                                Logger.Error($"Found invalid index {i} {pileView.myPile.Count}");
                            }
                            else
                            {
                                card = pileView.myPile.cards[i];
                                cardView = myBoardView.GetCardView(card);

                                if (!cardView.gameObject.activeSelf)
                                {
                                    cardView.gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With two cards or fewer, every card is shown.
                        for (int i = cardCount - 1; i >= 0; --i)
                        {
                            if (i < 0 || i > pileView.myPile.Count - 1)
                            {
                                Logger.Error($"Found invalid index {i} {pileView.myPile.Count}");
                            }
                            else
                            {
                                card = pileView.myPile.cards[i];
                                cardView = myBoardView.GetCardView(card);

                                if (!cardView.gameObject.activeSelf)
                                {
                                    cardView.gameObject.SetActive(true);
                                }
                            }
                        }
                    }

                    // The background shows only when the view holds no cards.
                    if (withBackground)
                    {
                        pileView.SetBackgroundActive(pileView.CardViewCount == 0);
                    }

                    break;
                // Every LightDeck card view and its animation container are hidden.
                case Pile.Type.LightDeck:
                    cardCount = Mathf.Min(pileView.CardViewCount, pileView.myPile.Count);

                    for (int i = cardCount - 1; i >= 0; --i)
                    {
                        if (i < 0 || i > pileView.myPile.Count - 1)
                        {
                            Logger.Error($"Found invalid index {i} {pileView.myPile.Count}");
                        }
                        else
                        {
                            card = pileView.myPile.cards[i];
                            cardView = myBoardView.GetCardView(card);

                            if (cardView.gameObject.activeSelf)
                            {
                                cardView.gameObject.SetActive(false);
                            }

                            if (cardView.animationContainer.gameObject.activeSelf)
                            {
                                cardView.animationContainer.gameObject.SetActive(false);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the FollowTransform's LateUpdate right away, so the transform catches up within the
        /// current frame. It does nothing if the component is absent.
        /// </summary>
        protected void ForceUpdateFollowTransform(Transform t)
        {
            FollowTransform ft = t.GetComponent<FollowTransform>();
            if (ft != null)
            {
                ft.LateUpdate();
            }
        }

        /// <summary>
        /// Sets alpha to 0 on the animation container of each valid, active card. Inactive cards
        /// keep their current alpha. FadeIn later tweens the same CanvasGroup back to 1.
        /// </summary>
        public void HideAllCards()
        {
            List<CardView> cardViews = myBoardView.GetCardViews(myBoard.boardController.boardState.GetAllCards());
            for (int i = 0; i < cardViews.Count; ++i)
            {
                if (cardViews[i].myCard.IsValid && cardViews[i].gameObject.activeSelf)
                {
                    cardViews[i].animationContainer.GetComponent<CanvasGroup>().alpha = 0f;
                }
            }
        }

        /// <summary>
        /// Logs each key in the lock map. Keys whose lists have emptied are still counted, because
        /// SetPileLocked never removes keys.
        /// </summary>
        public void PrintLockedPiles()
        {
            if (lockedPiles != null && lockedPiles.Count > 0)
            {
                string lockedPilesString = string.Empty;

                foreach (var lp in lockedPiles.Keys)
                {
                    lockedPilesString += lp.ToString() + " : ";
                }

                Logger.Error($"Found {lockedPiles.Count} locked piles - {lockedPilesString}");
            }
            else
            {
                Logger.Info($"No locked piles found!");
            }
        }

        /// <summary>
        /// Logs the cards whose input is currently turned off, for example because a registered
        /// tween has not been removed yet.
        /// </summary>
        public void PrintLockedCards()
        {
            List<Card> allCards = myBoard.boardController.boardState.GetAllCards();
            List<CardView> allCardViews = myBoardView.GetCardViews(allCards);

            List<CardView> lockedCardViews = new List<CardView>();

            foreach (var cv in allCardViews)
            {
                if (!cv.cardViewInput.inputEnabled)
                {
                    lockedCardViews.Add(cv);
                }
            }

            if (lockedCardViews.Count > 0)
            {
                string lockedCardsString = string.Empty;

                foreach (var lcv in lockedCardViews)
                {
                    lockedCardsString += lcv.myCard.ToString() + " : ";
                }

                Logger.Error($"Found {lockedCardViews.Count} locked cards - {lockedCardsString}");
            }
            else
            {
                Logger.Info($"No locked cards found!");
            }
        }

        protected Tween FadeIn(Card card, float duration)
        {
            CardView cv = myBoardView.GetCardView(card);
            return FadeIn(cv, duration);
        }

        /// <summary>
        /// Returns a tween of the animation container's CanvasGroup alpha up to 1, so callers can
        /// place it in a sequence. FadeOut below does the same toward 0.
        /// </summary>
        protected Tween FadeIn(CardView cv, float duration)
        {
            CanvasGroup cg = cv.animationContainer.GetComponent<CanvasGroup>();
            return cg.DOFade(1f, duration);
        }

        protected Tween FadeOut(Card card, float duration)
        {
            CardView cv = myBoardView.GetCardView(card);
            return FadeOut(cv, duration);
        }

        protected Tween FadeOut(CardView cv, float duration)
        {
            CanvasGroup cg = cv.animationContainer.GetComponent<CanvasGroup>();
            return cg.DOFade(0f, duration);
        }

        /// <summary>
        /// These do nothing here; BoardAnimatorOpponent overrides the fade-in and fade-out with
        /// foundation-only sequences.
        /// </summary>
        public virtual void FadeInAllCards(Action startCallback, Action finishCallback)
        {
        }

        public virtual void FadeOutAllCards(Action callback)
        {
        }

        protected virtual List<List<CardView>> GetFadeAnimationOrder()
        {
            return null;
        }
    }
}
