using System;
using Jalbelio.Events;

/// <summary>
/// Asks for a blocker with a retry button after a server step failed; retry runs the step again.
/// </summary>
public class RetryBlockerChannel : GameEvent
{
    public class ShowRetryBlocker : RetryBlockerChannel
    {
        public Action retry;
        public bool showConnectYourAccountBtn;

        public ShowRetryBlocker(Action retry, bool showConnectYourAccountBtn = false)
        {
            this.retry = retry;
            this.showConnectYourAccountBtn = showConnectYourAccountBtn;
        }
    }
}
