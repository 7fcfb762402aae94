/*
 * Describes one suggested action for the hint system: a type plus, depending on that type, a
 * source pile, a destination pile and a card. Constructors are private, so instances come only
 * from the static factories. Magic carries nothing, ResetDeck only a source, and DrawCard and
 * CardMove a card, source and destination.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace HintPowerUp
{
	public class Hint: BelriLin
	{
		protected HintType type;
		
		//AvailableMoves
		protected CardPileModel pileDestination;
		protected CardPileModel pileSource;
		protected Card cardToMove;

		private Hint(HintType type)
		{
			this.type = type;
		}
		
		private Hint(HintType type, CardPileModel pileSource)
		{
			this.type = type;
			this.pileSource = pileSource;
		}
		
		private Hint(HintType type, Card card, CardPileModel pileSource, CardPileModel pileDestination)
		{
			this.type = type;
			this.cardToMove = card;
			this.pileDestination = pileDestination;
			this.pileSource = pileSource;
		}

		public HintType GetHintType()
		{
			return this.type;
		}

		/// <summary>
		/// Null for Magic and ResetDeck hints.
		/// </summary>
		public CardPileModel GetDestination()
		{
			return this.pileDestination;
		}

		public CardPileModel GetSource()
		{
			return this.pileSource;
		}
		
		public Card GetCard()
		{
			return this.cardToMove;
		}
		
		public static Hint GetMagicHint()
		{
			return new Hint(HintType.Magic);
		}

		public static Hint GetDeckResetHint(CardPileModel pileSource)
		{
			return new Hint(HintType.ResetDeck, pileSource);
		}

		public static Hint GetDrawHint(Card card, CardPileModel pileSource, CardPileModel pileDestination)
		{
			return new Hint(HintType.DrawCard, card, pileSource, pileDestination);
		}
		
		public static Hint GetCardHint(Card card, CardPileModel pileSource, CardPileModel pileDestination)
		{
			return new Hint(HintType.CardMove, card, pileSource, pileDestination);
		}

		public override string ToString()
		{
			string s = "Hint: " + type;

			// Only the card-carrying types append the card, placed right after the type name.
			// Piles print by pileType, or as null when absent.
			switch (type)
			{
				case HintType.DrawCard:
				case HintType.CardMove:
					s += cardToMove;
					break;
			}

			s += " source=" + (pileSource == null ? "null" : pileSource.pileType.ToString());
			s += " dest=" + (pileDestination == null ? "null" : pileDestination.pileType.ToString());
			
			return s;
		}
	}
}
