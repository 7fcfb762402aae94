/*
 * A pointer-click undo control for a board bus, with an optional child named ArrowImage whose
 * sprite switches between undoActive and undoInactive. AttachToBoardBus finds the Button and the
 * arrow image, subscribes to UndoButtonChangeState when listenToStateChangedEvent is set, and
 * creates the throttled click publisher; in that mode it also starts inactive. Game stop clears
 * the click publisher and all listeners, after which clicks do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

namespace UndoPowerUp
{
    public class UndoTouchInput : LanmeLia, IPointerClickHandler, IUndoButton
    {
        public Sprite undoActive;
        public Sprite undoInactive;

        private Image ArrowImage;
        private Button button;
        private ThrottleCallback clickEvent;
        private IEventBus boardBus;

        /// <summary>
        /// When false, board state events are ignored, and interactivity is left to SetInteractable
        /// or whatever sets the Button directly.
        /// </summary>
        public bool listenToStateChangedEvent = true;
        /// <summary>
        /// Cleared by SetInteractable(false); state events then leave interactable alone and clicks
        /// are ignored.
        /// </summary>
        private bool backButtonEnabledDuringTutorial = true;

        public void AttachToBoardBus(IEventBus bus)
        {
            boardBus = bus;

            // The components are looked up here rather than in Start, so this must run before any
            // state event or click is handled.
            button = gameObject.GetComponent<Button>();
            Transform arrowImageTransform = gameObject.transform.Find("ArrowImage");
            if (arrowImageTransform != null)
            {
                ArrowImage = gameObject.transform.Find("ArrowImage").GetComponent<Image>();
            }
            AddListeners();

            // The throttle is created only here; a click before AttachToBoardBus finds it null and
            // is ignored.
            clickEvent = new ThrottleCallback(() =>
            {
                Log("UndoTouch", "UndoActionEvent");
                boardBus.Publish(new BoardChannel.UndoActionEvent(true));
            }, "UndoTouchInput");
            clickEvent.throttleTime = 0.15f;

            if (listenToStateChangedEvent)
            {
                AtChangedState(new BoardChannel.UndoButtonChangeState(false));
            }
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
            if (listenToStateChangedEvent)
            {
                boardBus.AddListener<BoardChannel.UndoButtonChangeState>(this, AtChangedState);
            }
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        }

        public void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            try
            {
                clickEvent = null;
                EventBus.Instance.RemoveAllListeners(this);
                if(boardBus != null)
                {
                    boardBus.RemoveAllListeners(this);
                    boardBus = null;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void AtChangedState(BoardChannel.UndoButtonChangeState e)
        {
            if(backButtonEnabledDuringTutorial)
            {
                button.interactable = e.shouldBeActive;
            }

            if (ArrowImage != null)
            {
                // The arrow sprite follows the state even when SetInteractable has locked the
                // button.
                ArrowImage.sprite = e.shouldBeActive ? undoActive : undoInactive;
            }
        }

        public void OnPointerClick(PointerEventData data)
        {
            // A click needs the throttle, no lock, and either no Button or an interactable one.
            if (clickEvent != null && backButtonEnabledDuringTutorial && (button == null || button.interactable))
            {
                clickEvent.Trigger();
            }
        }
    }
}
