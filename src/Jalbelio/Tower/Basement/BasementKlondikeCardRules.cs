using System.Collections.Generic;
using UnityEngine;
using Jalbelio.BoardV2;

namespace Jalbelio.Tower.Basement
{
	/// <summary>
	/// Klondike rules extended for light cards: they only move from the reserve to the light deck
	/// and then to a tableau, and playing cards cannot land directly on one.
	/// </summary>
	public class BasementKlondikeCardRules : KlondikeCardRules
	{
		public BasementKlondikeCardRules()
		{

		}
		
		/// <summary>
		/// Returns whether or not a group of cards can be added to a specific pile
		/// </summary>
		/// <param name="cards">The cards that are being moved</param>
		/// <param name="fromPile">Which pile the cards are currently in</param>
		/// <param name="toPile">Which pile the cards are being moved to</param>
		/// <returns>Whether or not the cards can be moved to that pile aka toPile</returns>
		public override bool CanAddCards(List<Card> cards, Pile fromPile, Pile toPile)
		{
			// An empty or null move is always rejected before any pile is inspected.
			if (cards == null || cards.Count == 0)
			{
				return false;
			}

			// if there's no light card in the tryToMove cards, do regular checks
			if (!AreLightCards(cards))
			{
				// A destination with no light cards falls back to plain Klondike rules.
				var cardsInDestination = toPile.GetCards(Card.Type.LightCard);
				if(cardsInDestination == null || cardsInDestination.Count == 0)
                {
					return base.CanAddCards(cards, fromPile, toPile);
				}

				// A light card buried lower in the pile doesn't matter; only one lying on top
				// changes the check.
				var challengeCard = toPile.GetLastCard().AsLightCard;
				if (challengeCard == null)
				{
					return base.CanAddCards(cards, fromPile, toPile);
				}

				// now go thru all the cards in the destination pile from the bottom up and check if the last valid one (so that its not the light card) matches, otherwise return false
				for (int i = toPile.cards.Count - 1; i >= 0; i--)
				{
					if (toPile.cards[i].IsValid)
					{
						return CanPlaceCardOverCard(cards[0], toPile.cards[i]);
					}
				}

				// this should not happen because the check to see if the destination pile has a light card in it already assures it has 1 card in it at least
				return cards[0].AsPlayingCard.value == PlayingCard.Value.King;
			} // otherwise the cards being moved are light cards
			else
			{
				// Light cards always move one at a time; a group of two or more is an error, not a
				// false result.
				if (cards.Count > 1)
				{
					throw new UnityException("Cannot move more than 1 LightCards at once!");
				}

				// Initial pile to light deck, then light deck to tableau; every other route for a
				// light card is refused.
				if (fromPile.type == Pile.Type.Initial)
				{
					return toPile.type == Pile.Type.LightDeck;
				}
				else if (fromPile.type == Pile.Type.LightDeck)
				{
					return toPile.type == Pile.Type.Tableau;
				}else
				{
					return false;
				}
				
			}
		}

		/// <summary>
		/// Returns whether or not a card can be placed over another card for the rules of the game
		/// </summary>
		/// <param name="cardToPlace">Card being moved</param>
		/// <param name="cardToPlaceOver">Card that the first card is being placed onto</param>
		/// <returns>Whether or not a card can be placed over another card</returns>
		public override bool CanPlaceCardOverCard(Card cardToPlace, Card cardToPlaceOver)
		{
			// Two playing cards use the normal Klondike sequence rule.
			if (cardToPlace.AsPlayingCard != null && cardToPlaceOver.AsPlayingCard != null)
			{
				return base.CanPlaceCardOverCard(cardToPlace, cardToPlaceOver);				
			}
			else if(cardToPlace.AsPlayingCard != null && cardToPlaceOver.AsLightCard != null)
			{
				// A playing card may never go directly on top of a light card.
				return false;
			}

			// Any other pairing, such as a light card placed over anything, is allowed here; the
			// pile checks in CanAddCards decide the route.
			return true;
		}
		
		/// <summary>
		/// Checks a list of cards are all Light Cards or not 
		/// </summary>
		/// <param name="cards">List of cards that are being checked</param>
		/// <returns>Returns whether or not all the cards are Light Cards</returns>
		private bool AreLightCards(List<Card> cards)
		{
			// Returns true for an empty list; CanAddCards rejects empty lists before calling this.
			for (int i = 0; i < cards.Count; i++)
			{
				if (cards[i].AsLightCard == null)
				{
					return false;
				}
			}

			return true;
		}

	}
}
