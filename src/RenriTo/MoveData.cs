/*
 * One recorded move: its source and destination piles, the moved cards, and what triggered it.
 * MoveHistory stores these and can convert them into payloads for the newer board.
 */
using System;
using System.Collections.Generic;

namespace RenriTo
{
    [Serializable]
    public class MoveData
    {
        public MoveCardPileModel originalSource;
        public MoveCardPileModel originalDestination;
        public List<MoveCardModel> movedCards;
        public BoardChannel.MoveCardSource moveSource;

        public MoveData(MoveCardPileModel originalSource, MoveCardPileModel originalDestination, List<MoveCardModel> movedCards, BoardChannel.MoveCardSource moveSource)
        {
            this.originalSource = originalSource;
            this.originalDestination = originalDestination;
            this.movedCards = movedCards;
            this.moveSource = moveSource;
        }

        public override string ToString()
        {
            // Reads pileType from both piles, so neither may be null.
            return "Move : from pile " + originalSource.pileType.ToString() + "\n to pile " + originalDestination.pileType.ToString() + " " + moveSource.ToString();
        }
    }
}
