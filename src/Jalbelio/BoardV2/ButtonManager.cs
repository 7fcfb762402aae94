using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;

namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Class for managing the lock and unlocking of the buttons found in buttons dictionary
    /// </summary>
    public class ButtonManager : SolitaireBoardGOComponent
    {
        /// <summary>
        /// Each blocked component maps to at most one button. AddButton throws on a duplicate.
        /// </summary>
        private Dictionary<InputBlocker.BlockedComponent, GameObject> buttons = new Dictionary<InputBlocker.BlockedComponent, GameObject>();
        void Start()
        {
            // The base Start is not virtual here, so it is called explicitly.
            base.Start();
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            RemoveGeneralListeners();
        }

        /// <summary>
        /// Subscribes to inputBlocker changes. The subscription is removed only in
        /// AtTheGameHasFinished, so destroying this object before that leaves the handler attached.
        /// </summary>
        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;
            myBoard.managers.inputBlocker.OnComponentStatusChanged += OnComponentStatusChanged;
            // Locks only buttons already registered. Buttons added after Init take whatever state
            // the blocker reports next.
            DisableAllButtons();
            myBoard.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            myBoard.myBus.AddListener<BoardChannel.PlayerSentAllCards>(this, AtPlayerSentAllCards);
        }

        /// <summary>
        /// Adds a new button to the button dictionary
        /// </summary>
        /// <param name="comp">BlockedComponent type</param>
        /// <param name="button">Button to add</param>
        public void AddButton(InputBlocker.BlockedComponent comp, GameObject button)
        {
            if (buttons.ContainsKey(comp))
            {
                throw new UnityException(comp.ToString() + " already added to button manager!");
            }
            buttons.Add(comp, button);
        }

        /// <summary>
        /// Adds more buttons via a dictionary.
        /// <para/>Uses AddButton for each entry in the dictionary, so it throws exceptions
        /// </summary>
        /// <param name="buttons"></param>
        public void AddButtons(Dictionary<InputBlocker.BlockedComponent, GameObject> buttons)
        {
            foreach (var keypair in buttons)
            {
                AddButton(keypair.Key, keypair.Value);
            }
        }

        /// <summary>
        /// Changes a button to a certain state.
        /// </summary>
        /// <param name="button">GO of type button to change state to</param>
        /// <param name="state">State to change to</param>
        private void SetButtonState(GameObject button, InputBlocker.State state)
        {
            if (button == null) { return; }
            switch (state)
            {
                case InputBlocker.State.Locked:
                    SetButtonState(button.GetComponent<Button>(), false, false);
                    break;
                case InputBlocker.State.Unclickable:
                    SetButtonState(button.GetComponent<Button>(), true, false);
                    break;
                case InputBlocker.State.Unlocked:
                    SetButtonState(button.GetComponent<Button>(), true, true);
                    break;
            }
        }

        /// <summary>
        /// Changes a button to a certain state.
        /// </summary>
        /// <param name="button">Button to change state to</param>
        /// <param name="interactable">Interactable state of button</param>
        /// <param name="canClick">CanClick state of special button</param>
        private void SetButtonState(Button button, bool interactable, bool canClick)
        {
            if (button == null) { return; }
            try
            {
                button.interactable = interactable;
                // Exact type check: subclasses of TransitionInheritButton do not get canClick set.
                if (button.GetType() == typeof(TransitionInheritButton))
                {
                    ((TransitionInheritButton)button).canClick = canClick;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("MenuBar single player. Enable button " + button.name + " failed! " + e.Message);
            }
        }

        /// <summary>
        /// Updates the state of a button in the dictionary if it exists
        /// </summary>
        /// <param name="component">Block component type (name) of a button found in the button dictionary</param>
        /// <param name="newState">State to change to</param>
        private void OnComponentStatusChanged(InputBlocker.BlockedComponent component, InputBlocker.State newState)
        {
            if (buttons != null && buttons.ContainsKey(component))
            {
                SetButtonState(buttons[component], newState);
            }
        }

        /// <summary>
        /// Loops through the buttons dictionary and unlocks all items
        /// </summary>
        public void EnableAllButtons()
        {
            if (buttons != null)
            {
                foreach (InputBlocker.BlockedComponent component in buttons.Keys)
                {
                    // Locks and unlocks are issued with this object as owner, so the InputBlocker
                    // can track who holds each lock.
                    myBoard.managers.inputBlocker.UnlockItem(component, this);
                }
            }
        }
        /// <summary>
        /// Loops through the buttons dictionary and locks all items
        /// </summary>
        public void DisableAllButtons()
        {
            if (buttons != null)
            {
                foreach (InputBlocker.BlockedComponent component in buttons.Keys)
                {
                    myBoard.managers.inputBlocker.LockItem(component, this);
                }
            }
        }

        private void AtStartGame(GameChannel.StartGame startGameEvent)
        {
            EnableAllButtons();
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            DisableAllButtons();
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            DisableAllButtons();
        }

        private void AtPlayerSentAllCards(BoardChannel.PlayerSentAllCards e)
        {
            DisableAllButtons();
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            // Board listeners are removed here on finish, but the global EventBus listeners stay
            // until OnDestroy.
            if (myBoard != null) { myBoard.managers.inputBlocker.OnComponentStatusChanged -= OnComponentStatusChanged; }
            RemoveBoardListeners();
        }

        private void RemoveGeneralListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void RemoveBoardListeners()
        {
            if (myBoard != null && myBoard.myBus != null) { myBoard.myBus.RemoveAllListeners(this); }
        }
    }
}
