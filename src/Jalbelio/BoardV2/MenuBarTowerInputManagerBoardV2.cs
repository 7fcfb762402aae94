/*
 * Keeps the menu bar's magic, undo, reshuffle, give-up and menu buttons in step with the board's
 * input blocker. Game events never toggle buttons directly. They lock or unlock blocker components
 * under an owner key, and the blocker's status-change callback sets each button's interactable
 * state. This object is the owner for game start and stop locks, while a separate object owns the
 * no-face-down-cards locks. Handlers use myBoard without a null check, so Init is expected to run
 * before game events arrive.
 */
using System;
using Jalbelio.BoardV2;
using Jalbelio.Tower;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2
{
    [RequireComponent(typeof(MenuBarTower))]
    [DisallowMultipleComponent]
    public class MenuBarTowerInputManagerBoardV2 : SolitaireBoardGOComponent, IMenuBarTowerInputManager
    {
        protected GameObject magicButton;
        protected GameObject undoButton;
        protected GameObject reshuffleButton;
        protected GameObject giveUpButton;
        protected ExtendedMenuButton menuButton;
        /// <summary>
        /// Lock owner for the face-down-card locks, separate from this object, so those locks are
        /// added and released under their own key.
        /// </summary>
        private object allCardsFaceDownLock = new object();

        // Use this for initialization
        new void Start()
        {
            // Game-level listeners go on the global bus here; board-bus listeners are added in
            // Init.
            base.Start();
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtTheGameStopped);
        }

        void OnDestroy()
        {
            base.OnDestroy();
            RemoveGeneralListeners();
        }

        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;

            myBoard.managers.inputBlocker.OnComponentStatusChanged += OnComponentStatusChanged;

            // Everything, the menu included, starts locked until StartGame unlocks it.
            DisableAllButtons(true);

            myBoard.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            myBoard.myBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
            myBoard.myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);
        }

        public void SetButtons(GameObject magicButton, GameObject undoButton, GameObject reshuffleButton, GameObject giveUpButton, GameObject menuButton)
        {
            this.magicButton = magicButton;
            this.undoButton = undoButton;
            this.reshuffleButton = reshuffleButton;
            this.giveUpButton = giveUpButton;
            // Only the menu button is stored as its ExtendedMenuButton component; the others stay
            // GameObjects.
            this.menuButton = menuButton.GetComponent<ExtendedMenuButton>();


            // The four action buttons start non-interactable; the menu button's state is left
            // unchanged here.
            SetButtonState(magicButton, false);
            SetButtonState(reshuffleButton, false);
            SetButtonState(undoButton, false);
            SetButtonState(giveUpButton, false);
        }

        /// <summary>
        /// Releases only this object's own locks; locks held under allCardsFaceDownLock stay in
        /// place.
        /// </summary>
        public void EnableAllButtons()
        {
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, this);
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Undo, this);
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Reshuffle, this);
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.NewGame, this);
            myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Menu, this);
        }

        /// <summary>
        /// By default the menu button stays usable; passing true locks it too.
        /// </summary>
        public void DisableAllButtons(bool disableMenuButton = false)
        {
            myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Magic, this);
            myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Undo, this);
            myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Reshuffle, this);
            myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.NewGame, this);
            if (disableMenuButton)
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Menu, this);
        }

        /// <summary>
        /// A null GameObject, or one without a Button component, is ignored.
        /// </summary>
        void SetButtonState(GameObject button, bool interactable)
        {
            if (button != null)
            {
                SetButtonState(button.GetComponent<Button>(), interactable);
            }
        }

        void SetButtonState(Button button, bool interactable)
        {
            if (button == null )
            {
                return;
            }
            // Failures are logged and not rethrown, so one broken button does not interrupt the
            // caller.
            try
            {
                button.interactable = interactable;
                var buttonState = button.GetComponent<IButtonInteractableState>();
                if (buttonState != null)
                {
                    buttonState.InteractableStateChanged(interactable);
                }
            }
            catch(Exception e)
            {
                Debug.LogError("MenuBar single player. Enable button " + button.name + " failed! "+ e.Message);
            }
        }

        /// <summary>
        /// Unlocked makes the button interactable, and any other state disables it. NewGame drives
        /// the give-up button.
        /// </summary>
        private void OnComponentStatusChanged(InputBlocker.BlockedComponent component, InputBlocker.State newState)
        {
            switch (component)
            {
                case InputBlocker.BlockedComponent.Magic:
                    {
                        SetButtonState(magicButton, newState == InputBlocker.State.Unlocked);
                        break;
                    }
                case InputBlocker.BlockedComponent.Undo:
                    {
                        SetButtonState(undoButton, newState == InputBlocker.State.Unlocked);
                        break;
                    }
                case InputBlocker.BlockedComponent.Reshuffle:
                    {
                        SetButtonState(reshuffleButton, newState == InputBlocker.State.Unlocked);
                        break;
                    }
                case InputBlocker.BlockedComponent.NewGame:
                    {
                        SetButtonState(giveUpButton, newState == InputBlocker.State.Unlocked);
                        break;
                    }
                case InputBlocker.BlockedComponent.Menu:
                    {
                        SetButtonState(menuButton.gameObject, newState == InputBlocker.State.Unlocked);
                        break;
                    }

            }
        }

        private void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
        {
            // With no face-down cards left, magic, new game and reshuffle are locked. They unlock
            // once face-down cards exist again.
            if (!e.hasFaceDownCards)
            {
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Magic, allCardsFaceDownLock);
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.NewGame, allCardsFaceDownLock);
                myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Reshuffle, allCardsFaceDownLock);
            }
            else
            {
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, allCardsFaceDownLock);
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.NewGame, allCardsFaceDownLock);
                myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Reshuffle, allCardsFaceDownLock);
            }
        }

        private void AtStartGame(GameChannel.StartGame startGameEvent)
        {
            EnableAllButtons();
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            DisableAllButtons(true);
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            DisableAllButtons(true);
        }

        private void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e)
        {
            DisableAllButtons(true);
        }

        private void AtTheGameStopped(GameChannel.StopGame e)
        {
            // The blocker callback and board listeners are dropped when the game stops, while
            // global listeners stay until OnDestroy.
            if (myBoard != null)
            {
                myBoard.managers.inputBlocker.OnComponentStatusChanged -= OnComponentStatusChanged;
            }
            RemoveBoardListeners();
        }

        private void RemoveGeneralListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void RemoveBoardListeners()
        {
            if (myBoard != null && myBoard.myBus != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }
        }
    }
}
