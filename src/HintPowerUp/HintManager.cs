/*
 * Keeps the hint button's state in step with the board and answers hint requests. The constructor
 * subscribes to board-bus and global events. After StartGame, each move arrival, card flip and
 * deck reset (or its undo) calls CheckHintState, which asks the HintStrategy for a hint and
 * publishes Lighted or Disabled. A send-to-foundation animation forces the state to Off and
 * suppresses checks until it finishes. AutoWin and BeforeStopGame both clear gameStarted;
 * BeforeStopGame also unsubscribes from both buses and drops the board bus.
 */
using Jalbelio.Events;
using Jalbelio.Base;
using UnityEngine;

namespace HintPowerUp
{
    public class HintManager : BelriLin
    {
        private IEventBus solitaireBoardBus;
        private HintStrategy hintStrategy;
        /// <summary>
        /// Set by StartGame and cleared by AutoWin or BeforeStopGame. While it is false, the board
        /// event handlers return without checking.
        /// </summary>
        private bool gameStarted;
        /// <summary>
        /// True from the start to the finish of a send-to-foundation animation; CheckHintState
        /// returns early while it is set.
        /// </summary>
        private bool shouldIgnoreHintState;

        public HintManager(IEventBus bus, HintStrategy requestedStrategy)
        {
            solitaireBoardBus = bus;
            hintStrategy = requestedStrategy;

            Init();
        }

        public void Init()
        {
            solitaireBoardBus.AddListener<BoardChannel.HintActionEvent>(this, AtHintAction);
            solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
            solitaireBoardBus.AddListener<BoardChannel.AfterCardTurnFace>(this, AtAfterCardTurnFace);
            solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
            solitaireBoardBus.AddListener<BoardChannel.UndoDeckReset>(this, AtUndoDeckReset);

            solitaireBoardBus.AddListener<BoardChannel.SendToFoundationAnimationStarted>(this, AtSendToFoundationAnimationStarted);
            solitaireBoardBus.AddListener<BoardChannel.SendToFoundationAnimationFinished>(this, AtSendToFoundationAnimationFinished);
            solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);

            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtEndGame);
        }

        public void AtStartGame(GameChannel.StartGame e)
        {
            gameStarted = true;
            CheckHintState();
        }

        void AtEndGame(GameChannel.BeforeStopGame e)
        {
            // This has to be the last callback from a game
            gameStarted = false;

            // Once these listeners are removed, no later StartGame or board event reaches this
            // manager.
            EventBus.Instance.RemoveAllListeners(this);

            if (solitaireBoardBus != null)
            {
                solitaireBoardBus.RemoveAllListeners(this);
                solitaireBoardBus = null;
            }
        }

        public void AtAutoWin(BoardChannel.AutoWin e)
        {
            gameStarted = false;
        }

        public void AtDeckReset(BoardChannel.DeckReset e)
        {
            if (!gameStarted)
            {
                return;
            }

            CheckHintState();
        }

        public void AtUndoDeckReset(BoardChannel.UndoDeckReset e)
        {
            if (!gameStarted)
            {
                return;
            }

            CheckHintState();
        }

        public void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            if (!gameStarted)
            {
                return;
            }
            
            CheckHintState();
        }

        public void AtAfterCardTurnFace(BoardChannel.AfterCardTurnFace e)
        {
            if (!gameStarted)
            {
                return;
            }
            
            CheckHintState();
        }

        public void AtSendToFoundationAnimationStarted(BoardChannel.SendToFoundationAnimationStarted e)
        {
            if (!gameStarted)
            {
                return;
            }
            
            shouldIgnoreHintState = true;
            // Off is published directly instead of through CheckHintState, so the button goes off
            // even when a hint exists.
            solitaireBoardBus.Publish(new BoardChannel.HintStateEvent(HintState.Off));
        }

        public void AtSendToFoundationAnimationFinished(BoardChannel.SendToFoundationAnimationFinished e)
        {
            if (!gameStarted)
            {
                return;
            }
            
            shouldIgnoreHintState = false;
            CheckHintState();
        }

        /// <summary>
        /// Publishes Lighted only for card-move or magic hints; draw and reset hints still exist
        /// but leave the hint button Disabled.
        /// </summary>
        public void CheckHintState()
        {
            if (shouldIgnoreHintState)
            {
                return;
            }
            
            // The strategy is queried on every check, so the published state reflects the board at
            // the moment of the event.
            Hint availableHint = hintStrategy.getAvailableHint();

            bool shouldEnableHint = (availableHint == null ? false : availableHint.GetHintType() != HintType.DrawCard && availableHint.GetHintType() != HintType.ResetDeck);
            HintState state = (shouldEnableHint ? HintState.Lighted : HintState.Disabled);

            // Exception for AI bots, which might still publish the hint state after losing the game
            if (availableHint == null)
            {
                state = HintState.Disabled;
            }

            // The bus is null after BeforeStopGame, so a late check publishes nothing.
            if (solitaireBoardBus != null)
            {
                solitaireBoardBus.Publish(new BoardChannel.HintStateEvent(state));
            }
        }

        /// <summary>
        /// This handler is not gated by gameStarted. It asks the strategy again and requests an
        /// animation for any hint that is not null, including draw and reset hints that leave the
        /// button Disabled.
        /// </summary>
        public void AtHintAction(BoardChannel.HintActionEvent actionEvent)
        {
            Hint availableHint = hintStrategy.getAvailableHint();

            if (availableHint == null)
            {
                Log("AtHintAction No hint available");
                return;
            }

            Log("AtHintAction Request hint animation of type " + availableHint.GetHintType());
            solitaireBoardBus.Publish(new BoardChannel.HintAnimationRequestEvent(availableHint));
        }
    }
}
