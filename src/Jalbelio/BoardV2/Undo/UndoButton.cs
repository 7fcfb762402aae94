namespace Jalbelio.BoardV2.Undo
{
    /// <summary>
    /// The in-game undo button of a board (prefab UndoButton/UndoButton, wired to OnClick): it
    /// asks the board to undo the last move while the input blocker lets Undo through. Taps are
    /// throttled so one press sends one undo.
    /// </summary>
    public class UndoButton : SolitaireBoardGOComponent
    {
        private ThrottleCallback clickAction;

        public float throttleTime = 0.15f;

        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;
            clickAction = new ThrottleCallback(() =>
            {
                if (myBoard != null && myBoard.managers.inputBlocker.CanClick(InputBlocker.BlockedComponent.Undo))
                {
                    myBoard.ProcessMovePayload(UndoMovePayload.Undo());
                }
            }, "UndoButton");
            clickAction.throttleTime = throttleTime;
        }

        public void OnClick()
        {
            if (clickAction != null)
            {
                clickAction.Trigger();
            }
        }
    }
}
