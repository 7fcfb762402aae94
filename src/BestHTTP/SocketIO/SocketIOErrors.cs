namespace BestHTTP.SocketIO
{
    /// <summary>
    /// Values are implicit from declaration order, 0 to 6. Inserting a member shifts every later
    /// value.
    /// </summary>
    public enum SocketIOErrors
    {
        /// <summary>
        /// Client did not specify a transport.
        /// </summary>
        UnknownTransport,

        /// <summary>
        /// Client specified an invalid session id (sid).
        /// </summary>
        UnknownSid,

        /// <summary>
        /// Client tried to set a session's query.
        /// </summary>
        BadHandshakeMethod,

        /// <summary>
        /// Bad request
        /// </summary>
        BadRequest,

        /// <summary>
        /// An internal error occured.
        /// </summary>
        Internal,

        /// <summary>
        /// A custom message has been supplied in the second action parameter.
        /// </summary>
        User,

        /// <summary>
        /// Custom error type.
        /// </summary>
        Custom
    }
}
