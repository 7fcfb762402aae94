/*
 * Drives a Unity Button that requests an undo on a board's event bus. AttachToBoardBus wires it
 * up: it sets the button inactive and subscribes to state changes, game start, auto win and game
 * stop. State changes that arrive before the game starts are only remembered and are applied at
 * StartGame. Auto win or stop disables the button and drops every listener.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

namespace UndoPowerUp
{
    [RequireComponent(typeof(Button))]
    public class UndoButton : LanmeLia, IUndoButton
    {
        protected Button button;
        protected ThrottleCallback clickAction;
        protected IEventBus boardBus;
        private bool gameStarted;
        private bool stateBeforeGameStarted;
        /// <summary>
        /// False once SetInteractable has locked the button; state changes and clicks are then
        /// ignored.
        /// </summary>
        private bool backButtonEnabledDuringTutorial = true;

        void Start()
        {
            base.Start();
            Init();
        }

        /// <summary>
        /// Lazy setup, so the button and throttle exist even if a state change or click comes
        /// before Start runs.
        /// </summary>
        private void Init()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (clickAction == null)
            {
                clickAction = new ThrottleCallback(() =>
                {
                    Log("UndoTouch", "UndoActionEvent");
                    boardBus.Publish(new BoardChannel.UndoActionEvent(true));
                }, "UndoTouchInput");
                // Clicks go through the ThrottleCallback with a throttleTime of 0.15.
                clickAction.throttleTime = 0.15f;
            }
        }

        public void AttachToBoardBus(IEventBus bus)
        {
            boardBus = bus;
            // Starts inactive; before StartGame this only records false as the pending state.
            AtChangedState(new BoardChannel.UndoButtonChangeState(false));
            AddListeners();
        }

        public GameObject GetGameObject()
        { 
            return gameObject;
        }

        public void SetInteractable(bool isInteractable)
        {
            backButtonEnabledDuringTutorial = isInteractable;
            if(button != null)
            {
                button.interactable = isInteractable;
            }
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            boardBus.AddListener<BoardChannel.UndoButtonChangeState>(this, AtChangedState);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            boardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
        }

        private void AtStartGame(GameChannel.StartGame e)
        {
            gameStarted = true;
            // Replays the last state received before the game started, or false if none came.
            AtChangedState(new BoardChannel.UndoButtonChangeState(stateBeforeGameStarted));
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            DisableForRestOfGame();
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            DisableForRestOfGame();
        }

        private void DisableForRestOfGame()
        {
            try
            {
                button.interactable = false;
                if (boardBus == null)
                {
                    Debug.LogError("boardBus is null ");
                }
                else
                {
                    // Listeners come off both buses and the bus and throttle references are
                    // cleared, so the button stays disabled until AttachToBoardBus is called
                    // again.
                    boardBus.RemoveAllListeners(this);
                }
                EventBus.Instance.RemoveAllListeners(this);
                boardBus = null;
                clickAction = null;
                gameStarted = false;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void AtChangedState(BoardChannel.UndoButtonChangeState e)
        {
            // Before StartGame only the latest requested state is kept; for example, false
            // followed by true leaves true to apply at start.
            if (gameStarted == false)
            {
                stateBeforeGameStarted = e.shouldBeActive;
                return;
            }

            Init();
            if (backButtonEnabledDuringTutorial)
            {
                button.interactable = e.shouldBeActive;
            }
        }

        public void OnClick()
        {
            Init();
            if (clickAction != null && backButtonEnabledDuringTutorial)
            {
                clickAction.Trigger();
            }
        }
    }
}
