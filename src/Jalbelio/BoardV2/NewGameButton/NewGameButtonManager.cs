/*
 * Decides when a board should offer the new-game button. It publishes EnableNewGameButton on the
 * board's bus once per game, after at least two draw-deck resets or once the draw and discard
 * piles are both empty. It hooks into each move through AttachListeners, counting resets in the
 * valid-move callback and checking both conditions when processing finishes. An auto-win publishes
 * a disabling event instead, and Reset clears the one-shot flag and the counter for a new game.
 */
using Jalbelio.BoardV2.Hint;
using Jalbelio.Events;

namespace Jalbelio.BoardV2.NewGameButton {
    public class NewGameButtonManager : SolitaireBoardComponent, IMoveCallbackListener {
        
        private bool newGameEventSent = false;
        
        private int deckResetCount = 0;
        private int enableNewGameButtonResetTimes = 2;


        public NewGameButtonManager (SolitaireBoardModel boardModel) : base (boardModel) {
			myBoard.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
		}

        protected override void CustomRelease() {
			EventBus.Instance.RemoveAllListeners(this);
		}

        public void AttachListeners (MovePayload movePayload) {
            // No callbacks are attached before the game starts or after the event was sent, so
            // those moves are never counted.
            if (!GameKlondikeBase.Instance.gameStarted) { return; }

            if (newGameEventSent) { return; }
			movePayload.validCallback += AtValidMove;
			movePayload.processingFinished += AtProcessingFinished;
        }

        private void AtValidMove(MovePayload movePayload) {
            if (movePayload is Hint.Hint) { return; }
            // Undone resets subtract. For example, reset, reset, then undo leaves the count at 1,
            // below the threshold of 2.
            if (movePayload.moveCardType == MovePayload.Type.DrawDeckReset && movePayload.moveCardSource != MovePayload.Source.Undo) { deckResetCount++; }
            if (movePayload.moveCardType == MovePayload.Type.DrawDeckReset && movePayload.moveCardSource == MovePayload.Source.Undo) { deckResetCount--; }
        }

        void AtProcessingFinished(MovePayload movePayload) {
            // Only valid card moves trigger the check.
            if (movePayload.isValid && movePayload.IsCardMove()) {
                CheckNewGameButtonConditions();
            }
        }

        private void CheckNewGameButtonConditions() {
            if (deckResetCount >= enableNewGameButtonResetTimes) {
                SendNewGameEvent();
            }

            // This condition can fire with fewer than two resets. Both conditions call
            // SendNewGameEvent, and its flag keeps the publish to once.
            if (myBoard.boardController.boardState.GetDrawPile().Count == 0 && myBoard.boardController.boardState.GetDiscardPile().Count == 0) {
                SendNewGameEvent();
            }
        }

        private void SendNewGameEvent() {
            if (newGameEventSent) { return; }
            myBoard.myBus.Publish(new BoardChannel.EnableNewGameButton());
            newGameEventSent = true;
        }

        private void AtAutoWin(BoardChannel.AutoWin e) {
            myBoard.myBus.Publish(new BoardChannel.EnableNewGameButton(false));
        }

        public void Reset() {
            // Without this, a flag left set from the last game would block AttachListeners for the
            // whole next game.
            newGameEventSent = false;
            deckResetCount = 0;
        }
    }
}
