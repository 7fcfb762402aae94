namespace Jalbelio.BoardV2.TrackingEvents
{
    /// <summary>
    /// Tells the trackers about the board's moves that they follow: the first playing card of the
    /// round that lands on a foundation (BoardV2Channel.FirstCardSentToFoundation on the board's
    /// bus, the FTUE "Send to foundation" event).
    /// </summary>
    public class TrackingEventsManager : SolitaireBoardComponent, IMoveCallbackListener
    {
        private bool firstCardSent;

        public TrackingEventsManager(SolitaireBoardModel boardModel) : base(boardModel)
        {
        }

        public void AttachListeners(MovePayload movePayload)
        {
            if (firstCardSent || movePayload.moveCardSource == MovePayload.Source.Hint || movePayload.moveCardSource == MovePayload.Source.Dealer)
            {
                return;
            }
            movePayload.animationFinished += AtAnimationFinished;
        }

        private void AtAnimationFinished(MovePayload movePayload)
        {
            if (firstCardSent || !movePayload.isValid || !movePayload.IsCardMove() || movePayload.destination == null || movePayload.destination.type != Pile.Type.Foundation)
            {
                return;
            }
            if (movePayload.cards == null || movePayload.cards.Count == 0 || movePayload.cards[0].AsPlayingCard == null)
            {
                return;
            }
            firstCardSent = true;
            myBoard.myBus.Publish(new BoardV2Channel.FirstCardSentToFoundation());
        }

        protected override void CustomRelease()
        {
        }
    }
}
