/*
 * A stack of UndoData entries kept in a list, where the newest move is last and is the first one
 * handed back for undo.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;

namespace UndoPowerUp
{
    public class UndoHistory : BelriLin
    {
        private List<UndoData> history = new List<UndoData>();

        public void AddMoveToUndoHistory(UndoData data)
        {
            history.Add(data);
        }

        public UndoData GetNextAvailableUndoMove()
        {
            if (history.Count > 0)
            {
                // Pops the newest entry, or returns null when the history is empty.
                UndoData undoData = history[history.Count - 1];
                history.Remove(undoData);
                return undoData;
            }
            return null;
        }

        public UndoData GetNextAvailableUndoMoveWithoutRemoving()
        {
            if (history.Count > 0)
            {
                // Returns the newest entry without removing it, or null when the history is empty.
                UndoData undoData = history[history.Count - 1];
                return undoData;
            }
            return null;
        }

        public void ResetUndoHistory()
        {
            // Replaces the list instead of clearing it, so the history restarts empty.
            history = new List<UndoData>();
        }

        public bool HasAvailableMoves()
        {
            return history.Count > 0;
        }

        public int GetAvailableMovesCount()
        {
            return history.Count;
        }

        public override string ToString()
        {
            string str = string.Empty;
            foreach(UndoData data in history)
            {
                string cards = string.Empty;
                foreach(var card in data.movedCards)
                {
                    cards += card.ToString()+" ";
                }
                // Concatenates every entry, oldest first, into one string listing its cards and
                // piles.
                str += " Undo:  cards: " + cards + " fromPile: " + data.originalSource + " toPile: " + data.originalDestination;
            }
            return str;
        }
    }
}
