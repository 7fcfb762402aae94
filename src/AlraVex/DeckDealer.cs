/*
 * Deals the source pile's cards in order: pile i of the list receives the next i+1 cards, and the
 * rest go to the usable deck. Each batch is sent as a move event on the supplied bus.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace AlraVex {

	public class DeckDealer : BelriLin, IDeckDealer {

		CardPileModel initialDeckPile;
		CardPileModel finalUsableDeck;
		IList<CardPileModel> pilesList;
		IEventBus eventBus;
		int indexToDeal;
		List<Card> initialDeckCards;	

	    public DeckDealer() {
			
		}

		public void DealCards(CardPileModel finalUsableDeck, IList<CardPileModel> pilesList, CardPileModel initialPile, IEventBus eventBus) {
			this.finalUsableDeck = finalUsableDeck;
			this.pilesList = pilesList;
			initialDeckPile = initialPile;
			this.eventBus = eventBus;

			// Dealing indexes into this snapshot rather than the live pile. GetRange throws if the
			// pile holds fewer cards than the piles require.
			initialDeckCards = new List<Card>(initialPile.cards);
			indexToDeal = 0;

	        DealCardsToPiles();
	        // Must run after DealCardsToPiles because it starts at indexToDeal. With three piles,
	        // indices 0 to 5 go out first and the deck gets index 6 onward.
	        DealCardsToDeck();
	    }
	   
	    void DealCardsToPiles() {
			for(int i = 0; i < pilesList.Count; i++) {
				int cardsToDeal = i + 1;
				CardPileModel currentPile = pilesList[i];

				eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(initialDeckCards.GetRange(indexToDeal, cardsToDeal), initialDeckPile, currentPile, BoardChannel.MoveCardSource.DEALER) );

				
				indexToDeal += cardsToDeal;
			}		
		}

		void DealCardsToDeck() {
			eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(initialDeckCards.GetRange(indexToDeal, initialDeckCards.Count - indexToDeal), initialDeckPile, finalUsableDeck, BoardChannel.MoveCardSource.DEALER) );
		}

		public override string ToString() {
			return string.Format("[DeckDealer]");
		}
	}
}
