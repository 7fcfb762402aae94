namespace BestHTTP
{
    /// <summary>
    /// Supported protocols.
    /// </summary>
    public enum SupportedProtocols
    {
        /// <summary>
        /// Unknown is 0, so it is the default value before a protocol has been chosen.
        /// </summary>
        Unknown,
        HTTP,
        WebSocket,
        ServerSentEvents,
    }
}
