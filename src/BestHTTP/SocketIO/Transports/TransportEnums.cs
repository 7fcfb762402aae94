namespace BestHTTP.SocketIO.Transports
{
    /// <summary>
    /// Distinct from BestHTTP.SignalR.TransportTypes. A file that imports both namespaces must
    /// qualify the name.
    /// </summary>
    public enum TransportTypes
    {
        /// <summary>
        /// Transport will try to connect via long-polling.
        /// </summary>
        Polling,

        /// <summary>
        /// Transport will try to connect via WebSocket.
        /// </summary>
        WebSocket
    }

    /// <summary>
    /// The order runs from Connecting to Closed. Paused is last, so its value does not fall between
    /// Opening and Open.
    /// </summary>
    public enum TransportStates
    {
        /// <summary>
        /// The TransportBase created, but first Open called yet.
        /// </summary>
        Connecting,

        /// <summary>
        /// Opening the transport.
        /// </summary>
        Opening,

        /// <summary>
        /// Open and Closed have no summaries. Their values are 2 and 3.
        /// </summary>
        Open,

        Closed,

        /// <summary>
        /// Paused while upgrading
        /// </summary>
        Paused
    }
}
