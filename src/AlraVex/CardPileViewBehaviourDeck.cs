/*
 * Deck layout: every card view sits at local position zero, and the next card's position is zero
 * too, whatever number of cards is moving.
 */
using Jalbelio.Base;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
	public class CardPileViewBehaviourDeck : BelriLin, ICardPileViewBehaviour
	{
		protected CardPileViewModel pileVM;
		protected List<CardViewModel> views = null;

		public CardPileViewBehaviourDeck(List<CardViewModel> viewList, CardPileViewModel pileVM)
		{
			views = viewList;
			this.pileVM = pileVM;
		}

		public void Reset()
		{
			// Releases both references.
			views = null;
			pileVM = null;
		}

		public void ArrangeCardViews()
		{
			foreach (CardViewModel cardView in views)
			{
				cardView.gameObject.transform.localPosition = Vector3.zero;
			}
		}

		public Vector3 GetNextVisibleCardLocalPosition(int movingPileCardCount)
		{
			return Vector3.zero;
		}
	}
}
