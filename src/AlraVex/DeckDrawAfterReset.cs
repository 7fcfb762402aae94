using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
    /// <summary>
    /// After a deck reset has brought the discard back into the draw pile, lays the draw pile's
    /// card views out again so the stock shows as one stack with its top card ready to draw.
    /// </summary>
    public class DeckDrawAfterReset : LanmeLia
    {
        private SolitaireBoardKlondikeVM boardViewModel;

        public void AttachBoard(SolitaireBoardKlondikeVM boardViewModel)
        {
            if (this.boardViewModel != null)
            {
                this.boardViewModel.getModel().myBus.RemoveAllListeners(this);
            }
            this.boardViewModel = boardViewModel;
            boardViewModel.getModel().myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtCardsReachedDestination);
        }

        private void AtCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            SolitaireBoardModel board = boardViewModel.getModel();
            if (e.pileFrom != board.pileDiscard || e.pileTo != board.pileDraw)
            {
                return;
            }
            CardPileViewModel drawView;
            if (boardViewModel.pileModelToViewModel.TryGetValue(board.pileDraw, out drawView))
            {
                drawView.ForceArrangeCards();
            }
        }

        void OnDestroy()
        {
            if (boardViewModel != null && boardViewModel.getModel() != null)
            {
                boardViewModel.getModel().myBus.RemoveAllListeners(this);
            }
        }
    }
}
