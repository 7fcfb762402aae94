namespace BestHTTP
{
    /// <summary>
    /// Defines a protocol that can send/receive bytes through a connection, maintained by the HTTPProtocolFactory.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// This is true when there is no obstacles to recycle the protocol.
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// Called durign the ProtocolEventHelper work.
        /// </summary>
        void HandleEvents();
    }
}
