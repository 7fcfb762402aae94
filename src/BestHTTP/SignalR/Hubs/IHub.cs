/*
 * Contract for a hub bound to a settable connection. It sends client messages, checks whether a
 * message id was sent, handles incoming method calls and server messages, and closes.
 */
using System;

using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR.Hubs
{
    public interface IHub
    {
        Connection Connection { get; set; }

        bool Call(ClientMessage msg);

        bool HasSentMessageId(UInt64 id);

        void Close();

        void OnMethod(MethodCallMessage msg);
        void OnMessage(IServerMessage msg);
    }
}
