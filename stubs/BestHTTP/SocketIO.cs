// Stand-in for the BestHTTP plug-in's Socket.IO client (SocketManager, SocketOptions, Socket,
// Packet, SocketIOEventTypes): the Engine.IO 3 / Socket.IO 2 text protocol over a WebSocket
// (System.Net.WebSockets.ClientWebSocket), events with acks and reconnection. Callbacks run on the
// frame loop, as the library does. Placeholder hosts (*.example) go to the game-server stand-in
// (GameServer.ServerHost.Resolve). Only the members src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SocketIO.Events;
using GameServer;
using PlatformSupport.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.StandIn;

namespace BestHTTP.SocketIO
{
    public enum SocketIOEventTypes
    {
        Unknown = -1,
        Connect = 0,
        Disconnect = 1,
        Event = 2,
        Ack = 3,
        Error = 4,
        BinaryEvent = 5,
        BinaryAck = 6
    }

    public sealed class SocketOptions
    {
        /// <summary>
        /// Never read: BuildUri always asks for the websocket transport, while the plug-in chooses
        /// its transport from this setting.
        /// </summary>
        public Transports.TransportTypes ConnectWith { get; set; }
        public bool Reconnection { get; set; } = true;
        public int ReconnectionAttempts { get; set; } = int.MaxValue;
        public TimeSpan ReconnectionDelay { get; set; } = TimeSpan.FromMilliseconds(1000);
        public TimeSpan ReconnectionDelayMax { get; set; } = TimeSpan.FromMilliseconds(5000);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMilliseconds(20000);
        public bool AutoConnect { get; set; } = true;
        public ObservableDictionary<string, string> AdditionalQueryParams { get; set; }
    }

    public sealed class Packet
    {
        public SocketIOEventTypes SocketIOEvent { get; private set; }
        public int Id { get; private set; }
        public string EventName { get; private set; }
        public string Payload { get; private set; }

        internal Packet(SocketIOEventTypes type, int id, string eventName, string payload)
        {
            SocketIOEvent = type;
            Id = id;
            EventName = eventName;
            Payload = payload;
        }
    }

    public sealed class Socket
    {
        public SocketManager Manager { get; private set; }
        public string Namespace { get; private set; }
        public bool IsOpen { get; internal set; }

        private readonly Dictionary<string, List<SocketIOCallback>> handlers = new Dictionary<string, List<SocketIOCallback>>();

        internal Socket(string nsp, SocketManager manager)
        {
            Namespace = nsp;
            Manager = manager;
        }

        public void On(string eventName, SocketIOCallback callback)
        {
            if (!handlers.TryGetValue(eventName, out var list))
            {
                handlers[eventName] = list = new List<SocketIOCallback>();
            }
            list.Add(callback);
        }

        public void On(SocketIOEventTypes type, SocketIOCallback callback)
        {
            On(EventName(type), callback);
        }

        public void Off(string eventName)
        {
            handlers.Remove(eventName);
        }

        public void Off(SocketIOEventTypes type)
        {
            Off(EventName(type));
        }

        public Socket Emit(string eventName, params object[] args)
        {
            return Emit(eventName, null, args);
        }

        public Socket Emit(string eventName, SocketIOAckCallback callback, params object[] args)
        {
            var payload = new List<object> { eventName };
            if (args != null) payload.AddRange(args);
            Manager.SendEvent(JsonSerializer.Serialize(payload), callback);
            return this;
        }

        internal void Fire(string eventName, Packet packet, object[] args)
        {
            if (!handlers.TryGetValue(eventName, out var list)) return;
            foreach (var callback in list.ToArray())
            {
                callback(this, packet, args);
            }
        }

        internal static string EventName(SocketIOEventTypes type)
        {
            return type.ToString().ToLowerInvariant();
        }
    }

    public sealed class SocketManager
    {
        private static readonly List<SocketManager> live = new List<SocketManager>();

        public Uri Uri { get; private set; }
        public SocketOptions Options { get; private set; }
        public Socket Socket { get; private set; }
        public int ReconnectAttempts { get; private set; }

        private ClientWebSocket webSocket;
        private CancellationTokenSource cancel;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly Dictionary<int, SocketIOAckCallback> acks = new Dictionary<int, SocketIOAckCallback>();
        private int nextAckId;
        private bool closedByUser;
        private bool opening;
        private float reconnectAt = -1f;
        private Uri target;
        private bool counted;
        private readonly Action update;

        static SocketManager()
        {
            Engine.ResetHooks += () =>
            {
                foreach (var manager in live.ToArray()) manager.Shutdown();
                live.Clear();
            };
        }

        public SocketManager(Uri uri, SocketOptions options)
        {
            Uri = uri;
            Options = options ?? new SocketOptions();
            Socket = new Socket("/", this);
            update = Update;
            if (Options.AutoConnect)
            {
                Open();
            }
        }

        public void Open()
        {
            if (opening || Socket.IsOpen) return;
            closedByUser = false;
            opening = true;
            reconnectAt = -1f;
            if (!live.Contains(this)) live.Add(this);
            NetworkPump.AddUpdate(update);
            target = BuildUri();
            counted = NetworkPump.Begin(target);
            var ws = webSocket = new ClientWebSocket();
            var cts = cancel = new CancellationTokenSource();
            var connectTimeout = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
            connectTimeout.CancelAfter(Options.Timeout);
            // Off the calling thread's synchronization context: the frame loop blocks that thread.
            Task.Run(() => ConnectAndReceive(ws, cts, connectTimeout.Token));
        }

        public void Close()
        {
            closedByUser = true;
            reconnectAt = -1f;
            var wasOpen = Socket.IsOpen;
            Shutdown();
            NetworkPump.RemoveUpdate(update);
            live.Remove(this);
            if (wasOpen)
            {
                Socket.Fire(Socket.EventName(SocketIOEventTypes.Disconnect), null, new object[0]);
            }
        }

        private void Shutdown()
        {
            closedByUser = true;
            Socket.IsOpen = false;
            if (counted) for (int i = 0; i < acks.Count; i++) NetworkPump.Answered();
            acks.Clear();
            var ws = webSocket;
            webSocket = null;
            if (cancel != null) cancel.Cancel();
            if (ws != null && ws.State == WebSocketState.Open)
            {
                try
                {
                    ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("41")), WebSocketMessageType.Text, true, CancellationToken.None)
                        .ContinueWith(_ => ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
                }
                catch (Exception)
                {
                    ws.Abort();
                }
            }
        }

        internal void SendEvent(string json, SocketIOAckCallback callback)
        {
            var ws = webSocket;
            if (ws == null || !Socket.IsOpen) return;
            string text;
            if (callback != null)
            {
                var id = nextAckId++;
                acks[id] = callback;
                text = "42" + id + json;
                if (counted) NetworkPump.Begin(target);
            }
            else
            {
                text = "42" + json;
                if (counted) NetworkPump.SentWithoutAnswer();
            }
            Task.Run(() => Send(ws, text));
        }

        private async Task Send(ClientWebSocket ws, string text)
        {
            await sendLock.WaitAsync();
            try
            {
                await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
                // A dropped connection shows up in the receive loop.
            }
            finally
            {
                sendLock.Release();
            }
        }

        private async Task ConnectAndReceive(ClientWebSocket ws, CancellationTokenSource cts, CancellationToken connectToken)
        {
            bool connected = false;
            string error = null;
            var counted = this.counted;
            try
            {
                await ws.ConnectAsync(target, connectToken);
                var buffer = new byte[64 * 1024];
                var message = new StringBuilder();
                while (!cts.IsCancellationRequested)
                {
                    var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage) continue;
                    var text = message.ToString();
                    message.Clear();
                    // Only Socket.IO messages, which start with Engine.IO type 4, are handled. The
                    // handshake, ping and pong packets are dropped and no pings are ever sent,
                    // while the plug-in keeps Engine.IO's ping heartbeat going.
                    if (text.StartsWith("40") && !connected)
                    {
                        connected = true;
                        NetworkPump.End(counted, () => OnOpened(ws));
                    }
                    else if (text.StartsWith("4"))
                    {
                        NetworkPump.Post(() => OnPacket(ws, text.Substring(1)));
                    }
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            if (!connected)
            {
                NetworkPump.End(counted, () => OnLost(ws, error ?? "connection refused", true));
            }
            else
            {
                NetworkPump.Post(() => OnLost(ws, error, false));
            }
        }

        private Uri BuildUri()
        {
            var resolved = ServerHost.Resolve(Uri);
            var builder = new UriBuilder(resolved);
            builder.Scheme = builder.Scheme == "https" || builder.Scheme == "wss" ? "wss" : "ws";
            var query = new List<string> { "EIO=3", "transport=websocket" };
            if (Options.AdditionalQueryParams != null)
            {
                query.AddRange(Options.AdditionalQueryParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            }
            builder.Query = string.Join("&", query);
            return builder.Uri;
        }

        private void OnOpened(ClientWebSocket ws)
        {
            if (ws != webSocket) return;
            opening = false;
            Socket.IsOpen = true;
            var reconnected = ReconnectAttempts > 0;
            ReconnectAttempts = 0;
            Socket.Fire(Socket.EventName(SocketIOEventTypes.Connect), null, new object[0]);
            if (reconnected)
            {
                Socket.Fire("reconnect", null, new object[0]);
            }
        }

        private void OnPacket(ClientWebSocket ws, string text)
        {
            if (ws != webSocket) return;
            var type = text[0];
            int i = 1;
            while (i < text.Length && char.IsDigit(text[i])) i++;
            var id = i > 1 ? int.Parse(text.Substring(1, i - 1)) : -1;
            var json = text.Substring(i);
            var args = json.Length > 0 ? Decode(json) : new object[0];
            // Only event, ack and disconnect packets are handled. Error packets (type 4) and
            // binary events or acks (types 5 and 6) are dropped, unlike the plug-in, which fires
            // the error event and rebuilds binary attachments.
            if (type == '2' && args.Length > 0)
            {
                var name = args[0] as string;
                var rest = args.Skip(1).ToArray();
                var packet = new Packet(SocketIOEventTypes.Event, id, name, json);
                Socket.Fire(name, packet, rest);
                Socket.Fire(Socket.EventName(SocketIOEventTypes.Event), packet, args);
            }
            else if (type == '3' && acks.TryGetValue(id, out var callback))
            {
                acks.Remove(id);
                if (counted) NetworkPump.Answered();
                callback(Socket, new Packet(SocketIOEventTypes.Ack, id, null, json), args);
            }
            else if (type == '1')
            {
                webSocket = null;
                OnLost(ws, null, false);
            }
        }

        private void OnLost(ClientWebSocket ws, string error, bool whileOpening)
        {
            if (closedByUser || (ws != webSocket && webSocket != null)) return;
            webSocket = null;
            opening = false;
            if (counted) for (int i = 0; i < acks.Count; i++) NetworkPump.Answered();
            acks.Clear();
            ws.Dispose();
            if (error != null)
            {
                // Error handlers get the error text as a plain string, while the plug-in passes
                // them an Error object.
                Socket.Fire(Socket.EventName(SocketIOEventTypes.Error), null, new object[] { error });
            }
            if (!whileOpening && Socket.IsOpen)
            {
                Socket.IsOpen = false;
                Socket.Fire(Socket.EventName(SocketIOEventTypes.Disconnect), null, new object[0]);
            }
            if (Options.Reconnection && ReconnectAttempts < Options.ReconnectionAttempts)
            {
                var delay = Math.Min(Options.ReconnectionDelay.TotalSeconds * (ReconnectAttempts + 1), Options.ReconnectionDelayMax.TotalSeconds);
                reconnectAt = Time.realtimeSinceStartup + (float)delay;
                Socket.Fire("reconnecting", null, new object[] { ReconnectAttempts + 1 });
            }
            else if (Options.Reconnection)
            {
                reconnectAt = -1f;
                Socket.Fire("reconnect_failed", null, new object[0]);
            }
        }

        private void Update()
        {
            if (reconnectAt < 0f || Time.realtimeSinceStartup < reconnectAt) return;
            reconnectAt = -1f;
            ReconnectAttempts++;
            Socket.Fire("reconnect_attempt", null, new object[] { ReconnectAttempts });
            Open();
        }

        /// <summary>JSON array → object[] of Dictionary&lt;string, object&gt;, List&lt;object&gt;, double, string, bool, null.</summary>
        private static object[] Decode(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var value = ToObject(doc.RootElement);
                var list = value as List<object>;
                return list != null ? list.ToArray() : new[] { value };
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}

namespace PlatformSupport.Collections.ObjectModel
{
    /// <summary>A dictionary that can be filled with a collection initializer (the game's use).</summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
