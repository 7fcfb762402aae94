/*
 * Tracks which cards of one board are being dragged, so subclasses can report whether a drag is in
 * progress. Subclasses add a card with WatchDraggedCard when they handle a drag start and remove
 * it with UnwatchDraggedCard when it ends. IsDragging stays true until every watched card has been
 * removed.
 */
namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Base for all types of dragging on boardv2.
    /// Defines a monitor for dragged cards.
    /// </summary>
    public abstract class BoardDragHandler : SolitaireBoardComponent
    {
        /// <summary>
        /// Holds each watched card at most once; a non-empty list is what makes IsDragging true.
        /// </summary>
        private System.Collections.Generic.List<Card> draggedCards;


        public BoardDragHandler(SolitaireBoardModel boardModel) : base(boardModel)
        {
            draggedCards = new System.Collections.Generic.List<Card>();
        }

        protected abstract void HandleDragStart(MovePayload movePayload);
        protected abstract void HandleDragEnd(MovePayload movePayload);

        public bool IsDragging
        {
            get { return draggedCards.Count != 0; }
        }

        protected void WatchDraggedCard(Card c)
        {
            // Refuses cards whose board is not this handler's board, so the list only ever holds
            // cards from myBoard; a null card fails here on the member access.
            if (c.myBoard != myBoard)
            {
                throw new UnityEngine.UnityException("DragHandler receiver card from another board!");
            }

            if (!draggedCards.Contains(c))
            {
                draggedCards.Add(c);
            }
        }

        protected void UnwatchDraggedCard(Card c)
        {
            if (c.myBoard != myBoard)
            {
                throw new UnityEngine.UnityException("DragHandler receiver card from another board!");
            }

            // Removing a card that was never watched does nothing.
            if (draggedCards.Contains(c))
            {
                draggedCards.Remove(c);
            }
        }
    }
}
