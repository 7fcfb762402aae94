/*
 * Replays the recorded MoveData list in order on the board's bus, publishing each step as an undo
 * or a pile-to-pile move, with started and finished events on the global bus around it. If a
 * recorded move cannot be matched to cards or breaks the card rules, replay stops partway. In that
 * case the whole history is wiped and saved, and a failed event is published. Only the MoveData
 * list is replayed, not the payload list.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using System.Collections.Generic;
using UnityEngine;

namespace RenriTo
{
    /// <summary>
    /// Rebuilds a board by replaying the moves stored in the move history.
    /// </summary>
    public class MoveHistoryDealer : BelriLin, IMoveHistoryDealer
    {
        #region Private members

        /// <summary>
        /// DealCards sets these two before replay, and DealCardsToPiles depends on them.
        /// </summary>
        private SolitaireBoardModel board;
        private IEventBus eventBus;
        private MoveHistory dataHistory;
        private BoardStateMHModule boardStateModule;

        #endregion

        #region Constructor

        public MoveHistoryDealer(Player player)
        {
            boardStateModule = BelriLin.GetMHModule<BoardStateMHModule>();
            // This is the same object the player's MoveManager records into, so clearing it here
            // clears that manager's history.
            dataHistory = player.managers.moveManager.GetMoveHistory();
        }

        #endregion

        #region Public methods

        public void DealCards(SolitaireBoardModel board, IEventBus eventBus, ICardRules cardRules)
        {
            // Does nothing when nothing is recorded or the board-state module is absent or
            // disabled.
            if (!dataHistory.HasMoveHistory())
            {
                return;
            }

            if (boardStateModule == null || !boardStateModule.enabled.AsBool)
            {
                return;
            }

            this.board = board;
            this.eventBus = eventBus;
            DealCardsToPiles();
        }

        #endregion

        #region Private methods

        private void DealCardsToPiles()
        {
            EventBus.Instance.Publish(new MoveHistoryChannel.MoveFromHistoryStarted());

            foreach (MoveData moveData in dataHistory.list)
            {
                CardPileModel fromPile = GetCardPileForMoveCardPile(moveData.originalSource);
                CardPileModel toPile = GetCardPileForMoveCardPile(moveData.originalDestination);
                List<Card> cards = GetCardFromMoveCardModels(moveData.movedCards, fromPile, true);
                // Free magic is replayed as MAGIC, undo stays UNDO, and every other source becomes
                // CONTROLLER.
                BoardChannel.MoveCardSource moveSource = GetMoveCardSourceFromData(moveData);

                // Replay fails when no matching cards were found, fewer than recorded were found,
                // or the rules reject the move. Rule checks are waived for moves into the draw
                // pile, moves out of the discard pile, and magic, free magic and undo moves.
                if (cards == null || cards.Count == 0 || cards.Count < moveData.movedCards.Count ||
                    (!board.cardRules.CanAddCards(cards, toPile, fromPile) &&
                     toPile.pileType != CardPileType.Deck_Draw &&
                     fromPile.pileType != CardPileType.Deck_Discard &&
                     moveSource != BoardChannel.MoveCardSource.MAGIC &&
                     moveSource != BoardChannel.MoveCardSource.FREE_MAGIC &&
                     moveSource != BoardChannel.MoveCardSource.UNDO))
                {
                    ClearBoardHistory();
                    EventBus.Instance.Publish(new MoveHistoryChannel.MoveFromHistoryFailed());
                    Debug.LogWarning("Oups! Could not find cards in pile to recreate the board, delete board history!");
                    return;
                }

                if (moveSource == BoardChannel.MoveCardSource.UNDO)
                {
                    // An undo is replayed as an undo action rather than by its recorded piles.
                    eventBus.Publish(new BoardChannel.UndoActionEvent(false));
                }
                else
                {
                    eventBus.Publish(new BoardChannel.MoveCardsFromPileToPile(cards, fromPile, toPile, moveSource, false, false, false));
                }
            }

            UpdateCardsInPiles();
            EventBus.Instance.Publish(new MoveHistoryChannel.MoveFromHistoryFinished());
        }

        private BoardChannel.MoveCardSource GetMoveCardSourceFromData(MoveData data)
        {
            BoardChannel.MoveCardSource moveSource = BoardChannel.MoveCardSource.CONTROLLER;
            if (data.moveSource == BoardChannel.MoveCardSource.MAGIC || data.moveSource == BoardChannel.MoveCardSource.FREE_MAGIC)
            {
                moveSource = BoardChannel.MoveCardSource.MAGIC;
            }
            else if (data.moveSource == BoardChannel.MoveCardSource.UNDO)
            {
                moveSource = BoardChannel.MoveCardSource.UNDO;
            }

            return moveSource;
        }

        /// <summary>
        /// Foundations are looked up by suit and tableau piles by index; any other pile type
        /// throws.
        /// </summary>
        private CardPileModel GetCardPileForMoveCardPile(MoveCardPileModel moveCardPile)
        {
            if (moveCardPile.pileType == CardPileType.Deck_Draw)
            {
                return board.pileDraw;
            }

            if (moveCardPile.pileType == CardPileType.Deck_Discard)
            {
                return board.pileDiscard;
            }

            if (moveCardPile.pileType == CardPileType.Foundation)
            {
                return board.pileFoundations[moveCardPile.pileCardsSuit];
            }

            if (moveCardPile.pileType == CardPileType.Pile)
            {
                return board.pilesTableau[moveCardPile.pileNumber];
            }

            throw new UnityException("Card pile type unknown: " + moveCardPile.pileType);
        }

        /// <summary>
        /// For each recorded card, scans the whole source pile and takes every matching card not
        /// already taken, in recorded order. Each card is turned face up as it is found, before the
        /// caller has validated the move.
        /// </summary>
        private List<Card> GetCardFromMoveCardModels(List<MoveCardModel> movedCards, CardPileModel fromPile, bool faceUpCards)
        {
            List<Card> cards = new List<Card>();
            foreach (MoveCardModel cardModel in movedCards)
            {
                foreach (Card card in fromPile.cards)
                {
                    if (card.Suit == cardModel.cardSuit && card.Value == cardModel.cardValue && !cards.Contains(card))
                    {
                        if (faceUpCards)
                        {
                            card.TurnFaceUp(false);
                        }
                        cards.Add(card);
                    }
                }
            }

            return cards;
        }

        /// <summary>
        /// Lookup turned every matched card face up, including cards sent back to the draw pile by
        /// deck recycling, so draw-pile cards are turned face down once replay ends.
        /// </summary>
        private void UpdateCardsInPiles()
        {
            foreach (Card card in board.pileDraw.cards)
            {
                card.TurnFaceDown();
            }
        }

        /// <summary>
        /// Wipes everything, not just the moves, and persists the result so the rejected history is
        /// not loaded again.
        /// </summary>
        private void ClearBoardHistory()
        {
            dataHistory.Clear();
            dataHistory.SaveOnStorage();
        }

        #endregion
    }
}
