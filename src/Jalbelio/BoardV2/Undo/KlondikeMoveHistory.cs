using System.Collections.Generic;
using AlraVex;
using Jalbelio.Events;

namespace Jalbelio.BoardV2.Undo
{
    /// <summary>
    /// Move history of a Klondike board. An undo replays each taken-back move reversed, as an Undo
    /// move. When a game starts on the user's board, the saved record takes the round's shuffle,
    /// its modifiers (kept from the record when it has them) and the player's starting
    /// level, and is saved.
    /// </summary>
    public class KlondikeMoveHistory : MoveHistory
    {
        private BaseTournamentManager tournamentManager;

        public KlondikeMoveHistory(SolitaireBoardModel boardModel) : base(boardModel)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => { tournamentManager = e.instance; });
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        }

        /// <summary>
        /// Only the user's board keeps the saved record; an opponent's history serves its undo.
        /// </summary>
        private void AtStartGame(GameChannel.StartGame e)
        {
            if (myBoard == null || myBoard.player == null || !myBoard.player.isLocalPlayer)
            {
                return;
            }
            if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null)
            {
                ShuffleModel shuffle = tournamentManager.GetCurrentTournamentModel().GetCurrentShuffle();
                moveHistoryForStorage.shuffleId = shuffle.GetValue();
                moveHistoryForStorage.scenario = shuffle.GetScenario();
            }

            if (moveHistoryForStorage.modifiers.Count == 0 && GameKlondikeBase.Instance != null)
            {
                moveHistoryForStorage.modifiers = GameKlondikeBase.Instance.GetModifiers();
            }

            if (moveHistoryForStorage.startingPlayerLevel == -1)
            {
                moveHistoryForStorage.startingPlayerLevel = myBoard.player.GetLevel(false);
            }

            SaveOnStorage();
        }

        public override void UndoLastMove()
        {
            if (history.Count == 0)
            {
                return;
            }

            // Face changes that followed the move are taken back first, newest first.
            while (history.Count > 0)
            {
                MovePayload move = PopLast();
                Reverse(move);
                if (!move.IsCardFaceChange())
                {
                    break;
                }
            }
        }

        private void Reverse(MovePayload move)
        {
            MovePayload reverse = MovePayload.Reverse(move);
            if (reverse.cards != null)
            {
                // The reversed move gets its own list: releasing it empties its list.
                reverse.cards = new List<Card>(reverse.cards);
            }
            reverse.moveCardSource = MovePayload.Source.Undo;
            // The animator releases it when its animation ends.
            myBoard.ProcessMovePayload(reverse);
        }

        protected override void CustomRelease()
        {
            EventBus.Instance.RemoveAllListeners(this);
            base.CustomRelease();
        }
    }
}
