/*
 * Keeps the undo button's availability in step with the board's move history. Once the deal is
 * done, the manager attaches three callbacks to each move, except moves that come from undo,
 * initialization or the player helper. A valid move of a history-eligible type is recorded and
 * unlocks undo. If the newest history entry is a magic move, or a one-way foundation move when
 * that reset is configured, the history is cleared and undo is locked. A finished undo animation
 * pops the last entry. ValidateMove rejects undo requests while history is empty or a drag is
 * under way, and stamps the request with the type being undone.
 */
using Jalbelio.Events;

namespace Jalbelio.BoardV2.Undo
{
    public class UndoManager : SolitaireBoardComponent, IMoveCallbackListener, IMoveValidator
    {
        /// <summary>
        /// Undo starts locked and is unlocked only by AtValidMove once a move enters history.
        /// </summary>
        public UndoManager(SolitaireBoardModel boardModel) : base(boardModel)
        {
            myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, this);
            AttachGameListeners();
        }

        private void AttachGameListeners()
        {
            // Any failure replaying a move from history locks undo; it stays locked until a later
            // valid move is recorded.
            EventBus.Instance.AddListener<MoveHistoryChannel.MoveFromHistoryFailed>(this, (ev) =>
            {
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, this);
            });
            
            // A new game leaves undo unlocked only if history still holds moves; an empty history
            // locks it.
            EventBus.Instance.AddListener<GameChannel.StartGame>(this,  (e) =>
            {
                if (myBoard.managers.moveHistory.Count == 0) 
                {
                    myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, this);
                }
            });
        }
        
        /// <summary>
        /// Called for each move payload before it runs, and the callbacks subscribed here decide
        /// what enters history. Undo moves are skipped, so undoing never records itself or clears
        /// history. Moves made before the deal, or coming from initialization or the player helper,
        /// get no callbacks at all.
        /// </summary>
        public void AttachListeners(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.Undo)
            {
                return;
            }
            
            if (GameKlondikeBase.Instance.dealWasDone && movePayload.moveCardSource != MovePayload.Source.Initialize && movePayload.moveCardSource != MovePayload.Source.PlayerHelper)
            {
                movePayload.validCallback += AtValidMove;
                movePayload.processingFinished += AtFinishedProcessing;
                movePayload.animationFinished += AtAnimationFinished;
            }
        }

        /// <summary>
        /// Uses the same gate as the undo branch of ValidateMove: false while history is empty or a
        /// card is being dragged.
        /// </summary>
        public bool CanUseUndo()
        {
            if (myBoard.managers.moveHistory.Count == 0 || myBoard.dragHandler.IsDragging)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Only undo payloads are checked and every other type passes. The cast needs every payload
        /// of type Undo to be an UndoMovePayload, as UndoMovePayload.Undo builds it.
        /// </summary>
        public bool ValidateMove(MovePayload movePayload)
        {
            if (movePayload.moveCardType == MovePayload.Type.Undo)
            {
                if (myBoard.managers.moveHistory.Count == 0 || myBoard.dragHandler.IsDragging)
                {
                    return false;
                }
                
                UndoMovePayload undoMovePayload = (UndoMovePayload) movePayload;
                // Records which move type the undo reverses, read from the top of history before
                // AtAnimationFinished pops it.
                undoMovePayload.originalType = myBoard.managers.moveHistory.GetLastMoveType();
                return true;
            }
            
            return true;
        }

        /// <summary>
        /// Decides from the newest history entry. It returns true when that entry is a magic move,
        /// or when one-way foundations and foundation reset are both enabled and the entry went to
        /// a foundation.
        /// </summary>
        private bool ShouldResetMoveHistory(MovePayload movePayload)
        {
            bool lastHistoryMovesMagic = myBoard.managers.moveHistory.IsLastHistoryMoveMagic();
            
            bool lastMoveIsFoundations = myBoard.OneWayFoundationsEnabled()
                                         && myBoard.ResetUndoHistoryAtFoundationMove()
                                         && myBoard.managers.moveHistory.IsLastHistoryMoveToFoundation();
            
            return lastHistoryMovesMagic || lastMoveIsFoundations;
        }

        /// <summary>
        /// Hint-sourced moves never enter history, whatever their type; otherwise only the ten
        /// listed types qualify, and Undo itself is not among them.
        /// </summary>
        private bool IsValidTypeForHistory(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
            {
                return false;
            }
            
            return movePayload.moveCardType == MovePayload.Type.PileToPile                   ||
                   movePayload.moveCardType == MovePayload.Type.FaceUp                 ||
                   movePayload.moveCardType == MovePayload.Type.FaceDown               ||
                   movePayload.moveCardType == MovePayload.Type.DrawDeckReset          ||
                   movePayload.moveCardType == MovePayload.Type.DragEnd                ||
                   movePayload.moveCardType == MovePayload.Type.CardTap                ||
                   movePayload.moveCardType == MovePayload.Type.Magic                  ||
                   movePayload.moveCardType == MovePayload.Type.FreeMagic              ||
                   movePayload.moveCardType == MovePayload.Type.LightCardGrow          ||
                   movePayload.moveCardType == MovePayload.Type.BatteryRefill;
        }

        /// <summary>
        /// Runs on validCallback: it appends the move and unlocks undo.
        /// </summary>
        private void AtValidMove(MovePayload validmove)
        {
            if (IsValidTypeForHistory(validmove))
            {
                myBoard.managers.moveHistory.Add(validmove);
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Undo, this);
            }
        }

        /// <summary>
        /// Runs after processing, so the move AtValidMove added is already on top of history. A
        /// magic or one-way foundation move therefore clears the history it just joined and cannot
        /// be undone. The Count check skips clearing and relocking when history is already empty.
        /// </summary>
        private void AtFinishedProcessing(MovePayload validmove)
        {
            if (ShouldResetMoveHistory(validmove) && myBoard.managers.moveHistory.Count > 0)
            {
                myBoard.managers.moveHistory.Clear();
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, this);
            }
        }

        /// <summary>
        /// Only a valid undo acts here. The history pop waits until the undo animation ends; undo
        /// is then relocked if nothing is left, and the board bus is told the undo succeeded.
        /// </summary>
        private void AtAnimationFinished(MovePayload validmove)
        {
            if (!validmove.isValid)
            {
                return;
            }
            
            if (validmove.moveCardType == MovePayload.Type.Undo)
            {
                myBoard.managers.moveHistory.UndoLastMove();
                
                if (myBoard.managers.moveHistory.Count == 0)
                {
                    myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, this);
                }
                
                myBoard.myBus.Publish(new BoardChannel.UndoActionEventValid());
            }
        }

        /// <summary>
        /// Removes the global listeners registered for this owner in AttachGameListeners.
        /// </summary>
        protected override void CustomRelease()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
