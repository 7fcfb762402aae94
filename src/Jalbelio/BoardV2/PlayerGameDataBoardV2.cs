using Jalbelio.Events;

namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Per-round data of one player's board: score, cards sent to the foundations (and sent there
    /// before any opponent), the stuck state, the AI level modifier of the round and the deck
    /// resets since the last foundation move. The BoardV2 counterpart of AlraVex.PlayerGameData.
    /// </summary>
    public class PlayerGameDataBoardV2 : SolitaireBoardComponent, IMoveCallbackListener
    {
        public delegate void ScoreUpdated(long score);

        /// <summary>
        /// Raised on every change of Score, with the new score.
        /// </summary>
        public event ScoreUpdated OnScoreUpdated;

        private long score;
        private bool isStuck;
        private MovePayload lastCardSentMove;

        public int CardsSent { get; set; }
        public int CardsSentFirst { get; set; }
        public int TemporaryModifier { get; private set; }
        public int deckResetCountSinceLastFoundationMove;

        public PlayerGameDataBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {
        }

        public long Score
        {
            get { return score; }
            set
            {
                if (score != value)
                {
                    score = value;
                    if (OnScoreUpdated != null)
                    {
                        OnScoreUpdated(score);
                    }
                }
            }
        }

        /// <summary>
        /// Becoming stuck tells the end-of-game manager through the board's bus; leaving the stuck
        /// state (a narrow-loss purchase) is silent.
        /// </summary>
        public bool IsStuck
        {
            get { return isStuck; }
            set
            {
                if (isStuck == value)
                {
                    return;
                }
                isStuck = value;
                if (isStuck && myBoard != null)
                {
                    myBoard.myBus.Publish(new BoardChannel.UserGotStuck(myBoard.player));
                }
            }
        }

        public void SetLevelTemporaryModifier(int modifier)
        {
            TemporaryModifier = modifier;
        }

        public void AttachListeners(MovePayload movePayload)
        {
            // A hint only shows a move: it sends no card and resets no deck.
            if (movePayload.moveCardSource == MovePayload.Source.Hint)
            {
                return;
            }
            movePayload.validCallback += AtValidMove;
            movePayload.animationFinished += AtAnimationFinished;
        }

        /// <summary>
        /// Counts the playing cards that reach a foundation and takes back those that leave one
        /// (an undo), so CardsSent is the number of playing cards on the foundations.
        /// </summary>
        private void AtValidMove(MovePayload movePayload)
        {
            if (movePayload.moveCardType == MovePayload.Type.DrawDeckReset)
            {
                if (movePayload.moveCardSource != MovePayload.Source.Undo)
                {
                    deckResetCountSinceLastFoundationMove++;
                }
                else if (deckResetCountSinceLastFoundationMove > 0)
                {
                    deckResetCountSinceLastFoundationMove--;
                }
                return;
            }
            if (movePayload.IsCardFaceChange() || movePayload.cards == null || movePayload.source == null || movePayload.destination == null)
            {
                return;
            }

            bool toFoundation = movePayload.destination.type == Pile.Type.Foundation;
            bool fromFoundation = movePayload.source.type == Pile.Type.Foundation;
            if (toFoundation == fromFoundation)
            {
                return;
            }

            int playingCards = 0;
            foreach (Card card in movePayload.cards)
            {
                if (card.AsPlayingCard != null)
                {
                    playingCards++;
                }
            }

            if (toFoundation)
            {
                CardsSent += playingCards;
                deckResetCountSinceLastFoundationMove = 0;
                if (playingCards > 0 && CardsSent == myBoard.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count)
                {
                    lastCardSentMove = movePayload;
                }
            }
            else
            {
                CardsSent -= playingCards;
            }
        }

        /// <summary>
        /// Once the move that sent the last playing card has landed, and no undo took one back, the
        /// player has sent all cards: the one place both games' boards publish it.
        /// </summary>
        private void AtAnimationFinished(MovePayload movePayload)
        {
            if (movePayload != lastCardSentMove)
            {
                return;
            }
            lastCardSentMove = null;
            if (CardsSent == myBoard.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count)
            {
                myBoard.myBus.Publish(new BoardChannel.PlayerSentAllCards(myBoard.player));
            }
        }

        protected override void CustomRelease()
        {
            lastCardSentMove = null;
            OnScoreUpdated = null;
        }
    }
}
