using System.Collections.Generic;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.BoardV2.Undo
{
    /// <summary>
    /// Resumes an unfinished round: LoadHistory reads the saved record and keeps it when it is of
    /// the same shuffle and modifiers as this round (else it is wiped); DealCards then replays its
    /// moves on the freshly dealt board with Source.MoveHistoryDealer. Face changes are not
    /// replayed, the board makes them again as it did the first time. Replayed moves are recorded
    /// again, so undo and the next save see them.
    /// </summary>
    public class MoveHistoryDealer : BelriLin
    {
        private readonly SolitaireBoardModel board;
        private readonly BoardStateMHModule boardStateModule;
        private BaseTournamentManager tournamentManager;
        private List<MovePayload> movesToReplay = new List<MovePayload>();

        public MoveHistoryDealer(SolitaireBoardModel board)
        {
            this.board = board;
            boardStateModule = BelriLin.GetMHModule<BoardStateMHModule>();
            // The provider event is sticky: it answers inside AddListener, so the listener can go
            // at once.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => { tournamentManager = e.instance; });
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void LoadHistory()
        {
            if (boardStateModule == null || !boardStateModule.enabled.AsBool)
            {
                return;
            }

            RenriTo.MoveHistory stored = RenriTo.MoveHistory.LoadFromStorage();
            if (stored == null || !stored.HasMoveHistory())
            {
                return;
            }

            if (!IsForThisRound(stored))
            {
                stored.Clear();
                stored.SaveOnStorage();
                return;
            }

            board.managers.moveHistory.moveHistoryForStorage = stored;
            movesToReplay = new List<MovePayload>(stored.movePayloadList);
        }

        private bool IsForThisRound(RenriTo.MoveHistory stored)
        {
            if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null)
            {
                ShuffleModel shuffle = tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle();
                if (stored.shuffleId != -1 && stored.shuffleId != shuffle.GetValue())
                {
                    return false;
                }
            }
            return GameKlondikeBase.Instance == null || stored.MoveHistoryMatchesModifiers(GameKlondikeBase.Instance.GetModifiers());
        }

        public void DealCards()
        {
            if (movesToReplay.Count == 0)
            {
                return;
            }

            EventBus.Instance.Publish(new MoveHistoryChannel.MoveFromHistoryStarted());

            // The record is rebuilt from the moves as they are replayed, after the light deck's
            // deal made since the load.
            board.managers.moveHistory.moveHistoryForStorage.movePayloadList.RemoveRange(0, movesToReplay.Count);

            BoardState state = board.boardController.boardState;
            foreach (MovePayload stored in movesToReplay)
            {
                bool replayed;
                try
                {
                    replayed = Replay(stored, state);
                }
                catch (UnityEngine.UnityException e)
                {
                    Logger.Warn("MoveHistoryDealer could not replay " + stored + ": " + e.Message);
                    replayed = false;
                }

                if (!replayed)
                {
                    board.managers.moveHistory.ClearAll();
                    board.managers.moveHistory.moveHistoryForStorage.Clear();
                    board.managers.moveHistory.SaveOnStorage();
                    movesToReplay.Clear();
                    EventBus.Instance.Publish(new MoveHistoryChannel.MoveFromHistoryFailed());
                    return;
                }
            }

            movesToReplay.Clear();
            EventBus.Instance.Publish(new MoveHistoryChannel.MoveFromHistoryFinished());
        }

        private bool Replay(MovePayload stored, BoardState state)
        {
            if (stored.moveCardSource == MovePayload.Source.Dealer || stored.moveCardType == MovePayload.Type.LightCardGrow)
            {
                // The light deck was dealt again, with the same seed, before the replay, and a
                // light card turned up by a replayed move was moved into the light deck by the
                // board itself: the card is where the stored move put it.
                return state.GetPileForCard(stored.cards[0]) == state.GetPile(stored.destination);
            }

            MovePayload move;
            switch (stored.moveCardType)
            {
                case MovePayload.Type.FaceUp:
                case MovePayload.Type.FaceDown:
                    return true;

                case MovePayload.Type.Undo:
                    board.managers.moveHistory.UndoLastMove();
                    return true;

                case MovePayload.Type.DrawDeckReset:
                    move = MovePayload.ResetDrawDeck();
                    break;

                case MovePayload.Type.CardTap:
                    move = MovePayload.CardTap(state.GetCard(stored.cards[0]));
                    break;

                case MovePayload.Type.Magic:
                    move = MovePayload.Magic();
                    break;

                case MovePayload.Type.FreeMagic:
                    move = MovePayload.FreeMagic();
                    break;

                case MovePayload.Type.BatteryRefill:
                    move = MovePayload.BatteryRefill();
                    break;

                default:
                    // Drops and the moves of the older save format go back to the piles they went
                    // to, as long as the rules still allow it.
                    move = new MovePayload();
                    move.moveCardType = MovePayload.Type.PileToPile;
                    move.cards = state.GetCards(stored.cards);
                    move.source = state.GetPile(stored.source);
                    move.destination = state.GetPile(stored.destination);
                    if (move.cards == null || move.cards.Count == 0 || move.source == null || move.destination == null)
                    {
                        return false;
                    }
                    move.sourceCardIndex = move.source.GetCardIndex(move.cards[0]);
                    move.destinationCardIndex = move.destination.cards.Count;
                    break;
            }

            move.moveCardSource = MovePayload.Source.MoveHistoryDealer;
            return board.ProcessMovePayload(move);
        }
    }
}
