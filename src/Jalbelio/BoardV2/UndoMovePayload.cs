/*
 * Defines the undo move request, which carries the type of the move it reverses.
 */
namespace Jalbelio.BoardV2
{
    public class UndoMovePayload : MovePayload
    {
        public Type originalType;
        
        /// <summary>
        /// Builds a pooled undo request marked as player input; UndoManager.ValidateMove fills in
        /// originalType later.
        /// </summary>
        public static UndoMovePayload Undo()
        {
            UndoMovePayload movePayload = ObjectPool.Get<UndoMovePayload>();
            movePayload.moveCardSource = Source.PlayerInput;
            movePayload.moveCardType = Type.Undo;
            return movePayload;
        }

        public override string ToString()
        {
            // Invalid undo requests print only the base description.
            if (!isValid)
            {
                return base.ToString();
            }
            
            return base.ToString() + " OriginalType:" + originalType.ToString();
        }
    }
}
