/*
 * Turns a hint-button press into a hint that is run through the board, wrapped in a
 * ThrottleCallback. A HintActionEventValid event is published only when the board reports the hint
 * as valid.
 */
namespace Jalbelio.BoardV2.Hint
{
    public class HintButton : SolitaireBoardGOComponent
    {
        private ThrottleCallback buttonClickAction;

        public float throttleTime = 2f;

        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;
            this.buttonClickAction = new ThrottleCallback(() =>
            {
                Hint hint = myBoard.managers.hintManager.strategy.GetAvailableHint();

                // Shoudn't happen, but let's prevent it visually
                if (hint == null)
                    return;

                bool wasValid = myBoard.ProcessMovePayload(hint);

                if (wasValid)
                {
                    myBoard.myBus.Publish(new BoardChannel.HintActionEventValid());
                }
            });
            // The float is copied once at Init, so changing throttleTime later doesn't affect the
            // throttle.
            this.buttonClickAction.throttleTime = throttleTime;
        }

        public void OnClick()
        {
            this.buttonClickAction.Trigger();
        }
    }
}
