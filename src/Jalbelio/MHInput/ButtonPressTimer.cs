using UnityEngine;

namespace Jalbelio.MHInput
{
    /// <summary>
    /// Times one button from press to release and reports the release as a short press or a long
    /// click. Releases closer together than the throttle time are dropped.
    /// </summary>
    public class ButtonPressTimer
    {
        public delegate void OnButtonEvent(ButtonState buttonState, string actionName);

        private readonly string actionName;
        private readonly OnButtonEvent callback;
        private float pressTime = -1f;
        private float lastEventTime = float.MinValue;

        public ButtonPressTimer(string actionName, OnButtonEvent callback)
        {
            this.actionName = actionName;
            this.callback = callback;
        }

        public void Pressed()
        {
            pressTime = Time.time;
        }

        /// <summary>
        /// A press held for minLongClickTime or more is a long click; a shorter one, a tap within
        /// maxTapTime included, is a release.
        /// </summary>
        public void Released(float maxTapTime, float minLongClickTime, float throttleTime)
        {
            if (pressTime < 0f)
            {
                return;
            }
            float now = Time.time;
            float heldTime = now - pressTime;
            pressTime = -1f;

            if (now - lastEventTime < throttleTime)
            {
                return;
            }
            lastEventTime = now;

            ButtonState state = heldTime >= minLongClickTime ? ButtonState.OnLongClick : ButtonState.OnRelease;
            callback(state, actionName);
        }
    }
}
