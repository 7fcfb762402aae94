using System.Collections.Generic;

namespace BestHTTP.SocketIO.JsonEncoders
{
    /// <summary>
    /// Abstract interface for easier custom deserialization.
    /// </summary>
    public interface IJsonEncoder
    {
        /// <summary>
        /// Works on lists in both directions, unlike the SignalR IJsonEncoder of the same name,
        /// which decodes to a dictionary.
        /// </summary>
        List<object> Decode(string json);

        string Encode(List<object> obj);
    }
}
