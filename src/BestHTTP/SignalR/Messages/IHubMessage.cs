using System;

namespace BestHTTP.SignalR.Messages
{
    /// <summary>
    /// Only a getter is declared, so through this interface the id can be read but not changed.
    /// </summary>
    public interface IHubMessage
    {
        /// <summary>
        /// A number that can be used to uniquely identify the message.
        /// </summary>
        UInt64 InvocationId { get; }
    }
}
