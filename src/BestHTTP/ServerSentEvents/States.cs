namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// Current state of a EventSource object.
    /// </summary>
    public enum States
    {
        /// <summary>
        /// Initial is the default value; Retrying sits between Open and Closing in the lifecycle.
        /// </summary>
        Initial,
        Connecting,
        Open,
        Retrying,
        Closing,
        Closed
    }
}
