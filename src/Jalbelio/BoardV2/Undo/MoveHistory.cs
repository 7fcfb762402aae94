using System.Collections.Generic;

namespace Jalbelio.BoardV2.Undo
{
    /// <summary>
    /// The moves of one board that undo can take back, and the record of the whole round that is
    /// saved for resuming it after a restart (moveHistoryForStorage, RenriTo's save format). Each
    /// entry is a copy of the move, made when it was validated; the same copy is in both lists.
    /// </summary>
    public abstract class MoveHistory : SolitaireBoardComponent
    {
        protected readonly List<MovePayload> history = new List<MovePayload>();

        public RenriTo.MoveHistory moveHistoryForStorage = new RenriTo.MoveHistory();

        protected MoveHistory(SolitaireBoardModel boardModel) : base(boardModel)
        {
        }

        public int Count
        {
            get { return history.Count; }
        }

        public void Add(MovePayload movePayload)
        {
            MovePayload copy = movePayload.GetCopyForMoveHistory();
            history.Add(copy);
            moveHistoryForStorage.movePayloadList.Add(copy);
        }

        /// <summary>
        /// Forgets the moves that undo could take back; the saved record of the round keeps them.
        /// </summary>
        public void Clear()
        {
            history.Clear();
        }

        /// <summary>
        /// Forgets the moves for undo and the moves of the saved record.
        /// </summary>
        public void ClearAll()
        {
            history.Clear();
            moveHistoryForStorage.ClearMoveHistory();
        }

        /// <summary>
        /// The type of the move that the next undo takes back (face changes that followed it are
        /// taken back with it).
        /// </summary>
        public MovePayload.Type GetLastMoveType()
        {
            MovePayload move = GetLastMove();
            return move != null ? move.moveCardType : MovePayload.Type.Undo;
        }

        public bool IsLastHistoryMoveMagic()
        {
            MovePayload move = GetLastMove();
            return move != null && move.IsMagicMove();
        }

        public bool IsLastHistoryMoveToFoundation()
        {
            MovePayload move = GetLastMove();
            return move != null && move.destination != null && move.destination.type == Pile.Type.Foundation;
        }

        public void SaveOnStorage()
        {
            moveHistoryForStorage.SaveOnStorage();
        }

        /// <summary>
        /// Takes back the last move, with the face changes that followed it, and drops them from
        /// both lists.
        /// </summary>
        public abstract void UndoLastMove();

        protected MovePayload GetLastMove()
        {
            for (int i = history.Count - 1; i >= 0; i--)
            {
                if (!history[i].IsCardFaceChange())
                {
                    return history[i];
                }
            }
            return history.Count > 0 ? history[history.Count - 1] : null;
        }

        protected MovePayload PopLast()
        {
            MovePayload move = history[history.Count - 1];
            history.RemoveAt(history.Count - 1);
            int stored = moveHistoryForStorage.movePayloadList.LastIndexOf(move);
            if (stored >= 0)
            {
                moveHistoryForStorage.movePayloadList.RemoveAt(stored);
            }
            return move;
        }

        protected override void CustomRelease()
        {
            history.Clear();
        }
    }
}
