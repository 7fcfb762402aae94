namespace BestHTTP.SignalR
{
    /// <summary>
    /// Represents the current state of a HubConnection.
    /// </summary>
    public enum ConnectionStates
    {
        /// <summary>
        /// Authenticating and Negotiating come before Connecting; Reconnecting follows a dropped
        /// Connected state.
        /// </summary>
        Initial,
        Authenticating,
        Negotiating,
        Connecting,
        Connected,
        Reconnecting,
        Closed
    }
}
