/*
 * Discard pile of the draw deck, fixed to the Deck_Discard type. Its add overrides only forward to
 * the base, where no ordering or moving-pile check applies to this type.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;
namespace AlraVex
{
	public class DeckDiscardPileModel : CardPileModel
	{
		
		public DeckDiscardPileModel():base(CardPileType.Deck_Discard)
		{
			
		}
		
		public override void AddCard (Card newCard)
		{
			base.AddCard (newCard);
		}
		public override void AddCards (List<Card> newCards)
		{
			base.AddCards (newCards);
		}

		public override string ToString()
		{
			return "Deck Discard Pile Model  has "+cards.Count+" cards ";
		}

	}
}
