/*
 * Debug pile view height calculator that reuses the base constructor and only overrides the card
 * offsets, each a negative fraction of cardHeight; for cardHeight 100, face-down cards step -50.
 */
namespace Jalbelio.BoardV2
{
	public class DebugPileViewHeightCalculator : PileViewHeightCalculator
	{
		public DebugPileViewHeightCalculator(float cardHeight, float defaultPileHeight, float maxPileHeight) : base(cardHeight, defaultPileHeight, maxPileHeight)
		{
		}

		protected override void SetCardsOffset()
		{
			cardDownYOffset = -(cardHeight * 0.5f);
			cardUpYOffset = -(cardHeight * 0.3f);
			secondUpCardYOffset = -(cardHeight * 0.5f);
			minimumCardDownYOffset = -(cardHeight * 0.05f);
			minimumSecondUpCardYOffset = -(cardHeight * 0.4f);
		}
	}
}
