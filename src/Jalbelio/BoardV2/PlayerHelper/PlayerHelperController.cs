/*
 * Turns helper decisions into MovePayloads and submits them to the board through
 * ProcessMovePayload, taking each payload from the MovePayload pool and marking it
 * releaseAfterProcessing. DoMove copies a hint into a move, UseMagic submits a magic move and
 * reports the board's answer, ResetDeck turns the discard pile face down and moves it back onto
 * the draw pile, and DoPuzzleMove turns one card face down and moves it to a chosen index in
 * another pile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.BoardV2.PlayerHelper
{
    public class PlayerHelperController : SolitaireBoardComponent
    {
        public PlayerHelperController(SolitaireBoardModel boardModel) : base(boardModel)
        {
        }

        protected override void CustomRelease()
        {
        }

        /// <summary>
        /// The card list is copied so the move doesn't share the hint's list. The hint is finished
        /// before the move is processed, so callers must not use the hint after this call.
        /// </summary>
        public void DoMove(Hint.Hint hintMovePayload, MovePayload.Source source = MovePayload.Source.PlayerHelper)
        {
            MovePayload movePayload = MovePayload.ObjectPool.Get<MovePayload>();
            movePayload.moveCardSource = source;
            movePayload.moveCardType = hintMovePayload.moveCardType;
            if (hintMovePayload.cards != null)
            {
                movePayload.cards = new List<Card>(hintMovePayload.cards);
            }
            movePayload.source = hintMovePayload.source;
            movePayload.destination = hintMovePayload.destination;
            hintMovePayload.FinishedProcessing();
            movePayload.releaseAfterProcessing = true;
            myBoard.ProcessMovePayload(movePayload);
        }

        /// <returns>returns true if can use magic</returns>
        public bool UseMagic()
        {
            MovePayload movePayload = MovePayload.ObjectPool.Get<MovePayload>();
            movePayload.moveCardSource = MovePayload.Source.PlayerHelper;
            movePayload.moveCardType = MovePayload.Type.Magic;
            movePayload.releaseAfterProcessing = true;
            // The result is whatever ProcessMovePayload returns for the magic move.
            bool usedMagic = myBoard.ProcessMovePayload(movePayload);

            return usedMagic;
        }

        public void ResetDeck(MovePayload.Source source = MovePayload.Source.PlayerHelper,
            MovePayload.Type type = MovePayload.Type.PileToPile)
        {
            Pile discardPile = myBoard.boardController.boardState.GetDiscardPile();
            Pile drawPile = myBoard.boardController.boardState.GetDrawPile();

            // Every discard card is turned face down with its own payload before the single bulk
            // move below.
            foreach (Card c in discardPile.cards)
            {
                MovePayload turnCardFaceDown = MovePayload.TurnFaceDown(c, discardPile);
                turnCardFaceDown.moveCardSource = source;
                turnCardFaceDown.releaseAfterProcessing = true;
                myBoard.ProcessMovePayload(turnCardFaceDown);
            }

            MovePayload resetMove = MovePayload.ObjectPool.Get<MovePayload>();

            resetMove.moveCardSource = source;
            resetMove.moveCardType = type;
            resetMove.source = discardPile;
            resetMove.destination = drawPile;

            List<Card> sourceCards = resetMove.source.cards;

            resetMove.cards = new List<Card>();
            // The cards are added in reverse order, so a discard pile [A, B, C] with C on top is
            // moved as [C, B, A].
            for (int i = sourceCards.Count - 1; i >= 0; i--)
            {
                resetMove.cards.Add(sourceCards[i]);
            }

            // Using the draw pile's current count as the destination index appends the cards at
            // its end.
            resetMove.destinationCardIndex = resetMove.destination.Count;
            resetMove.sourceCardIndex = 0;

            resetMove.releaseAfterProcessing = true;
            myBoard.ProcessMovePayload(resetMove);
        }

        public void DoPuzzleMove(Card card, Pile source, Pile destination, int destinationIndex)
        {
            MovePayload turnCardFaceDown = MovePayload.TurnFaceDown(card, source);
            turnCardFaceDown.moveCardSource = MovePayload.Source.PlayerHelper;
            turnCardFaceDown.releaseAfterProcessing = true;
            myBoard.ProcessMovePayload(turnCardFaceDown);

            MovePayload puzzleMove = MovePayload.ObjectPool.Get<MovePayload>();

            puzzleMove.moveCardSource = MovePayload.Source.PlayerHelper;
            puzzleMove.moveCardType = MovePayload.Type.PileToPile;
            puzzleMove.cards = new List<Card>() { card };
            puzzleMove.source = source;
            puzzleMove.destination = destination;

            // The source index is looked up after the face-down move has been processed.
            puzzleMove.sourceCardIndex = puzzleMove.source.GetCardIndex(card);
            puzzleMove.destinationCardIndex = destinationIndex;

            puzzleMove.releaseAfterProcessing = true;
            myBoard.ProcessMovePayload(puzzleMove);
        }
    }
}
