/*
 * Persisted record of the current game: shuffle id, scenario, modifiers, starting player level and
 * the moves played. The moves are held both as the older MoveData list and as MovePayload entries
 * for the newer board. Loading goes through board-state storage and upgrades older versions in
 * place. MoveManager appends and pops moves during play, and MoveHistoryDealer replays the
 * MoveData list, which acts as a stack with new moves on the end.
 */
using Jalbelio.BoardState;
using Jalbelio.BoardV2;
using AlraVex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenriTo
{
    [Serializable]
    public class MoveHistory
    {
        /// <summary>
        /// LoadFromStorage upgrades versions 1 and 2 to this value, and new histories are stamped
        /// with it.
        /// </summary>
        public const int currentVersion = 3;

        public int version;
        public int shuffleId;
        public string scenario;
        public List<ShuffleModifiers> modifiers;
        public List<MoveData> list;
        public List<MovePayload> movePayloadList;
        public int startingPlayerLevel = -1; // gives an indication about the starting player level to support the consistency of the game between the same shuffle_id and the same player level, in case the player level changed

        public MoveHistory()
        {
            version = currentVersion;
            shuffleId = -1;
            scenario = string.Empty;
            startingPlayerLevel = -1;
            modifiers = new List<ShuffleModifiers>();
            list = new List<MoveData>();
            movePayloadList = new List<MovePayload>();
        }

        public static MoveHistory LoadFromStorage()
        {
            // The two migration blocks run in sequence, so a version 1 history gets the AIHelper
            // modifier and then the board conversion in a single load. The upgraded history is not
            // written back here; it is persisted by a later SaveOnStorage call.
            MoveHistory history = BoardStateStorage.Instance.GetBoardStateFromStorage();
            
            // Migrate to v2
            if (history.version == 1)
            {
                Logger.Info("Upgrading move history from v1 to v2");
                if (!history.modifiers.Contains(ShuffleModifiers.AIHelper))
                {
                    history.modifiers.Add(ShuffleModifiers.AIHelper);
                }
                history.version = 2;
            }

            // migrate to v3
            if (history.version == 2)
            {
                // startingPlayerLevel is reset to -1 so that MoveManager fills it from the local
                // player at the next game start.
                history.MigrateToBoardV2();
                history.startingPlayerLevel = -1;
                history.version = 3;
            }

            return history;
        }

        public void SaveOnStorage()
        {
            BoardStateStorage.Instance.SaveBoardStateOnStorage(this);
        }

        /// <summary>
        /// Full reset for a new game that keeps the same list objects; ClearMoveHistory clears only
        /// the two move lists.
        /// </summary>
        public void Clear()
        {
            shuffleId = -1;
            scenario = string.Empty;
            modifiers.Clear();
            startingPlayerLevel = -1;
            list.Clear();
            movePayloadList.Clear();
        }

        public void ClearMoveHistory()
        {
            list.Clear();
            movePayloadList.Clear();
        }
        
        public bool HasMoveHistory()
        {
            return (list != null && list.Count > 0) || (movePayloadList != null && movePayloadList.Count > 0);
        }

        /// <summary>
        /// Returns true while no moves are recorded. Once moves exist, a null or empty
        /// otherModifiers matches only an empty stored set; otherwise every entry must be stored,
        /// and extra stored modifiers are allowed. Example: stored {A, B} matches {A} but not {A,
        /// C}.
        /// </summary>
        public bool MoveHistoryMatchesModifiers(List<ShuffleModifiers> otherModifiers)
        {
            if (!HasMoveHistory()) return true;

            if (otherModifiers == null || otherModifiers.Count == 0)
            {
                return modifiers == null || modifiers.Count == 0;
            }
            
            foreach (ShuffleModifiers m in otherModifiers)
            {
                if (!modifiers.Contains(m))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Also true with no moves recorded, so an empty history never rules out a modifier.
        /// </summary>
        public bool MoveHistoryHasModifier(ShuffleModifiers modifier)
        {
            if (!HasMoveHistory()) return true;
            return modifiers.Contains(modifier);
        }

        public void AddMoveToMoveHistory(MoveData data)
        {
            list.Add(data);
        }

        public void AddMovesToMoveHistory(List<MovePayload> movePayloads)
        {
            movePayloadList.AddRange(movePayloads);
        }

        public void RemoveLastMoveFromHistory()
        {
            if (list != null && list.Count > 0)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        /// <summary>
        /// Pops the most recent MoveData off the end; GetNextAvailableMoveWithoutRemoving peeks at
        /// the same element.
        /// </summary>
        public MoveData GetNextAvailableMove()
        {
            if (list.Count > 0)
            {
                MoveData move = list[list.Count - 1];
                list.Remove(move);
                return move;
            }

            return null;
        }

        public MoveData GetNextAvailableMoveWithoutRemoving()
        {
            if (list.Count > 0)
            {
                MoveData move = list[list.Count - 1];
                return move;
            }

            return null;
        }

        /// <summary>
        /// Swaps in a new MoveData list only, keeping payloads, shuffle id and modifiers; any code
        /// still holding the old list keeps its contents.
        /// </summary>
        public void ResetMoveHistory()
        {
            list = new List<MoveData>();
        }

        public bool HasAvailableMoves()
        {
            return list.Count > 0;
        }

        public int GetAvailableMovesCount()
        {
            return list.Count;
        }

        /// <summary>
        /// Appends one payload per MoveData, in the same order, and leaves the MoveData list
        /// intact.
        /// </summary>
        private void MigrateToBoardV2()
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            for (int i = 0; i < list.Count; ++i)
            {
                MoveData data = list[i];
                movePayloadList.Add(CopyFrom(data));
            }
        }

        private MovePayload CopyFrom(MoveData moveData)
        {
            MovePayload currentMovePayload = null;
            switch (moveData.moveSource)
            {
                case BoardChannel.MoveCardSource.MAGIC:
                    currentMovePayload = new MovePayload();
                    currentMovePayload.moveCardType = MovePayload.Type.Magic;
                    break;
                case BoardChannel.MoveCardSource.FREE_MAGIC:
                    currentMovePayload = new MovePayload();
                    currentMovePayload.moveCardType = MovePayload.Type.FreeMagic;
                    break;
                case BoardChannel.MoveCardSource.UNDO:
                    currentMovePayload = new UndoMovePayload();
                    currentMovePayload.moveCardType = MovePayload.Type.Undo;
                    break;
                default:
                    currentMovePayload = new MovePayload();
                    // A plain move from discard back to draw is the deck being recycled, so it
                    // becomes DrawDeckReset; any other plain move becomes PileToPile.
                    if (moveData.originalSource.pileType == CardPileType.Deck_Discard &&
                        moveData.originalDestination.pileType == CardPileType.Deck_Draw)
                    {
                        currentMovePayload.moveCardType = MovePayload.Type.DrawDeckReset;
                    }
                    else
                    {
                        currentMovePayload.moveCardType = MovePayload.Type.PileToPile;
                    }
                    break;
            }

            currentMovePayload.cards = GetCards(moveData.movedCards);
            currentMovePayload.moveCardSource = MovePayload.Source.MoveHistoryDealer; // old version of the board was always using this
            currentMovePayload.source = GetPile(moveData.originalSource);
            currentMovePayload.destination = GetPile(moveData.originalDestination);

            return currentMovePayload;
        }

        private List<Jalbelio.BoardV2.Card> GetCards(List<MoveCardModel> cards)
        {
            // A null card list stays null in the payload instead of becoming empty.
            if (cards == null)
            {
                return null;
            }

            List<Jalbelio.BoardV2.Card> payloadCards = new List<Jalbelio.BoardV2.Card>();
            foreach (MoveCardModel card in cards)
            {
                payloadCards.Add(GetCard(card));
            }

            return payloadCards;
        }

        private Jalbelio.BoardV2.Card GetCard(MoveCardModel boardV1Card)
        {
            return new PlayingCard(null, GetSuit(boardV1Card.cardSuit), GetValue(boardV1Card.cardValue));
        }

        private PlayingCard.Suit GetSuit(CardSuit suit)
        {
            // Converts by casting through int, so it relies on both suit enums sharing numeric
            // values; GetValue does the same for card values.
            int suitValue = (int) suit;
            PlayingCard.Suit boardV2suit = (PlayingCard.Suit) suitValue;
            return boardV2suit;
        }

        private PlayingCard.Value GetValue(CardValue value)
        {
            int valueIndex = (int) value;
            PlayingCard.Value boardV2value = (PlayingCard.Value) valueIndex;
            return boardV2value;
        }

        private Jalbelio.BoardV2.Pile GetPile(MoveCardPileModel originalPile)
        {
            if (originalPile == null)
            {
                return null;
            }

            switch (originalPile.pileType)
            {
                case CardPileType.Deck_Discard:
                    return new Pile.DeckDiscard();
                case CardPileType.Deck_Draw:
                    return new Pile.DeckDraw();
                case CardPileType.Foundation:
                    return new Pile.Foundation(GetSuit(originalPile.pileCardsSuit));
                case CardPileType.Pile:
                    return new Pile.Tableau(originalPile.pileNumber);
                default:
                    // Any other pile type, such as Moving, throws, and the exception propagates
                    // out of LoadFromStorage.
                    throw new UnityException("Could not get BoardV2 for " + originalPile.pileType);
            }
        }
    }
    
}
