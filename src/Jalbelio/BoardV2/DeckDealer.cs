/*
 * Deals the opening layout from the initial pile: first into the tableau piles, then everything
 * left into the draw pile. Every card movement goes through the board as a CardDeal move payload
 * rather than by editing piles directly. A coroutine runs a Magic move, undoes it a frame later
 * and runs it again, and a private routine deals one chosen card.
 */
using System.Collections;
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public class DeckDealer : SolitaireBoardComponent
    {
        public DeckDealer(SolitaireBoardModel board) : base(board) { }

        /// <summary>
        /// Order matters: the tableau piles take their cards first, and the deck then receives
        /// whatever remains.
        /// </summary>
        public void DealCards()
        {
            DealCardsToPiles();
            DealCardsToDeck();
        }

        private void DealCardsToPiles()
        {
            BoardState boardState = myBoard.boardController.boardState;
            List<Pile> tableauPiles = boardState.GetTableauPiles();
            Pile initialPile = boardState.GetPile(Pile.Type.Initial, 0);
            int numberOfCardsToDealInPile = 0;
            // The pile at index i gets i + 1 cards, so seven tableau piles take 1 + 2 + ... + 7 =
            // 28 cards, and a 52-card deck leaves 24 for the draw pile.
            for (int pileIndex = 0; pileIndex < tableauPiles.Count; pileIndex++)
            {
                numberOfCardsToDealInPile = pileIndex + 1;
                Pile toPile = tableauPiles[pileIndex];
                // Every range starts at index 0, so piles get different cards only because
                // processing each deal takes those cards out of the initial pile. GetRange returns
                // a copy, so the payload's list stays fixed while the pile changes.
                List<Card> cardsToDeal = initialPile.cards.GetRange(0, numberOfCardsToDealInPile);
                MovePayload payload = MovePayload.CardDeal(cardsToDeal, initialPile, toPile);
                payload.releaseAfterProcessing = true;
                myBoard.ProcessMovePayload(payload);
            }
        }

        private void DealCardsToDeck()
        {
            BoardState boardState = myBoard.boardController.boardState;
            Pile initialPile = boardState.GetPile(Pile.Type.Initial, 0);
            Pile deckPile = boardState.GetPile(Pile.Type.DeckDraw, 0);
            // Copies all remaining cards; an empty initial pile gives an empty list.
            List<Card> cardsToDeal = initialPile.cards.GetRange(0, initialPile.cards.Count);

            MovePayload payload = MovePayload.CardDeal(cardsToDeal, initialPile, deckPile);
            payload.releaseAfterProcessing = true;
            myBoard.ProcessMovePayload(payload);
        }

        /// <summary>
        /// The yield puts one frame between the first Magic move and the Undo; the second Magic
        /// follows the Undo in the same frame.
        /// </summary>
        public IEnumerator RunMagicTest()
        {
            myBoard.ProcessMovePayload(MovePayload.Magic());
            yield return true;
            myBoard.ProcessMovePayload(UndoMovePayload.Undo());
            myBoard.ProcessMovePayload(MovePayload.Magic());
        }

        protected override void CustomRelease()
        {
        }

        private void TestDeal()
        {
            BoardState boardState = myBoard.boardController.boardState;
            Pile initialPile = boardState.GetPile(Pile.Type.Initial, 0);
            Pile deckPile = boardState.GetPile(Pile.Type.DeckDraw, 0);
            // The new Club Ten is only passed to GetCard to pick a card from the initial pile; the
            // card dealt is the one GetCard returns.
            Card card = initialPile.GetCard(
                new PlayingCard(null, PlayingCard.Suit.Club, PlayingCard.Value.Ten)
            );
            List<Card> cardsToDeal = new List<Card>() { card };
            MovePayload payload = MovePayload.CardDeal(cardsToDeal, initialPile, deckPile);
            payload.releaseAfterProcessing = true;
            myBoard.ProcessMovePayload(payload);
        }
    }
}
