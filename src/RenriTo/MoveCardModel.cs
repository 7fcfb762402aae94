/*
 * Serializable suit and value of one moved card. MoveManager records these, and MoveHistoryDealer
 * matches them against real cards in a pile to replay moves.
 */
using AlraVex;
using System;

namespace RenriTo
{
    [Serializable]
    public class MoveCardModel
    {
        public CardSuit cardSuit;
        public CardValue cardValue;

        public MoveCardModel()
        {
        }

        public MoveCardModel(CardSuit cardSuit, CardValue cardValue)
        {
            this.cardSuit = cardSuit;
            this.cardValue = cardValue;
        }

        public override string ToString()
        {
            return "MoveCardModel: suit: " + cardSuit + " value: " + cardValue;
        }
    }
    
}
