// Stand-in for the BestHTTP plug-in's HTTP client (HTTPManager, HTTPRequest, HTTPResponse,
// HTTPProxy, HTTPUrlEncodedForm): real requests over System.Net.Http; the finished callback runs on
// the frame loop, as the library does. Placeholder hosts (*.example) go to the game-server stand-in
// (GameServer.ServerHost.Resolve). Only the members src/ calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using BestHTTP.Forms;
using GameServer;
using UnityEngine.StandIn;

namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public static class HTTPManager
    {
        private static HttpClient client;
        private static HTTPProxy proxy;

        public static HTTPProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; client = null; }
        }

        public static void Setup()
        {
            NetworkPump.Hook();
        }

        internal static HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    var handler = new HttpClientHandler { AllowAutoRedirect = true };
                    if (proxy != null)
                    {
                        // Only the proxy's address is used; its Credentials, IsTransparent and
                        // SendWholeUri are ignored, while the plug-in applies them when it talks
                        // to the proxy.
                        handler.Proxy = new WebProxy(proxy.Address);
                        handler.UseProxy = true;
                    }
                    client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }
    }

    public sealed class HTTPProxy
    {
        public Uri Address { get; private set; }
        public Authentication.Credentials Credentials { get; private set; }
        public bool IsTransparent { get; private set; }
        public bool SendWholeUri { get; set; }

        public HTTPProxy(Uri address, Authentication.Credentials credentials, bool isTransparent)
        {
            Address = address;
            Credentials = credentials;
            IsTransparent = isTransparent;
            SendWholeUri = true;
        }
    }

    public class HTTPRequest
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public TimeSpan Timeout { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public bool IsKeepAlive { get; private set; }
        public bool DisableCache { get; private set; }

        private HTTPFormBase form;
        private CancellationTokenSource cancel;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, true, false, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, true, false, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback) : this(uri, methodType, true, false, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            // IsKeepAlive and DisableCache are only stored: this stub keeps no response cache and
            // leaves connection reuse to HttpClient, unlike the plug-in, which honours both flags.
            IsKeepAlive = isKeepAlive;
            DisableCache = disableCache;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
            ConnectTimeout = TimeSpan.FromSeconds(20);
        }

        public void SetForm(HTTPFormBase form)
        {
            this.form = form;
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            // ServerHost.Resolve redirects placeholder hosts before sending, which the plug-in
            // does not do; Uri still reports the address the caller gave.
            var target = ServerHost.Resolve(Uri);
            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), target);
            if (form != null)
            {
                message.Content = form.GetContent();
            }
            // Timeout bounds the whole exchange through this token. ConnectTimeout is never
            // applied, so a slow connect ends as TimedOut and never as ConnectionTimedOut, a state
            // the plug-in can report.
            cancel = new CancellationTokenSource(Timeout);
            var counted = NetworkPump.Begin(target);
            HTTPManager.Client.SendAsync(message, cancel.Token).ContinueWith(task =>
            {
                HTTPResponse response = null;
                HTTPRequestStates state;
                if (task.IsCompletedSuccessfully)
                {
                    using (var r = task.Result)
                    {
                        response = new HTTPResponse((int)r.StatusCode, r.ReasonPhrase, r.Content.ReadAsByteArrayAsync().Result);
                    }
                    state = HTTPRequestStates.Finished;
                }
                else
                {
                    Exception = task.Exception != null ? task.Exception.GetBaseException() : null;
                    state = State == HTTPRequestStates.Aborted ? HTTPRequestStates.Aborted
                        : task.IsCanceled ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
                }
                NetworkPump.End(counted, () =>
                {
                    State = state;
                    Response = response;
                    if (Callback != null)
                    {
                        Callback(this, response);
                    }
                });
            });
            State = HTTPRequestStates.Processing;
            return this;
        }

        public void Abort()
        {
            State = HTTPRequestStates.Aborted;
            if (cancel != null)
            {
                cancel.Cancel();
            }
        }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }

        public HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
        }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public string DataAsText
        {
            get { return Data == null ? null : System.Text.Encoding.UTF8.GetString(Data); }
        }
    }

    /// <summary>
    /// Runs network callbacks on the frame loop (Engine.Tick). Frames are simulated and run as fast
    /// as the machine allows, so while a request, an ack or a connection to this machine (the
    /// game-server stand-in) is pending a frame waits for it (at most MaxWait of real time): an
    /// answer comes the frame after its request, and the game's time-outs only fire when the server
    /// really does not answer. Other hosts are not waited for.
    /// </summary>
    internal static class NetworkPump
    {
        private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan QuietWait = TimeSpan.FromMilliseconds(50);
        private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private static readonly AutoResetEvent signal = new AutoResetEvent(false);
        private static readonly List<Action> updates = new List<Action>();
        private static int inFlight;
        private static long quietUntil;
        private static bool hooked;

        static NetworkPump()
        {
            Engine.ResetHooks += () =>
            {
                hooked = false;
                updates.Clear();
                while (queue.TryDequeue(out _)) { }
                Interlocked.Exchange(ref inFlight, 0);
            };
        }

        /// <summary>Called on the main thread: makes sure the frame loop drains the queue.</summary>
        public static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.Tick += OnTick;
        }

        /// <summary>A request to target starts; true when frames wait for its answer.</summary>
        public static bool Begin(Uri target)
        {
            Hook();
            if (!target.IsLoopback) return false;
            Interlocked.Increment(ref inFlight);
            return true;
        }

        public static void End(bool counted, Action callback)
        {
            queue.Enqueue(callback);
            if (counted) Answered();
            signal.Set();
        }

        /// <summary>An answer that was posted as a packet (an ack) or will not come (lost socket).</summary>
        public static void Answered()
        {
            if (Interlocked.Decrement(ref inFlight) < 0) Interlocked.Exchange(ref inFlight, 0);
        }

        /// <summary>Something sent that the server answers with no ack (it may push to other sockets).</summary>
        public static void SentWithoutAnswer()
        {
            Hook();
            Interlocked.Exchange(ref quietUntil, DateTime.UtcNow.Add(QuietWait).Ticks);
        }

        /// <summary>A packet the server pushed.</summary>
        public static void Post(Action callback)
        {
            queue.Enqueue(callback);
            Interlocked.Exchange(ref quietUntil, 0);
            signal.Set();
        }

        /// <summary>Work done each frame (socket reconnection timers).</summary>
        public static void AddUpdate(Action update)
        {
            Hook();
            if (!updates.Contains(update)) updates.Add(update);
        }

        public static void RemoveUpdate(Action update)
        {
            updates.Remove(update);
        }

        private static void OnTick()
        {
            var deadline = DateTime.UtcNow + MaxWait;
            while (queue.IsEmpty && DateTime.UtcNow < deadline
                   && (Volatile.Read(ref inFlight) > 0 || DateTime.UtcNow.Ticks < Interlocked.Read(ref quietUntil)))
            {
                signal.WaitOne(5);
            }
            while (queue.TryDequeue(out var callback))
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Engine.Exceptions.Add(e);
                    UnityEngine.Debug.LogException(e);
                }
            }
            foreach (var update in updates.ToArray()) update();
        }
    }
}

namespace BestHTTP.Forms
{
    public class HTTPFormBase
    {
        protected readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        internal virtual HttpContent GetContent()
        {
            return new FormUrlEncodedContent(Fields);
        }
    }

    public class HTTPUrlEncodedForm : HTTPFormBase
    {
    }
}

namespace BestHTTP.Authentication
{
    /// <summary>Named by HTTPProxy's constructor; the game passes null.</summary>
    public class Credentials
    {
    }
}
