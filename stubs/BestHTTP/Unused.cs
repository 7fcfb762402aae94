// Stand-in for the BestHTTP plug-in's types that only the delegate and interface declarations in
// src/BestHTTP name (SignalR, Server-Sent Events, WebSocket, connections). The game calls none of
// their members, so they are declared and hold nothing.
namespace BestHTTP
{
    internal abstract class ConnectionBase { }
}

namespace BestHTTP.ServerSentEvents
{
    public class EventSource { }
    public sealed class Message { }
}

namespace BestHTTP.SignalR
{
    public sealed class Connection { }
}

namespace BestHTTP.SignalR.Authentication
{
    public interface IAuthenticationProvider { }
}

namespace BestHTTP.SignalR.Messages
{
    public struct ClientMessage { }
    public sealed class MethodCallMessage { }
    public sealed class ResultMessage { }
    public sealed class FailureMessage { }
    public sealed class ProgressMessage { }
}

namespace BestHTTP.SignalR.Hubs
{
    public class Hub { }
}

namespace BestHTTP.SignalR.Transports
{
    public enum TransportStates { Initial, Connecting, Reconnecting, Starting, Started, Closing, Closed }
    public abstract class TransportBase { }
}

namespace BestHTTP.WebSocket
{
    public sealed class WebSocket { }
    public sealed class WebSocketResponse { }
}

namespace BestHTTP.WebSocket.Frames
{
    public sealed class WebSocketFrame { }
    public sealed class WebSocketFrameReader { }
}
