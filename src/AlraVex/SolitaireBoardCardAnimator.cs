using Jalbelio.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Sends a magic-moved card to its suit's foundation if the rules allow it, otherwise to the
    /// discard pile, through one of a fixed set of reserved moving piles. Init must run after
    /// boardViewModel is set, since it reads the model's bus and moving piles from it.
    /// </summary>
    public class SolitaireBoardCardAnimator : Jalbelio.Base.LanmeLia
    {

        public IEventBus boardBus;

        [HideInInspector]
        public SolitaireBoardKlondikeVM boardViewModel;

        /// <summary>
        /// Taken once in Init and marked reserved, so normal card moves cannot claim them; one pile
        /// is needed per magic animation running at the same time.
        /// </summary>
        MovingPileModel[] reservedMovingPiles;

        /// <summary>
        /// How many moving piles for magic that are reserved at the start of a game
        /// </summary>
        public int reservedMovingPileCount = 2;


        /// <summary>
        /// List of piles that are used.
        /// </summary>
        List<MovingPileModel> inUseMovingPiles = new List<MovingPileModel>();


        public enum AnimationStyle { Direct, Reveal, FromMagicButton }
        public AnimationStyle animationStyle = AnimationStyle.Reveal;

        public bool lockInputAtMagicUse = false;
        public float MAGIC_CARD_VERTICAL_TRANSLATION_FROM_PILE_DURATION = 0.5f;

        /// <summary>
        /// This one is when is used the Reveal animation
        /// </summary>

        public float delayBetweenVerticalMoveAndCardMove = 0.4f;


        Coroutine magicCardAnimationCoroutine;
        Card animatedMagicCard;
        DG.Tweening.Tween cardRevealAnimation;
        CardPileModel magicCardInitialPile;
        bool magicAnimationOngoing = false;

        public void Init()
        {
            // Overwrites any bus assigned from outside, so the listeners below always go on the
            // board model's bus.
            boardBus = boardViewModel.getModel().myBus;

            // Create reserved piles
            reservedMovingPiles = new MovingPileModel[reservedMovingPileCount];
            for (int i = 0; i < reservedMovingPiles.Length; i++)
            {
                // Requires the model to still have reservedMovingPileCount free moving piles at
                // this point; the shown code does not check the result before using it.
                reservedMovingPiles[i] = boardViewModel.getModel().GetFirstFreeMovingPile(true);
                // Tags are "magic0", "magic1" and so on, one per index.
                reservedMovingPiles[i].SetReserved("magic" + i);
            }
            AddListeners();
        }

        void AddListeners()
        {
            boardBus.AddListener<BoardChannel.MoveCardWithMagic>(this, AtMoveCardWithMagic);            
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        /// <summary>
        /// Returns a reserved pile that holds no cards and is not already claimed, and records it
        /// as claimed. The claim is dropped only in the atFinish callback built in
        /// CallMoveCardEvent.
        /// </summary>
        MovingPileModel GetFreePile()
        {
            //Iterate pile reservation and check if some pile is not in use and does not have cards int it
            MovingPileModel freePile = null;
            for (int i = 0; i < reservedMovingPiles.Length; i++)
            {
                // Both checks are needed: a pile can be empty while its move is still starting, or
                // claimed while its cards are in flight.
                if (!reservedMovingPiles[i].HasCards() && !inUseMovingPiles.Contains(reservedMovingPiles[i]) )
                {
                    // It can be used
                    freePile = reservedMovingPiles[i];
                    break;
                }
            }

            // If we did not found any free piles, we have a magic count error
            if (freePile == null)
            {
                // Reached when more magic moves overlap than there are reserved piles, for example
                // three at once with the default count of 2.
                throw new UnityException("Could not get a reserved pile for magic!");
            }
            // We found, store to the list
            inUseMovingPiles.Add(freePile);

            return freePile;
        }


        /// <summary>
        /// Each style claims its pile before any animation starts, so a missing pile throws before
        /// input gets locked by an animation.
        /// </summary>
        void AtMoveCardWithMagic(BoardChannel.MoveCardWithMagic e)
        {
            MovingPileModel reservedPile = GetFreePile();
            if (lockInputAtMagicUse)
            {                
                // The lock reason includes value and suit, so the unlock in atFinish must build
                // exactly the same string for the lock to be released.
                boardBus.Publish<BoardChannel.SetInputTouchLocked>(new BoardChannel.SetInputTouchLocked(true, "card_magic_" + e.cardToMoveWithMagic.Value + e.cardToMoveWithMagic.Suit));
                Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Tower.MenuBarChannel.SetButtonsEnabled>(new Jalbelio.Tower.MenuBarChannel.SetButtonsEnabled(true, "card_magic_" + e.cardToMoveWithMagic.Value + e.cardToMoveWithMagic.Suit, false));
            }

            switch (animationStyle)
            {
                case AnimationStyle.Direct:
                    DoDirectAnimation(e, reservedPile);
                    break;

                case AnimationStyle.Reveal:
                    DoRevealAnimation(e, reservedPile);
                    break;

                case AnimationStyle.FromMagicButton:
                    DoFromMagicButtonAnimation(e, reservedPile);
                    break;

                // An unknown style releases its pile and runs no animation, but input may already
                // have been locked above with nothing to unlock it.
                default:
                    inUseMovingPiles.Remove(reservedPile);
                    break;
            }
        }

        /// <summary>
        /// Raises the card by its own height, then after delayBetweenVerticalMoveAndCardMove
        /// seconds hands it to the reserved pile for the move.
        /// </summary>
        void DoRevealAnimation( BoardChannel.MoveCardWithMagic e, MovingPileModel reservedPile)
        {            
            // Place a helper moving card
            CardViewModel magicCardView = boardViewModel.cardModelToViewModel[e.cardToMoveWithMagic];

            // The card's own height is the rise distance; for example, a card 200 units tall rises
            // 200 local units.
            float movementDistnace = magicCardView.gameObject.GetComponent<RectTransform>().sizeDelta.y;

            //Move the card up to top of the pile
            e.cardToMoveWithMagic.ignoreArrangeCardForMagicCard = true;
            e.cardToMoveWithMagic.IsInteractable = true;

            cardRevealAnimation = magicCardView.transform.DOLocalMoveY(magicCardView.transform.localPosition.y + movementDistnace, MAGIC_CARD_VERTICAL_TRANSLATION_FROM_PILE_DURATION)
            .OnComplete(() => {

                // The tween can finish after the board is torn down; if the view model is gone, no
                // coroutine starts and the reserved pile stays claimed.
                if (boardViewModel != null)
                {
                    ///At complete, reveal animation.
                    /// At that point create real movable card, delete the original card (no need, it will handled by the pile)
                    /// Move it to top of target pile

                    Vector3 originalCardWorldPosition = magicCardView.transform.position;
                    // Get as reserved pile y
                    boardViewModel.pileModelToViewModel[reservedPile].transform.position = originalCardWorldPosition;

                    // Create magic card animator
                    animatedMagicCard = e.cardToMoveWithMagic;
                    // These fields let AtBeforeStopGame undo a move that is still running.
                    magicAnimationOngoing = true;
                    magicCardInitialPile = e.fromPile;
                    e.cardToMoveWithMagic.SetStarsTrail(CardStarsTrail.STARS_TRAIL_ENABLED);
                    e.cardToMoveWithMagic.TurnFaceUp(false);

                    e.cardToMoveWithMagic.IsInteractable = true;

                    // Normal callbacks
                    magicCardAnimationCoroutine = StartCoroutine( UseMagicWithAnimation(e, reservedPile ) );
                }
            });
        }

        /// <summary>
        /// Sets the coroutine field back to null once the move is sent, so a later stop does not
        /// try to stop a coroutine that has already finished.
        /// </summary>
        protected IEnumerator UseMagicWithAnimation(BoardChannel.MoveCardWithMagic e, MovingPileModel reservedPile)
        {
            yield return new WaitForSeconds(delayBetweenVerticalMoveAndCardMove);
            CallMoveCardEvent(e, reservedPile);            
            magicCardAnimationCoroutine = null;
        }

        /// <summary>
        /// DoAnimation direct to move card allready to magic
        /// </summary>
        void DoDirectAnimation(BoardChannel.MoveCardWithMagic e, MovingPileModel reservedPile)
        {
            
            // Place a helper moving card
            CardViewModel card = boardViewModel.cardModelToViewModel[e.cardToMoveWithMagic];
            
            // Get the y position of where the card resides - this is used for magic reserved pile because we don't want to move the card!
            Vector3 originalCardWorldPosition = card.transform.position;

            // Get as reserved pile y
            boardViewModel.pileModelToViewModel[reservedPile].transform.position = originalCardWorldPosition;

            // Create magic card animator
            animatedMagicCard = e.cardToMoveWithMagic;
            // Records the state AtBeforeStopGame needs to face the card back down and rearrange
            // its original pile.
            magicAnimationOngoing = true;
            magicCardInitialPile = e.fromPile;
            e.cardToMoveWithMagic.ignoreArrangeCardForMagicCard = true;
            e.cardToMoveWithMagic.SetStarsTrail(CardStarsTrail.STARS_TRAIL_ENABLED);
            e.cardToMoveWithMagic.TurnFaceUp(false);

            e.cardToMoveWithMagic.IsInteractable = true;
            // Normal callbacks
            CallMoveCardEvent(e, reservedPile);
            
        }

        // Plays the magic button animation first, then the direct animation
        void DoFromMagicButtonAnimation(BoardChannel.MoveCardWithMagic e, MovingPileModel reservedPile)
        {                       
            // The card's world position is passed as the start point for the magic button
            // animation; the direct move runs from the delegate once that animation calls back.
            CardViewModel card = boardViewModel.cardModelToViewModel[e.cardToMoveWithMagic];
            Vector3 originalMagicButtonPosition = card.transform.position;
            Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.BoardV2.BoardV2Channel.StartMagicButtonUseMagicAnimation(originalMagicButtonPosition,delegate
                {
                    DoDirectAnimation(e, reservedPile);
                }
            ));
        }

        /// <summary>
        /// Picks the target pile and publishes the animated move. Every path reports to e.callback;
        /// the success path also releases the pile and the input lock.
        /// </summary>
        void CallMoveCardEvent( BoardChannel.MoveCardWithMagic e, MovingPileModel reservedPile)
        {
            Card card = e.cardToMoveWithMagic;

            // With no board the reserved pile stays in inUseMovingPiles and any input lock stays
            // set.
            if (boardViewModel == null)
            {
                if (e.callback != null)
                {
                    e.callback(false);
                }
                return;
            }


            SolitaireBoardModel boardModel = boardViewModel.getModel();

            CardPileModel pileTarget = null;

            // Foundation is keyed by e.cardsuit, not by card.Suit.
            if (boardModel.cardRules.CanAddCards(card, boardModel.pileFoundations[e.cardsuit]))
            {
                pileTarget = boardModel.pileFoundations[e.cardsuit];
            }
            else
            {
                pileTarget = boardModel.pileDiscard;
            }



            // Runs when the animated move ends, in either outcome. It clears the magic flags,
            // frees the reserved pile, and reports to the caller before unlocking input.
            BoardChannel.AtFinish atFinish = delegate (bool wasSuccess)
            {
                card.ignoreArrangeCardForMagicCard = false;
                card.SetStarsTrail(CardStarsTrail.STARS_TRAIL_DISABLED);
                if (wasSuccess)
                {
                    // Hide the card from this animation layer

                }
                else
                {
                    // Since we failed, turn it back to face down - no animation
                    card.TurnFaceDown();
                }
                // Only one flag is kept, so if two magic moves overlap, the first one to finish
                // clears it for both.
                magicAnimationOngoing = false;
                if (inUseMovingPiles.Contains(reservedPile))
                {
                    inUseMovingPiles.Remove(reservedPile);
                }

                // Callback if it was success
                if (e.callback != null)
                {
                    e.callback(wasSuccess);
                }

                if (lockInputAtMagicUse)
                {
                    boardBus.Publish<BoardChannel.SetInputTouchLocked>(new BoardChannel.SetInputTouchLocked(false, "card_magic_" + e.cardToMoveWithMagic.Value + e.cardToMoveWithMagic.Suit));
                    // The last argument is true only for MAGIC moves.
                    Jalbelio.Events.EventBus.Instance.Publish<Jalbelio.Tower.MenuBarChannel.SetButtonsEnabled>(new Jalbelio.Tower.MenuBarChannel.SetButtonsEnabled(false, "card_magic_" + e.cardToMoveWithMagic.Value + e.cardToMoveWithMagic.Suit , e.source == BoardChannel.MoveCardSource.MAGIC ));
                }


            };

            // Similar event is also used with button drag in player input 
            if (boardModel.moveWithAnimations)
            {

                // First the main card trough
                BoardChannel.MoveCardsFromPileToPileWithAnimation animatedMove = new BoardChannel.MoveCardsFromPileToPileWithAnimation(
                    card,
                    e.fromPile,
                    pileTarget,
                    e.source,
                    atFinish,
                    false);
                // Makes the mover use the pile already placed on the card, not take any free
                // moving pile.
                animatedMove.useReservedMovingPile = reservedPile;
                boardModel.myBus.Publish(animatedMove);
            }
            else
            {
                // old way, let's not implement now
                if (e.callback != null)
                {
                    e.callback(false);
                }
                // Callback is reported as failed before throwing; the reserved pile and any input
                // lock are not released on this path.
                throw new UnityException("Not implemented.");
            }

        }




        /// <summary>
        /// Reverses the rise tween and restores the animated card so no half-moved magic card is
        /// left over from the game that is ending.
        /// </summary>
        protected void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            RemoveListeners();

            if (cardRevealAnimation != null)
            {
                // PlayBackwards is called on every stop, even if the tween has already finished,
                // so a card that rose may slide back down.
                cardRevealAnimation.PlayBackwards();
            }

            // After stopping the game, hide all magic cards
            // We might be at the animation and the animated card may be e.g. on discard pile which must be cleared when the game ends
            // as the cards of that game will be cleared
            if (magicAnimationOngoing)
            {
                if (magicCardAnimationCoroutine != null)
                {
                    StopCoroutine(magicCardAnimationCoroutine);
                }
                // animatedMagicCard is set whenever magicAnimationOngoing is true, so it is not
                // null here.
                animatedMagicCard.TurnFaceDown();
                animatedMagicCard.SetStarsTrail(CardStarsTrail.STARS_TRAIL_DISABLED);
                animatedMagicCard.ignoreArrangeCardForMagicCard = false;
                // After we've cleared the animating cards, arrange the card in the pile so it's back visible
                // Check if we exist, this may have been called when we're already destroyed state
                if (boardViewModel != null)
                {
                    // Uses the pile the card started from, since ignoreArrangeCardForMagicCard has
                    // just been cleared.
                    boardViewModel.pileModelToViewModel[magicCardInitialPile].ArrangeCardViews();
                }
            }


        }


        void RemoveListeners()
        {
            // Removes this object's listeners from both the global bus and the board bus.
            EventBus.Instance.RemoveAllListeners(this);


            boardBus.RemoveAllListeners(this);
        }
    }
}
