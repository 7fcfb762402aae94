/*
 * Serializable pile reference. pileNumber identifies a tableau pile and pileCardsSuit a
 * foundation; for other pile types MoveManager stores -1 and a placeholder suit.
 */
using AlraVex;
using System;

namespace RenriTo
{
    [Serializable]
    public class MoveCardPileModel
    {
        public CardPileType pileType;
        public int pileNumber;
        public CardSuit pileCardsSuit;

        public MoveCardPileModel()
        {

        }

        public MoveCardPileModel(CardPileType pileType, int pileNumber = -1, CardSuit pileCardsSuit = CardSuit.CLUB)
        {
            this.pileType = pileType;
            this.pileNumber = pileNumber;
            this.pileCardsSuit = pileCardsSuit;
        }
    }
    
}
