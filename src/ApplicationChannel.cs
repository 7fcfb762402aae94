/*
 * Declares the application lifecycle events sent over the event bus. Each nested class derives
 * from ApplicationChannel, so a listener can subscribe to one specific event type. Only
 * ApplicationResumed carries data; the others are plain markers.
 */
using Jalbelio.Events;
using UnityEngine;

public class ApplicationChannel : GameEvent 
{
    public class ApplicationPaused : ApplicationChannel 
    {
        public ApplicationPaused() {
            // empty
        }
    }

    public class AfterApplicationPaused : ApplicationChannel
    {
        public AfterApplicationPaused()
        {
            // empty
        }
    }

    public class ApplicationResumed : ApplicationChannel
    {
        /// <summary>
        /// Whole seconds spent paused, set once by the constructor. The debug menu's Force Resume
        /// passes 10 here.
        /// </summary>
        public int secondsPaused { get; private set; }

        public ApplicationResumed(int secondsPaused)
        {
            this.secondsPaused = secondsPaused;
        }
    }

    public class ApplicationFocus : ApplicationChannel
    {
        public ApplicationFocus()
        {
            // empty
        }
    }

    public class ApplicationLoseFocus : ApplicationChannel
    {
        public ApplicationLoseFocus()
        {
            // empty
        }
    }

    public class ApplicationPausedInGame : ApplicationChannel {
        public ApplicationPausedInGame() {
            // empty
        }
    }

    public class ApplicationResumedInGame : ApplicationChannel {
        public ApplicationResumedInGame() {
            // empty
        }
    }

    public class DebugBackButtonPressed : ApplicationChannel
    {
        public DebugBackButtonPressed()
        {
            // empty
        }
    }

    public class ApplicationWillQuit: ApplicationChannel
    {
        public ApplicationWillQuit()
        {
            // empty
        }
    }
}
