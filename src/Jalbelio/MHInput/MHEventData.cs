/*
 * Event data and handler interfaces that carry swipes and named button presses through Unity's
 * EventSystem. MHExecuteEvents holds the functions that ExecuteEvents.Execute uses to call OnSwipe
 * or OnButton on a target's handler.
 */
using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
    public class SwipeEventData : BaseEventData
    {
        public MoveDirection direction;

        public SwipeEventData(EventSystem eventSystem, MoveDirection direction) : base(eventSystem)
        {
            this.direction = direction;
        }
    }

    public class ButtonEventData : BaseEventData
    {
        public ButtonState buttonState;
        public string actionName;

        public ButtonEventData(EventSystem eventSystem, ButtonState buttonState, string actionName) : base(eventSystem)
        {
            this.buttonState = buttonState;
            this.actionName = actionName;
        }
    }

    public interface ISwipeHandler : IEventSystemHandler
    {
        void OnSwipe(SwipeEventData eventData);
    }

    public interface IButtonHandler : IEventSystemHandler
    {
        void OnButton(ButtonEventData eventData);
    }

    /// <summary>
    /// The ExecuteEvents functions for the swipe and button handlers.
    /// </summary>
    public static class MHExecuteEvents
    {
        /// <summary>
        /// The cast requires the data passed with this function to be a SwipeEventData (and
        /// ButtonEventData for buttonHandler); any other type throws InvalidCastException.
        /// </summary>
        public static readonly ExecuteEvents.EventFunction<ISwipeHandler> swipeHandler = (handler, eventData) => handler.OnSwipe((SwipeEventData)eventData);
        public static readonly ExecuteEvents.EventFunction<IButtonHandler> buttonHandler = (handler, eventData) => handler.OnButton((ButtonEventData)eventData);
    }
}
