namespace BestHTTP
{
    // A retry is possible only when there is no data received from the server.
    internal enum RetryCauses
    {
        /// <summary>
        /// Don't retry for future requests until the connection's resetted to None.
        /// </summary>
        None,

        /// <summary>
        /// While sending or receiving data, reconnect is needed. This rule controlled via HTTPRequest.DisableRetry on request level.
        /// </summary>
        Reconnect,

        /// <summary>
        /// The client has to authenticate itself.
        /// </summary>
        Authenticate,

        /// <summary>
        /// A proxy requires authentication.
        /// </summary>
        ProxyAuthenticate,
    }
}
