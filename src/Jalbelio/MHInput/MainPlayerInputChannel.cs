/*
 * Player input events published by the dashboard controllers. Each nested class derives from
 * MainPlayerInputChannel, so a listener subscribes by concrete type. Each class only stores its
 * constructor arguments.
 */
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.MHInput
{
    /// <summary>
    /// The player's input events, published on a dashboard controller's own bus.
    /// </summary>
    public class MainPlayerInputChannel : GameEvent
    {
        public class Move : MainPlayerInputChannel
        {
            public MoveDirection direction;

            public Move(MoveDirection direction)
            {
                this.direction = direction;
            }
        }

        public class Swipe : MainPlayerInputChannel
        {
            public MoveDirection direction;

            public Swipe(MoveDirection direction)
            {
                this.direction = direction;
            }
        }

        public class Drag : MainPlayerInputChannel
        {
            public Vector2 delta;
            public Vector2 normalizedDelta;

            public Drag(Vector2 delta, Vector2 normalizedDelta)
            {
                this.delta = delta;
                this.normalizedDelta = normalizedDelta;
            }
        }

        public class Submit : MainPlayerInputChannel
        {
            /// <summary>
            /// Tells whether the button was let go after a short press or held past the long-click
            /// time.
            /// </summary>
            public ButtonState buttonState;
            public string actionName;

            public Submit(ButtonState buttonState, string actionName)
            {
                this.buttonState = buttonState;
                this.actionName = actionName;
            }
        }

        /// <summary>
        /// Carries no data; the event type alone is the message.
        /// </summary>
        public class Cancel : MainPlayerInputChannel
        {
        }

        /// <summary>
        /// Has the same fields as Submit but is a separate type, so subscribing to one does not
        /// receive the other.
        /// </summary>
        public class Button : MainPlayerInputChannel
        {
            public ButtonState buttonState;
            public string actionName;

            public Button(ButtonState buttonState, string actionName)
            {
                this.buttonState = buttonState;
                this.actionName = actionName;
            }
        }
    }
}
