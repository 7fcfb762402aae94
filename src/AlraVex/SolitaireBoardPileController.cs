/*
 * Handles player interaction with one Klondike board by listening on the board's event bus: taps,
 * drag start, drag movement and drag end, deck resets, highlights and failed moves. Init must run
 * first. It binds the bus, attaches the listeners and, for the local player, reserves a moving
 * pile for drags and gives the deck-reset pile its deck behaviour. A drag starts in AtTouchCard,
 * follows the pointer in AtMovingPileDrag and ends in AtMovingPileEndDrag, which raycasts from the
 * card's corners to choose a destination or rolls the cards back. dragCard, currentMovingPile,
 * sourceMovingPile and offsetAtDrag hold the drag in progress and are cleared when it ends. The
 * deck-reset count also decides when the new-game button is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	public class SolitaireBoardPileController : LanmeLia
	{
		/// <summary>
		/// Taken from the board model in Init. All board events are published and received through
		/// it.
		/// </summary>
		protected IEventBus solitaireBoardBus;

		public bool isMoving { get; private set; }
        /// <summary>
        /// True from the start of a deck reset until its atFinish delegate runs. It blocks a second
        /// reset and blocks touches on the draw and discard piles.
        /// </summary>
        public bool isDeckResetRunning { get; private set; }
        /// <summary>
        /// Counts deck resets. It is incremented when a reset starts and decremented when a reset
        /// fails or, while still below the threshold, when a reset is undone.
        /// </summary>
        int countDeckReset = 0;

		protected SolitaireBoardKlondikeVM boardViewModel;

        /// <summary>
        /// When countDeckReset equals this value (2), AtCardsReachedDestination enables the
        /// new-game button.
        /// </summary>
        private int EnableNewGameButtonResetTimes = 2;

        /// <summary>
        /// Ensures EnableNewGameButton is published at most once by this controller.
        /// </summary>
        private bool newGameEventSent = false;

        /// <summary>
        /// The moving pile view that follows the pointer. It is set in AtMovingPileStartDrag.
        /// </summary>
        private CardPileViewModel currentMovingPile;
        /// <summary>
        /// The pile view the drag started from. It is used to exclude that pile as a target and to
        /// recognise draw-pile drags.
        /// </summary>
        private CardPileViewModel sourceMovingPile;
        /// <summary>
        /// The card view that began the drag. While it is non-null, a second drag start is refused.
        /// </summary>
        private CardViewModel dragCard;
        /// <summary>
        /// The pointer press position minus the card's position, so the card keeps its grab point
        /// under the finger.
        /// </summary>
        private Vector3 offsetAtDrag = Vector3.zero;
        /// <summary>
        /// Reserved with the tag "drag" in Init, and only for the local player. Each drag moves
        /// cards into it.
        /// </summary>
        protected MovingPileModel movingPileReservedForDrag;
        /// <summary>
        /// When true, each drag also raises powerupBlockers between start and end.
        /// </summary>
        public bool blockPowerupsWhileDrag = false;

        public void Init(SolitaireBoardKlondikeVM boardViewModel) {
            isDeckResetRunning = false;
            this.boardViewModel = boardViewModel;
            solitaireBoardBus = boardViewModel.getModel().myBus;
            AttachListeners();

            if (boardViewModel.getModel().player.isLocalPlayer) {
                // Throws if every moving pile is already taken, because drags cannot work without
                // a reserved pile.
                movingPileReservedForDrag = boardViewModel.getModel().GetFirstFreeMovingPile(true);
                if (movingPileReservedForDrag == null) {
                    throw new UnityException("SolitaireBoardPileController cannot GetFirstFreeMovingPile");
                }
                movingPileReservedForDrag.SetReserved("drag");

                // The view of the deck-reset moving pile gets CardPileViewBehaviourDeck, built
                // from its current card views.
                var deckPile = boardViewModel.pileModelToViewModel[boardViewModel.getModel().deckResetMovingPile];
                deckPile.SetNewBehaviour(new CardPileViewBehaviourDeck(deckPile.GetCardViews(), deckPile));
            }
        }


		public void AttachListeners()
		{
            solitaireBoardBus.AddListener<BoardChannel.TouchCard>(this, AtTouchCard);
			solitaireBoardBus.AddListener<BoardChannel.RequestCardHighlight>(this, AtRequestCardHighlight);
			solitaireBoardBus.AddListener<BoardChannel.RequestCardDehighlight>(this, AtRequestCardDehighlight);

            solitaireBoardBus.AddListener<BoardChannel.RequestPileHighlight>(this, AtRequestPileHighlight);
            solitaireBoardBus.AddListener<BoardChannel.RequestPileDehighlight>(this, AtRequestPileDehighlight);

            solitaireBoardBus.AddListener<BoardChannel.MovingPileStartDrag>(this, AtMovingPileStartDrag);
			solitaireBoardBus.AddListener<BoardChannel.MovingPileDrag>(this, AtMovingPileDrag);
			solitaireBoardBus.AddListener<BoardChannel.MovingPileEndDrag>(this, AtMovingPileEndDrag);

			solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
			solitaireBoardBus.AddListener<BoardChannel.UndoDeckReset>(this, AtUndoDeckReset);

            solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtCardsReachedDestination);

            solitaireBoardBus.AddListener<BoardChannel.MoveCardFailed>(this, AtMoveCardFailed );
            solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin );

            // This listener is on the global bus rather than the board bus. DetachListeners
            // removes the controller from both.
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		}

        private void DetachListeners() {
            solitaireBoardBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

		/// <summary>
		/// Runs after cards arrive and checks whether the new-game button can be enabled. It does
		/// nothing once the button event has been sent or before the deal is done. It acts only on
		/// boards that handle the button and are not an opponent board in use. Condition 1 is met
		/// when exactly two deck resets have happened. Condition 2 is met for the local player when
		/// both the draw and discard piles are empty.
		/// </summary>
		public void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
            if (newGameEventSent) return;
            if (!boardViewModel.getModel().dealWasDone) {
                return;
            }

            if (boardViewModel.getModel().shouldHandleNewGameButton && !boardViewModel.getModel().player.isUsingOpponentBoard) {
                // This is an equality test. For example, with a count of 2 the button is enabled
                // on the next arrival.
                if (countDeckReset == EnableNewGameButtonResetTimes) {
                    solitaireBoardBus.Publish(new BoardChannel.EnableNewGameButton());
                    newGameEventSent = true;
                    Log("SBPC", "new game reset button - OK - conditions 1");
                } else if (boardViewModel.getModel().player.isLocalPlayer &&
                           boardViewModel.getModel().pileDraw.GetCardsList().Count == 0 &&
                           boardViewModel.getModel().pileDiscard.GetCardsList().Count == 0) {
                    solitaireBoardBus.Publish(new BoardChannel.EnableNewGameButton());
                    newGameEventSent = true;
                    Log("SBPC", "new game reset button - OK - conditions 2");
                }
            }
		}

		public void AtDeckReset(BoardChannel.DeckReset deckReset)
		{
			if (isDeckResetRunning)
				return;

            // A normal reset calls CanDoDeckReset(true), while a forced reset calls it with false.
            // Either call returning false cancels the reset before any state changes.
            if (deckReset.forceDeckReset == false) {
                if (boardViewModel.getModel().CanDoDeckReset(true) == false) {
                    return;
                }
            }
            else { //forceDeckReset = true , reset the deck even if it have all cards.
                if (boardViewModel.getModel().CanDoDeckReset(false) == false) {
                    return;
                }
            }
			
			// A copy of the discard list, so later changes to the pile do not alter the cards
			// being moved or the list atFinish restores.
			List<Card> cardsToMove = new List<Card>(boardViewModel.getModel().pileDiscard.GetCardsList());

			// Returns early if a card is still in transit, before any card is turned face down,
			// leaving the counter unchanged.
			if (cardsToMove.Exists(card => card != null && card.hasViewInTransit))
				return;

			//turn all discard pile cards facedown (because we are resetting the deck)
			foreach (var card in cardsToMove)
			{
				if (card == null)
					throw new Exception("Try to deck reset but one card is null in pileDiscard.GetCardsList()");

				card.TurnFaceDown();
			}

			// Set before the move is published, so touches on the draw and discard piles are
			// refused while the cards travel.
			isDeckResetRunning = true;

			//increase the amount of time a deck reset occurred in this solitaire board
			countDeckReset++;

			// The move receives the cards in reverse discard order. For example, [A, B, C] is
			// passed as [C, B, A].
			cardsToMove.Reverse();

			//create the at finish delegate
			BoardChannel.AtFinish atFinish = delegate (bool wasSuccess)
			{
				if (!wasSuccess)
				{
					countDeckReset--;
				
					//face up the cards
					foreach (var card in cardsToMove)
						card.TurnFaceUp(false);
				}

				isDeckResetRunning = false;
			};

			//move the cards back to draw pile
			if (boardViewModel.getModel().moveWithAnimations)
			{ 
				var movweCardsFromPileToPile = new BoardChannel.MoveCardsFromPileToPileWithAnimation(cardsToMove, boardViewModel.getModel().pileDiscard, boardViewModel.getModel().pileDraw, BoardChannel.MoveCardSource.PLAYER_INPUT, atFinish);
				// Routes the animation through the dedicated deck-reset moving pile instead of a
				// free one.
				movweCardsFromPileToPile.useReservedMovingPile = boardViewModel.getModel().deckResetMovingPile;

				boardViewModel.getModel().myBus.Publish(movweCardsFromPileToPile);

				// Brings the first card view of the deck-reset pile to the end of its sibling
				// list, so it draws above the other UI elements under the same parent.
				boardViewModel.pileModelToViewModel[boardViewModel.getModel().deckResetMovingPile].GetCardViews()[0].gameObject.transform.SetAsLastSibling();
			}
			else
			{
				// Without animations, the move uses the event's own moveCardSource. atFinish(true)
				// then clears the running flag at once.
				solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(cardsToMove, boardViewModel.getModel().pileDiscard, boardViewModel.getModel().pileDraw, deckReset.moveCardSource));
				atFinish(true);
			}
		}

		/// <summary>
		/// An undo lowers the count only while it is below the threshold. For example, 1 becomes 0,
		/// but 2 stays 2, so the button condition is not taken back.
		/// </summary>
		public void AtUndoDeckReset(BoardChannel.UndoDeckReset e)
		{
            if (countDeckReset < EnableNewGameButtonResetTimes) {
                countDeckReset--;
            }
		}

		public void AtTouchCard(BoardChannel.TouchCard e)
		{
			Card touchedCard = e.touchedCard.GetCard();

			if (!boardViewModel.getModel().isMyCard(touchedCard))
				throw new UnityException("PileController AtTouchCard but is not this boards card.");

            if(boardViewModel == null || boardViewModel.getModel() == null) {
                Logger.Warn("PileController AtTouchCard  but board is null");
                return;
            }

            // touchCardBlockers is raised during a drag, so every tap and drag start is refused
            // until the drag ends.
            if (boardViewModel.touchCardBlockers > 0)
            {
                Logger.Warn("PileController AtTouchCard ignored - touchCardBlockers");
                return;
            }




			CardPileModel touchedCardsPile = boardViewModel.getModel().cardModelToPileModel[touchedCard];
			CardPileViewModel touchedPileView = boardViewModel.pileModelToViewModel[touchedCardsPile];

			//when a draw pile card is touched, dont allow touch the view until the deck reset is done
			if ((touchedCardsPile.pileType == CardPileType.Deck_Draw || touchedCardsPile.pileType == CardPileType.Deck_Discard) && isDeckResetRunning)
			{
                this.Log<string>("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard().ToString() + " because isDeckResetRunning");
                e.callback(false);
				return;
			}

			//dont allow touch a card if one cards it top card is in transit
			var topCardsToThis = touchedCardsPile.GetVisibleCardsAfter(touchedCard);
			foreach (Card aCard in topCardsToThis)
			{
                if (aCard.hasViewInTransit) {
					this.Log<string>("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard().ToString() + " because a card below  hasViewInTransit" );
                    e.callback(false);
					return;
				}
			}

			// The drag path. Only one drag at a time is allowed, and the reserved moving pile must
			// be empty.
			if (e.isStartDrag)
			{
                if (movingPileReservedForDrag.HasCards()) {
                    this.Log<string>("SBPC", " Ignoring isStartDrag " + e.touchedCard.GetCard().ToString() + " because movingPileReservedForDrag is has cards");
                            
                    e.callback(false);
                    return;
                }
                CardPileViewModel movingPileView = boardViewModel.pileModelToViewModel[movingPileReservedForDrag];

                if (dragCard != null) {
                    Logger.Warn("SBP  Ignoring AtTouchCard " + e.touchedCard.GetCard().ToString() + " because dragCard is true");
                    e.callback(false);
                    return;
                    
                }

                // For example, a press at (5, 3) on a card at (4, 1) gives an offset of (1, 2).
                // AtMovingPileDrag subtracts it from later pointer positions.
                offsetAtDrag = new Vector3(e.pointerData.worldPositionPress.x, e.pointerData.worldPositionPress.y) - e.touchedCard.transform.position;

                dragCard = e.touchedCard;


                // A drag on the draw pile only records the drag state. No cards move into the
                // moving pile, and the drag and end-drag handlers skip such drags.
                if (touchedCardsPile.pileType == CardPileType.Deck_Draw) {
                    this.Log<string>("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard().ToString() + " because CardPileType.Deck_Draw");
                    solitaireBoardBus.Publish(new BoardChannel.MovingPileStartDrag(touchedPileView, movingPileView));
                    e.callback(true);
                    return;
                }

                // A duration of 0 makes the animator snap the moving pile onto the touched card,
                // so the move below starts from the card's current spot.
                solitaireBoardBus.Publish(new BoardChannel.MovingPileAnimateTo(movingPileReservedForDrag, touchedCard, 0));

                solitaireBoardBus.Publish(new BoardChannel.MovingPileStartDrag(touchedPileView, movingPileView));
                e.callback(true);
                Log("SBPC", "Drag moved " + touchedCard + " to moving pile!");

                // Published after MovingPileStartDrag, so the drag state and blockers are already
                // set when the cards enter the moving pile.
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(touchedCard, touchedCardsPile, movingPileReservedForDrag, BoardChannel.MoveCardSource.PLAYER_INPUT));
			}
			else
			{
				// The tap path. The card is moved straight to the pile that PileViewFinder picks,
				// so a free moving pile is needed for the transfer.
				if (boardViewModel.getModel().GetFirstFreeMovingPile(true) == null)
				{ //IF DONT HAVE A FREE MOVING PILE DONT ALLOW THE MOVE.
                    this.Log<string>("SBPC", " Ignoring AtTouchCard " + e.touchedCard.GetCard().ToString() + " because ALL moving pile are busy" );
                    e.callback(false);
					return;
				}

				//auto-find solution
				CardPileModel solution = PileViewFinder.GetPileSolutionForCardView(boardViewModel.getModel(), touchedCardsPile, touchedCard);

				//allow no solution found
				if (solution == null)
				{
					e.callback(false);
					return;
				}

				if (boardViewModel.getModel().moveWithAnimations)
				{
                
					// Animated tap moves pass BelriLin.mono as their last argument, unlike the
					// animated deck reset's completion callback.
					solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPileWithAnimation(touchedCard, touchedCardsPile, solution, BoardChannel.MoveCardSource.PLAYER_INPUT, Jalbelio.Base.BelriLin.mono));
				}
				else
				{
					solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(touchedCard, touchedCardsPile, solution, BoardChannel.MoveCardSource.PLAYER_INPUT));
				}

				Log("SBPC", "Click card - found auto solution to " + solution);
			}
		}


		public void AtRequestCardHighlight(BoardChannel.RequestCardHighlight e)
		{
			Card card = e.cardToHighlight.GetCard();
			
			if (!boardViewModel.getModel().isMyCard(card))
				throw new UnityException("AtRequestCardHighlight but with a card from other board!");

			CardPileModel pile = boardViewModel.getModel().cardModelToPileModel[card];

			//only highlights cards from foundation and cards with faceup and tableau piles - or the deck pile
			if ((card.IsFaceUp() && pile.pileType != CardPileType.Foundation) || (card.IsFaceDown() && pile.pileType == CardPileType.Deck_Draw))
			{
				card.SetHighlight(CardHighlight.HIGHLIGHTED);
			}
		}

		public void AtRequestCardDehighlight(BoardChannel.RequestCardDehighlight e)
		{
            Log("SBPC AtRequestDehighlight", e.cardToDehighlight.ToString());
			Card card = e.cardToDehighlight.GetCard();
			card.SetHighlight(CardHighlight.NOT_HIGHLIGHTED);
		}

        /// <summary>
        /// A null pile throws rather than being ignored. The highlight is set on the pile's model.
        /// </summary>
        public void AtRequestPileHighlight(BoardChannel.RequestPileHighlight e) {
            if (e.pileToHighlight == null) {
                throw new UnityException("AtRequestPileHighlight with a null pile (maybe the game has ended?");
            }
            Log("SBPC AtRequestPileHighlight", e.pileToHighlight.ToString());

            CardPileViewModel pile = e.pileToHighlight;
            pile.GetModel().SetHighlight(PileHighlight.HIGHLIGHTED);

        }

        public void AtRequestPileDehighlight(BoardChannel.RequestPileDehighlight e) {
            Log("SBPC AtRequestPileDehighlight", e.pileToDehighlight.ToString());

            CardPileViewModel pile = e.pileToDehighlight;
            pile.GetModel().SetHighlight(PileHighlight.NOT_HIGHLIGHTED);
        }



        /// <summary>
        /// Reads dragCard, which AtTouchCard sets before publishing this event. The blockers raised
        /// here are lowered in AtMovingPileEndDrag.
        /// </summary>
        public void AtMovingPileStartDrag(BoardChannel.MovingPileStartDrag e) {
            this.Log<string>("SBPC", "AtMovingPileStartDrag in pile controller for " + dragCard.GetCard().ToString() );

            currentMovingPile = e.movingPileView;
            sourceMovingPile = e.sourcePileView;
            if (blockPowerupsWhileDrag) {
                boardViewModel.getModel().powerupBlockers++;
            }
            boardViewModel.touchCardBlockers++;
        }

        public void AtMovingPileDrag(BoardChannel.MovingPileDrag e) {
            Vector3 pos = new Vector3(e.e.worldPositionCurrent.x, e.e.worldPositionCurrent.y);
            // Bounds are checked on the position the card would take. If it is out of bounds, the
            // pile stays where it last was.
            if (!boardViewModel.isInBoundries(pos - offsetAtDrag)) {
                return;
            }
            if (currentMovingPile != null) {
                // A drag from the draw pile leaves the moving pile in place.
                if (sourceMovingPile != null && sourceMovingPile.GetModel().pileType == CardPileType.Deck_Draw) {
                }
                else {
                    currentMovingPile.transform.position = pos - offsetAtDrag; 
                    
                }
                
            } else {
                Logger.Warn("AtMovingPileDrag but no moving pile currently selected");
            }
        }

        public void AtMovingPileEndDrag(BoardChannel.MovingPileEndDrag e) {
            // An end event for a different card is ignored entirely, and the blockers stay raised
            // until the matching card ends.
            if (dragCard != e.cardViewModel) {
                Logger.Warn("Ignoring AtMovingPileEndDrag because it wasn't the original card. NEW : " +
                                        ((e.cardViewModel == null) ? "null" : e.cardViewModel.name) +
                                        " OLD : " +
                                        ((dragCard == null) ? "null" : dragCard.name));
                return;
            }
            if (blockPowerupsWhileDrag) {
                boardViewModel.getModel().powerupBlockers--;
            }
            boardViewModel.touchCardBlockers--;
            offsetAtDrag = Vector3.zero;



            // Draw-pile drags carry no cards, so they end here with only the state cleared.
            if (sourceMovingPile != null && sourceMovingPile.GetModel().pileType == CardPileType.Deck_Draw) {
                currentMovingPile = null;
                sourceMovingPile = null;
                dragCard = null;
                return;
            }

            //get all raycasts
            List<CardPileViewModel> touchedPiles = new List<CardPileViewModel>();
            List<RaycastResult> results = new List<RaycastResult>();
			bool foundFoundationTouch = false;

			MovingPileModel movingPile = movingPileReservedForDrag;
			List<Card> movingCards = movingPile.cards;
            CardPileModel prevPile = null;
            if (movingCards == null || movingCards.Count == 0)
            {
                Logger.Warn ("AtMovingPileEndDrag but no cards in the moving pile.");
                currentMovingPile = null;
                sourceMovingPile = null;
                dragCard = null;
                return;
            }

			if (currentMovingPile == null)
            {
                Logger.Warn("AtMovingPileEndDrag but currentMovingPile is null.");
                sourceMovingPile = null;
                dragCard = null;
				return;
			}

            Log("SBPC", "MovingPileEndDrag in pile controller", sourceMovingPile == null ? "null" : sourceMovingPile.ToString());

			// The card's four world corners are each turned into a screen point and raycast. From
			// each corner, only the first hit tagged "Card" or "Pile" other than the dragged card
			// itself is kept, giving at most four hits.
			Vector3[] cardCorners = new Vector3[4];
			CardViewModel movingCardView = boardViewModel.cardModelToViewModel[movingCards[0]];
            
			movingCardView.GetComponent<RectTransform>().GetWorldCorners(cardCorners);
			foreach (var corner in cardCorners)
            {
                List<RaycastResult> raycastLoopResults = new List<RaycastResult>();
                // Need to create multiple rays for each corner of the card.
                var pointer = new PointerEventData(EventSystem.current);
                pointer.position = new Vector2(corner.x, corner.y);
				pointer.position = Camera.main.WorldToScreenPoint(pointer.position);
                EventSystem.current.RaycastAll(pointer, raycastLoopResults);

                foreach (var r in raycastLoopResults) {
                    if (r.gameObject.tag == "Card" || r.gameObject.tag == "Pile") {
                        if (r.gameObject != movingCardView.gameObject) {
                            results.Add(r);
                            break;
                        }
                    }
                }
            }

			// Each hit is resolved to a pile, either through a card's parent pile or a pile
			// component directly. Only this board's cards and piles count, and each pile is added
			// once.
			foreach (RaycastResult r in results)
			{
				CardViewModel cardHit = r.gameObject.GetComponent<CardViewModel>();

				if (cardHit != null && boardViewModel.getModel().isMyCard(cardHit.GetCard()))
				{
					CardPileViewModel pileHit = cardHit.GetCardPileParentView();

					if (!touchedPiles.Contains(pileHit))
					{
						touchedPiles.Add(pileHit);
						foundFoundationTouch = foundFoundationTouch || pileHit.GetModel().pileType == CardPileType.Foundation;
                        Log("SBPC", "Valid raycast(C) found ", r.gameObject.name);
					}
				}

				CardPileViewModel pile = r.gameObject.GetComponent<CardPileViewModel>();

				if (pile != null && boardViewModel.getModel().isMyPile(pile.GetModel()) && !touchedPiles.Contains(pile))
				{
					touchedPiles.Add(pile);
					foundFoundationTouch = foundFoundationTouch || pile.GetModel().pileType == CardPileType.Foundation;
                    Log("SBPC", "Valid raycast(P) found ", r.gameObject.name);
                }
			}

			// If any corner touched a foundation, every foundation becomes a candidate, so
			// dropping on the wrong suit's foundation can still land on the right one.
			if (foundFoundationTouch)
			{
				foreach (CardPileViewModel foundationView in boardViewModel.pileFoundationsView.Values)
				{
					if (!touchedPiles.Contains(foundationView))
					{
						touchedPiles.Add(foundationView);
                        Log("SBPC", "Valid raycast(FF) found ", foundationView.gameObject.name);
                    }
				}
			}
            // Iterates over a copy because rejected piles are removed from touchedPiles. A pile is
            // kept only if the rules accept the cards and it is neither the moving pile nor the
            // source. prevPile ends up as the last rejected pile and is passed to the rollback.
            foreach (var pile in new List<CardPileViewModel>(touchedPiles))
            {
				bool canMove = boardViewModel.getModel().cardRules.CanAddCards(currentMovingPile.GetModel().cards, pile.GetModel(), sourceMovingPile.GetModel());
				canMove = canMove && pile != currentMovingPile;
                canMove = canMove && pile != sourceMovingPile;
                if(canMove) {
                    continue;
                }
                prevPile = pile.GetModel();
                touchedPiles.Remove(pile);
            }
            
            // The first surviving candidate wins. Order follows the corner raycasts, with extra
            // foundations appended last.
            if (touchedPiles.Count > 0)
            {
                
                Log("SBPC", "Found pile", touchedPiles[0].GetModel().ToString());
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(movingCards, movingPile, touchedPiles[0].GetModel(), BoardChannel.MoveCardSource.PLAYER_INPUT));
                // After a valid drop, the last card of the pile the cards came from is turned face
                // up.
                movingPile.FromPileModel.TurnFaceUpLastCard(true);

                e.destinationWasValidAndMoveWasMade = true;
            }
            else
            { //RollBack!
                // Rollback sends the cards back to the pile they came from, passing isShortSwipe
                // and the last rejected pile.
                solitaireBoardBus.Publish(new BoardChannel.MoveCardsFromPileToPile(movingCards, movingPile, movingPile.FromPileModel, BoardChannel.MoveCardSource.PLAYER_INPUT, true, false, e.isShortSwipe, prevPile));
                Log("SBPC", "Rollback isShortSwipe = " +e.isShortSwipe);


            }

            currentMovingPile = null;
            sourceMovingPile = null;
            dragCard = null;
		}

        /// <summary>
        /// Hands the end of the drag to the dragged card's CardViewInput.OnEndDrag with new pointer
        /// data. dragCard itself is not cleared here.
        /// </summary>
        private void CancelDragIfAny() {
            offsetAtDrag = Vector3.zero;
            bool wasDraging = dragCard != null;
				
			if (wasDraging) {
				var pd = new PointerEventData(EventSystem.current);

				var cardView = dragCard.gameObject.GetComponent<CardViewInput>();
				if (cardView != null) {
					cardView.OnEndDrag(pd);
				}
            }
        }

        /// <summary>
        /// Raises powerupBlockers and ends any drag, logging rather than rethrowing an exception so
        /// detaching still happens. It then removes the controller from both buses.
        /// </summary>
        private void AtBeforeStopGame(GameChannel.BeforeStopGame e) {
            boardViewModel.getModel().powerupBlockers++;
            try {
                CancelDragIfAny();
            } catch(Exception except) {
                Logger.Exception(except);
            }
            DetachListeners();
        }

        /// <summary>
        /// Unity calls this when the application pauses or resumes. Only a pause cancels a drag.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus) {
			Log("SBPC", "OnApplicationPause");
            if (pauseStatus) {
                CancelDragIfAny();
            }
        }

        private void AtMoveCardFailed(BoardChannel.MoveCardFailed e) {
            // Only the first failed card's view is told about the failure.
            CardViewModel cardViewModel = boardViewModel.cardModelToViewModel[e.cards[0]];
            cardViewModel.GetComponent<CardViewInput>().AtFailedMove();
        }

        private void AtAutoWin(BoardChannel.AutoWin e) {
            try {
                CancelDragIfAny();
            } catch(Exception except) {
                Logger.Exception(except);
            }
        }
	}
}
