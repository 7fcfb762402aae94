/*
 * Foundation pile tagged with a suit. The base class keeps highlight off for foundations and logs
 * out-of-order adds against the top card. SuitType is only stored and printed here.
 */
using Jalbelio.Events;
using Jalbelio.Base;
using UnityEngine;
namespace AlraVex
{
	public class FoundationPileModel : CardPileModel
	{
		CardSuit _suitType;
		
		public FoundationPileModel(CardSuit suit):base(CardPileType.Foundation)
		{
			SuitType = suit;
		}
		public CardSuit SuitType
		{
			get
			{
				return _suitType;
			}
			set
			{
				_suitType = value;
			}
		}
		public override string ToString()
		{
			return "Foundation Pile Model  SuitType is " + SuitType + " has "+cards.Count + " cards ";
		}

	}
}
