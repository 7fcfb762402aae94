namespace BestHTTP.SignalR
{
    /// <summary>
    /// Each member has an explicit number, so reordering members keeps every existing value. A new
    /// member needs its own unused number.
    /// </summary>
    public enum MessageTypes
    {
        /// <summary>
        /// An empty string message that keeps the connection alive
        /// </summary>
        KeepAlive = 0,
        
        /// <summary>
        /// Has a T value, it's the same as json data in the persistent connection mode
        /// </summary>
        Data = 1,

        /// <summary>
        /// Wraps multiple messages into one package
        /// In 2.0 this is the initialize message that contains information about the Long Poll request timeout
        /// </summary>
        Multiple = 2,

        /// <summary>
        /// The result of a hub method, is has a T Result value.
        /// </summary>
        Result = 3,
        
        /// <summary>
        /// The Error field is populated if an exception is thrown during the hub method execution.
        /// </summary>
        Failure = 4,

        /// <summary>
        /// A hub call.
        /// </summary>
        MethodCall = 5,

        /// <summary>
        /// Progress is the only member without a summary. It takes the next number after
        /// MethodCall.
        /// </summary>
        Progress = 6
    }

    /// <summary>
    /// Values are implicit from declaration order: WebSocket 0, ServerSentEvents 1, LongPoll 2.
    /// Inserting a member shifts the later ones.
    /// </summary>
    public enum TransportTypes
    {
        WebSocket,
        ServerSentEvents,
        LongPoll
    }

    /// <summary>
    /// Stored as a byte. The declaration order 2.0, 2.1, 2.2 gives 0, 1, 2, so numeric comparisons
    /// between versions follow this order. New versions belong at the end.
    /// </summary>
    public enum ProtocolVersions : byte
    {
        /// <summary>
        /// SignalR 2.0 protocol: /signalr/negotiate, /signalr/connect, /signalr/start, /signalr/send, /signalr/ping, /signalr/reconnect, /signalr/abort
        /// </summary>
        Protocol_2_0,

        /// <summary>
        /// SignalR 2.1 protocol: /signalr/negotiate, /signalr/connect, /signalr/start, /signalr/poll, /signalr/send, /signalr/ping, /signalr/reconnect, /signalr/abort
        /// </summary>
        Protocol_2_1,

        /// <summary>
        /// SignalR 2.2 protocol: /signalr/negotiate, /signalr/connect, /signalr/start, /signalr/poll, /signalr/send, /signalr/ping, /signalr/reconnect, /signalr/abort
        /// <para>Protocol 2.2 Specific Changes:</para>
        /// <para>* reconnect request has been added, it must be sent when neither the ms_reconnectErrorReceived or ms_messageReceived values are true and the time specified in the TransportConnectTimeout and KeepAliveData.Timeout values have elapsed in the reconnect window.</para>
        /// <para>* Ping request has been added, it must be sent when the reconnect timer completes or after a random timeout between 0 to 2 seconds when reconnect is successful to determine the next action..</para>
        /// <para>* The client will use the ms_connectRequestSucceeded client state value to determine whether the start request completed before the connect request.</para>
        /// </summary>
        Protocol_2_2
    }

    /// <summary>
    /// The handler gets the request together with its RequestTypes, so it can change only some
    /// kinds of request.
    /// </summary>
    public delegate void OnPrepareRequestDelegate(Connection connection, HTTPRequest req, RequestTypes type);
    public delegate void OnConnectedDelegate(Connection connection);
    public delegate void OnClosedDelegate(Connection connection);
    public delegate void OnErrorDelegate(Connection connection, string error);
    public delegate void OnNonHubMessageDelegate(Connection connection, object data);

    /// <summary>
    /// There is one member for each endpoint named in the ProtocolVersions summaries: negotiate,
    /// connect, start, poll, send, reconnect, abort and ping.
    /// </summary>
    public enum RequestTypes
    {
        Negotiate,
        Connect,
        Start,
        Poll,
        Send,
        Reconnect,
        Abort,
        Ping
    }

    /// <summary>
    /// Both the old and the new state are passed, so a listener can react to one particular
    /// transition.
    /// </summary>
    public delegate void OnStateChanged(Connection connection, ConnectionStates oldState, ConnectionStates newState);
}
