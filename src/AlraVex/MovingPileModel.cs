/*
 * Temporary pile for cards in motion. It remembers the pile they came from and an optional
 * reservation tag naming the module that claimed it. A null tag means the pile is free, so
 * SetReserved(null) releases it.
 */
using Jalbelio.Events;
using UnityEngine;
namespace AlraVex
{
	public class MovingPileModel : CardPileModel
	{
		CardPileModel _fromPileModel;

		protected string reserved = null;

		public MovingPileModel():base(CardPileType.Moving)
		{
			
		}
		public CardPileModel FromPileModel
		{
			get
			{
				return _fromPileModel;
			}
			set 
			{
				_fromPileModel = value;
			}
		}
		
		public override string ToString()
		{
			return "Moving Pile Model has "+ cards.Count + " cards with "+GetListOfVisibleCards().Count + " visible R" + reserved ;
		}

		public bool HasCards()
		{
			return cards.Count > 0;
		}

		public bool IsReserved()
		{
			return reserved != null;
		}

		public void SetReserved(string moduleName)
		{
			reserved = moduleName;
		}
	}
}
