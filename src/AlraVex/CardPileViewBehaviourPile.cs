/*
 * Lays a pile's card views out as a downward stack in the pile's container, with face-down,
 * face-up blocked and face-up cards stepped by different fractions of the card height.
 * Calculations reads the three counts from the pile model, and both ArrangeCardViews and
 * GetNextVisibleCardLocalPosition refresh them before computing offsets. The moving-pile subclass
 * changes only the vertical step rule.
 */
using Jalbelio.Base;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
	public class CardPileViewBehaviourPile : BelriLin, ICardPileViewBehaviour
	{
		protected List<CardViewModel> views = null;
		protected CardPileType pileType;
		/// <summary>
		/// Shared by all piles; read from the first card's RectTransform height while it is still
		/// zero or less.
		/// </summary>
		protected static float cardHeight = 0;
		protected CardPileViewModel pileVM;
		protected byte facedownCards;
		protected byte faceupBlockedCards;
		protected byte inTransitCards;

		protected static float cardDownYOffsetPX;
		protected static float cardUpBlockedYOffsetPX;
		protected static float cardUpYOffsetPX;
		protected static float secondUpCardYOffsetPX;

		public CardPileViewBehaviourPile(List<CardViewModel> viewList, CardPileViewModel pileVM)
		{
			views = viewList;
			this.pileType = pileVM.GetModel().pileType;
			this.pileVM = pileVM;
		}

		public void Reset()
		{
			views = null;
			pileVM = null;
		}

		public void ArrangeCardViews()
		{
			// An empty pile is left as is, which also keeps views[0] from being read.
			if (views.Count == 0)
			{
				return;
			}

			if (cardHeight <= 0f)
			{
				cardHeight = views[0].gameObject.GetComponent<RectTransform>().sizeDelta.y;
			}

			CalculateOffsetsForCardView();
			Calculations();

			// Advances for every view, so a card flagged ignoreArrangeCardForMagicCard keeps its
			// slot but is neither reordered nor moved.
			int siblingIndex = 0;
			foreach (CardViewModel cardView in views)
			{
				if (cardView.gameObject.transform.parent != this.pileVM.container)
				{
					Debug.LogError("Card view found in views, but is not my child!");
				}
				if (cardView.GetCard().ignoreArrangeCardForMagicCard == false)
				{
					cardView.gameObject.transform.SetSiblingIndex(siblingIndex);
					cardView.gameObject.transform.localPosition = new Vector3(GetXOffsetForCardView(siblingIndex), GetYOffsetForCardView(siblingIndex), 0);
				}
				siblingIndex++;
			}
		}

		protected virtual void CalculateOffsetsForCardView()
		{
			if (cardDownYOffsetPX > 0f)
			{
				return;
			}

			// With cardHeight 200: -20 per face-down card, -60 per face-up or blocked card, and
			// -100 before the second face-up card.
			cardDownYOffsetPX = -(cardHeight * 0.1f);
			cardUpYOffsetPX = -(cardHeight * 0.3f);
			cardUpBlockedYOffsetPX = -(cardHeight * 0.3f);
			secondUpCardYOffsetPX = -(cardHeight * 0.5f);
		}

		protected virtual float GetXOffsetForCardView(int index)
		{
			return 0f;
		}

		protected virtual float GetYOffsetForCardView(int index)
		{
			// With 2 face-down, 1 blocked and cardHeight 200, index 1 gives -20, 2 gives -40, 3
			// (first face-up) -100, 4 -200 and 5 -260.
			if (index == 0)
			{
				return 0f;
			}
			float downCardsOY = cardDownYOffsetPX * facedownCards;
			float upblockedCardsOY = cardUpBlockedYOffsetPX * faceupBlockedCards;

			//top of view stack: downcard/upblocked/upcard
			if (index < facedownCards)
			{
				return cardDownYOffsetPX * index;
			}
			else if (index < facedownCards + faceupBlockedCards)
			{
				return downCardsOY + cardUpBlockedYOffsetPX * (index - facedownCards);
			}
			else 
			{
				float upblockedCardsOYSumup = downCardsOY + upblockedCardsOY;
				if(index == facedownCards + faceupBlockedCards)
				{
					//first upcard
					return upblockedCardsOYSumup;
				}
				else if(index == facedownCards + faceupBlockedCards+1)
				{
					//seccond upcard
					return upblockedCardsOYSumup + secondUpCardYOffsetPX;
				}
				else
				{
					byte visibleCardIndex = (byte)(index - facedownCards - faceupBlockedCards - 1);
					return upblockedCardsOYSumup + secondUpCardYOffsetPX + cardUpYOffsetPX * visibleCardIndex;
				}
			}
		}

		protected void Calculations()
		{
			facedownCards = pileVM.GetModel().GetFaceDownCardsCount();
			// The model's blocked count is taken to include face-down cards, so the difference is
			// the face-up blocked count.
			faceupBlockedCards = (byte) (pileVM.GetModel().GetBlockedCardsCount() - facedownCards);
			inTransitCards = pileVM.GetModel().GetIntransitCardsCount();
		}

		public virtual Vector3 GetNextVisibleCardLocalPosition(int movingPileCardCount)
		{
			Calculations();
			// Counts in-transit cards as present and leaves out the moving ones; e.g. 5 views, 1
			// in transit and 2 moving give index 4.
			int nextVisibleCardIndex = views.Count + inTransitCards - movingPileCardCount;

			Vector3 nextCardLocalPos = new Vector3(GetXOffsetForCardView(nextVisibleCardIndex), GetYOffsetForCardView(nextVisibleCardIndex), 0.0f);
			return nextCardLocalPos;
		}
	}

	public class CardPileViewBehaviourMovingPile : CardPileViewBehaviourPile
	{
		public CardPileViewBehaviourMovingPile(List<CardViewModel> viewList, CardPileViewModel pileVM) : base(viewList, pileVM)
		{
		}

		/// <summary>
		/// Face-up cards are spaced evenly by the face-up step, with no wider gap before the
		/// second; with no face-down or blocked cards and cardHeight 200, index 2 sits at -120.
		/// </summary>
		protected override float GetYOffsetForCardView(int index)
		{
			if (index == 0)
				return 0f;

			if (views.Count == 0)	//used when magic card is top
				return 0f;

			float downCardsOY = cardDownYOffsetPX * facedownCards;
			float upblockedCardsOY = cardUpBlockedYOffsetPX * faceupBlockedCards;

			if (index < facedownCards)
				return cardDownYOffsetPX * index;
			else if (index < facedownCards + faceupBlockedCards)
				return downCardsOY + cardUpBlockedYOffsetPX * (index - facedownCards);
			else
			{
				float upblockedCardsOYSumup = downCardsOY + upblockedCardsOY;
				byte visibleCardIndex = (byte) (index - facedownCards - faceupBlockedCards);

				return upblockedCardsOYSumup + cardUpYOffsetPX * visibleCardIndex;
			}
		}
	}
}
