/*
 * Sets up a fixed, unshuffled layout for testing. Each card is first looked up by suit and value,
 * then sent by a move event either to a chosen pile or to the usable deck. Some cards are turned
 * face down or face up after they move. DealCards runs the lookup before any dealing, and the
 * layout it deals is the one built in DealCardsToPilesForMagic.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace AlraVex {

	public class DeckDealerTestTableau : BelriLin, IDeckDealer {

		CardPileModel initialDeckPile;
		CardPileModel finalDeckPile;
		IList<CardPileModel> pilesList;
		IEventBus eventBus;
		int indexToDeal;
		Dictionary<CardSuit, Dictionary<CardValue, Card>> cache;

		public DeckDealerTestTableau() {

		}

		public void DealCards(CardPileModel finalUsableDeck, IList<CardPileModel> pilesList, CardPileModel initialPile, IEventBus eventBus) {
			this.Log("DeckDealerTableau", "DealCards ");
			this.pilesList = pilesList;
			initialDeckPile = initialPile;
			this.eventBus = eventBus;
			finalDeckPile = finalUsableDeck;
			indexToDeal = 0;

			BuildCache();

			DealCardsToPilesForMagic();
		}

		/// <summary>
		/// Maps each suit and value to the card SearchCard finds in the source pile, so later steps
		/// can pick cards by identity instead of by position.
		/// </summary>
		void BuildCache() {
			cache = new Dictionary<CardSuit, Dictionary<CardValue, Card>>(4);
			foreach (CardSuit suit in System.Enum.GetValues(typeof(CardSuit))) {
				cache[suit] = new Dictionary<CardValue, Card>(13);
				foreach (CardValue value in System.Enum.GetValues(typeof(CardValue))) {
					cache[suit][value] = initialDeckPile.SearchCard(suit, value);
				}
			}
		}

		void DealCardsToPiles() {
			// Inserting each value at index 0 reverses the enum order, so each suit is walked from
			// its highest value down.
			List<CardValue> itemsCopy = new List<CardValue>(13);
			foreach (CardValue item in System.Enum.GetValues(typeof(CardValue))) {
				itemsCopy.Insert(0, item);
			}

			foreach (CardSuit suit in System.Enum.GetValues(typeof(CardSuit))) {
				foreach (CardValue item in itemsCopy) {
					Card card = cache[suit][item];

					// Values above SEVEN go to the pile whose index is the suit's enum number and
					// end face up there; the rest go to the usable deck. pilesList therefore needs
					// one pile per suit.
					if(item > CardValue.SEVEN) {
						eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card, initialDeckPile, pilesList[(int)suit], BoardChannel.MoveCardSource.DEALER ) );

						card.TurnFaceUp(false);
					} else {
						eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card, initialDeckPile, finalDeckPile, BoardChannel.MoveCardSource.DEALER ) );

					}
					indexToDeal++;
				}
			}
		}

		/// <summary>
		/// The SPADE and DIAMOND piles are indexed by those suits' enum numbers, while the HEART
		/// and CLUB threes go to piles 2 and 3 directly. Kings go to pile 4, so pilesList needs at
		/// least five piles.
		/// </summary>
		void DealCardsToPilesForMagic() {
			List<CardSuit> darkSuits = new List<CardSuit>() { CardSuit.SPADE, CardSuit.DIAMOND };
			List<Card> exceptionCards = new List<Card>();

			Card card = null;

			// Each suit in this list gets its THREE and TWO turned face down after they move, then
			// its ACE face up on top, in that order.
			foreach(CardSuit suit in darkSuits) {
				card = cache[suit][CardValue.THREE];

				eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, pilesList[(int)suit], BoardChannel.MoveCardSource.DEALER ) );

				card.TurnFaceDown();
				exceptionCards.Add(card);

				card = cache[suit][CardValue.TWO];
				eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, pilesList[(int)suit], BoardChannel.MoveCardSource.DEALER ) );

				card.TurnFaceDown();
				exceptionCards.Add(card);

				card = cache[suit][CardValue.ACE];
				eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, pilesList[(int)suit], BoardChannel.MoveCardSource.DEALER ) );

				card.TurnFaceUp(false);
				exceptionCards.Add(card);
			}

			card = cache[CardSuit.HEART][CardValue.THREE];
			eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, pilesList[2], BoardChannel.MoveCardSource.DEALER ) );

			card.TurnFaceUp(false);
			exceptionCards.Add(card);

			card = cache[CardSuit.CLUB][CardValue.THREE];
			eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, pilesList[3], BoardChannel.MoveCardSource.DEALER ) );

			card.TurnFaceUp(false);
			exceptionCards.Add(card);

			// Every card not placed above goes to the usable deck, except kings: the enum
			// comparison separates them and sends them to pile 4.
			foreach(CardSuit suit in System.Enum.GetValues(typeof(CardSuit))) {
				foreach(CardValue value in System.Enum.GetValues(typeof(CardValue))) {
					card = cache[suit][value];
					if(!exceptionCards.Contains(card)) {
						if(value < CardValue.KING) {
							eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, finalDeckPile, BoardChannel.MoveCardSource.DEALER ) );

						} else {
							eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(card , initialDeckPile, pilesList[4], BoardChannel.MoveCardSource.DEALER ) );

						}
					}
				}
			}
		}

		public override string ToString() {
			return string.Format("[DeckDealerTestTableau]");
		}
	}
}
