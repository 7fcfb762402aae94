/*
 * Spreads the cards of a tableau pile vertically so that the whole column fits within a given
 * height. CalculateOffsetsForCardView first sets default offsets scaled by cardHeight. It then
 * estimates the column's total height and, only when that exceeds maxHeightForTableau, tightens
 * the face-down gap and shares the height left over among the face-up gaps.
 * GetNextVisibleCardLocalPosition recomputes all of this before it defers to the base placement,
 * so the offsets follow the pile's current card counts.
 */
using Jalbelio.Base;

using System.Collections.Generic;

using UnityEngine;

namespace AlraVex
{
	public class CardPileViewBehaviourPileDynamic : CardPileViewBehaviourPile
	{
		/// <summary>
		/// Height limit for the whole column; it is compared with the estimated column height in
		/// the same units as cardHeight.
		/// </summary>
		protected float maxHeightForTableau;
		protected float heightReservedForFaceDown;
		protected float heightReservedForSelected;
		protected float heightReservedForAllFaceUpNotSelected;
		protected bool firstCardMoreSpace;

		public CardPileViewBehaviourPileDynamic (List<CardViewModel> viewList, CardPileViewModel pileVM, float maxHeightForTableau, bool firstCardMoreSpace = true) : base(viewList, pileVM)
		{
			this.maxHeightForTableau = maxHeightForTableau;
			this.firstCardMoreSpace = firstCardMoreSpace;
		}


		protected override void CalculateOffsetsForCardView()
		{
			int blockedCardViewCount = 0;
			int visibleCardsCount = 0;
			int secondUpCardNum = 0;
			// Fraction of cardHeight used for the extra gap counted once through secondUpCardNum;
			// firstCardMoreSpace raises it from 0.30 to 0.50, or to 0.40 when the column has to
			// shrink.
			float secondUpCardYOffsetPX_MP = 0.30f;

			if (firstCardMoreSpace)
			{
				secondUpCardYOffsetPX_MP = 0.50f;
			}
			cardDownYOffsetPX = -(cardHeight * 0.10f); 
			cardUpYOffsetPX = -(cardHeight * 0.30f); 

			secondUpCardYOffsetPX = -(cardHeight * secondUpCardYOffsetPX_MP); 

			blockedCardViewCount = pileVM.GetModel().GetBlockedCardsCount();
			int faceDownCardViewCount = pileVM.GetModel().GetFaceDownCardsCount();
			visibleCardsCount = pileVM.GetModel().GetCardsCount() - blockedCardViewCount;
			// The extra gap is only counted when more than one unblocked card remains.
			secondUpCardNum = visibleCardsCount > 1 ? 1 : 0;
			visibleCardsCount -= 1;

			// Example: cardHeight 100, 5 cards, 2 blocked and 2 face-down gives visible 3→2 and
			// secondUpCardNum 1, so 100 + 30·2 + 10·2 + 0·cardUpBlockedYOffsetPX + 50·1 = 230.
			float worstCaseScenaioCalc = cardHeight + Mathf.Abs(cardUpYOffsetPX) * visibleCardsCount;
			// Blocked cards beyond the face-down count use cardUpBlockedYOffsetPX, which comes
			// from the base behaviour.
			worstCaseScenaioCalc += Mathf.Abs(cardDownYOffsetPX) * faceDownCardViewCount + Mathf.Abs(cardUpBlockedYOffsetPX) * (blockedCardViewCount - faceDownCardViewCount);
			worstCaseScenaioCalc += Mathf.Abs(secondUpCardYOffsetPX) * secondUpCardNum;

			if (worstCaseScenaioCalc > maxHeightForTableau)
			{
				if (firstCardMoreSpace)
				{
					secondUpCardYOffsetPX_MP = 0.40f;
				}

				cardDownYOffsetPX = -(cardHeight * 0.05f);
				heightReservedForFaceDown = Mathf.Abs(cardDownYOffsetPX) * faceDownCardViewCount + Mathf.Abs(cardUpBlockedYOffsetPX) * (blockedCardViewCount - faceDownCardViewCount);

				secondUpCardYOffsetPX = -(cardHeight * secondUpCardYOffsetPX_MP);
				heightReservedForSelected = Mathf.Abs(secondUpCardYOffsetPX);

				// Continuing the example with a limit of 200: face-down takes 5·2 = 10 and the
				// extra gap takes 40, so 200 − 10 − 40 − 100 = 50 is left, which gives each of the
				// 2 face-up gaps −25.
				heightReservedForAllFaceUpNotSelected = maxHeightForTableau - heightReservedForFaceDown - heightReservedForSelected - cardHeight;
				// With 1 face-up card visibleCardsCount is 0, so the default offset is kept
				// since there is no gap to share.
				if (visibleCardsCount > 0)
				{
					cardUpYOffsetPX = -(heightReservedForAllFaceUpNotSelected) / visibleCardsCount;
				}
			}
		}


		public override Vector3 GetNextVisibleCardLocalPosition(int movingPileCardCount)
		{
			// Order matters: the base calculations run first, cardHeight falls back to the first
			// view's RectTransform height when it is unset, and only then are the cardHeight-based
			// offsets computed.
			Calculations();
			if (views.Count > 0 && cardHeight <= 0)
			{
				cardHeight = views[0].gameObject.GetComponent<RectTransform>().sizeDelta.y; 
			}
			CalculateOffsetsForCardView();
			return base.GetNextVisibleCardLocalPosition(movingPileCardCount);
		}
	}
}
