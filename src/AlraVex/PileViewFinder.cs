/*
 * Picks a destination pile for a card. A moving pile is first resolved to its source, and
 * draw-deck cards go to the discard pile. Otherwise the first accepting foundation wins, but only
 * when the card is the source's top card. After that comes the first accepting tableau pile, and
 * null when none accepts.
 */
namespace AlraVex
{
	public class PileViewFinder
	{

		public PileViewFinder ()
		{
		}



		public static CardPileModel GetPileSolutionForCardView(SolitaireBoardModel board, CardPileModel pileSource, Card card)
		{
			if(pileSource.pileType == CardPileType.Moving)
			{
				pileSource = ((MovingPileModel)pileSource).FromPileModel;
			}
			if(pileSource.pileType == CardPileType.Deck_Draw)
				return board.pileDiscard; // For deck pile just send back to discard pile

			foreach(CardPileModel pile in board.pileFoundations.Values)
			{
				if(pile==pileSource)
					continue;
				if(board.cardRules.CanAddCards(card, pile))
				{
					bool isLastCard = (card == pileSource.GetLastCard());
					if(isLastCard)
					{
						return pile;
					}
				}
			}
			
			foreach(CardPileModel pile in board.pilesTableau)
			{
				if(pile==pileSource)
					continue;
				if(board.cardRules.CanAddCards(card, pile))
				{
					return pile;
				}
			}
			return null;
		}
	}
}
