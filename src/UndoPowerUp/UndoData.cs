/*
 * Records one undoable move: the pile the cards left, the pile they reached, a copy of the moved
 * card list, and whether the card they uncovered was face down and must be turned back down on
 * undo. The first constructor builds this from a board move event; the second records a deck
 * reset.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;

namespace UndoPowerUp
{
    public class UndoData : BelriLin
    {
        public CardPileModel originalSource { get; private set; }
        public CardPileModel originalDestination { get; private set; }
        public List<Card> movedCards { get; private set; }
        public bool shouldTurnLastCardDownOnDestination { get; private set; }

        public UndoData(BoardChannel.MoveCardsFromPileToPileBeforeBoardAction moveEvent)
        {
            originalDestination = moveEvent.toPile;
            originalSource = moveEvent.GetOriginalFrom();
            movedCards = new List<Card>(moveEvent.sentCards);

            if (moveEvent.sentCards != null && moveEvent.sentCards.Count > 0)
            {
                Card underCard = null;
                // For a normal pile, the uncovered card is the one below the first sent card; when
                // the cards came from a moving pile, the last card of the original pile is used
                // instead.
                if (moveEvent.fromPile.pileType != CardPileType.Moving)
                {
                    underCard = originalSource.GetCardBelow(moveEvent.sentCards[0]);
                }
                else
                {
                    underCard = originalSource.GetLastCard();
                }

                if (underCard != null)
                {
                    shouldTurnLastCardDownOnDestination = underCard.IsFaceDown();
                }
            }
        }

        public UndoData(CardPileModel fromPile, CardPileModel toPile, List<Card> cards)
        {
            // The piles are stored crosswise: the reset's fromPile becomes originalDestination,
            // which is what UndoManager checks for Deck_Draw to recognise a deck-reset undo.
            originalDestination = fromPile;
            originalSource = toPile;
            movedCards = new List<Card>(cards);

            Card topCard = toPile.GetLastCard();
            if (topCard != null && topCard.IsFaceDown())
            {
                shouldTurnLastCardDownOnDestination = true;
            }
        }

        public override string ToString()
        {
            return "Undo : from pile " + originalDestination.ToString() + "\n to pile " + originalSource.ToString() + "\n shouldTurnLastCardDownOnDestination " + shouldTurnLastCardDownOnDestination.ToString();
        }
    }
}
