// Stand-in for Unity's WWW and WWWForm: real requests over System.Net.Http, completed on the
// frame loop (a coroutine that yields the WWW resumes on the frame after the answer arrives).
// Placeholder backend hosts go to the game-server stand-in (GameServer.ServerHost.Resolve).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly List<WWW> pending = new List<WWW>();
        private static bool hooked;
        private Task<(int status, string reason, byte[] body, Dictionary<string, string> headers)> task;
        private bool done;

        public string url { get; }
        public bool isDone => done;
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public int bytesDownloaded => bytes.Length;
        /// <summary>The answer's headers, with "STATUS" holding its status line as Unity gives it.</summary>
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public override bool keepWaiting => !done;
        static WWW() { Engine.ResetHooks += () => { hooked = false; pending.Clear(); }; }

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, GameServer.ServerHost.Resolve(new Uri(url)));
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(h.Key);
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            task = Send(request);
            if (!hooked)
            {
                hooked = true;
                Engine.Tick += Poll;
            }
            pending.Add(this);
        }

        private static async Task<(int, string, byte[], Dictionary<string, string>)> Send(HttpRequestMessage request)
        {
            using var response = await client.SendAsync(request).ConfigureAwait(false);
            var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
            return ((int)response.StatusCode, response.ReasonPhrase, body, headers);
        }

        /// <summary>Each frame: the requests whose answer arrived complete on the main thread. While one is
        /// in flight a frame lasts at least its real 1/60 s, so simulated time does not outrun the network.</summary>
        private static void Poll()
        {
            if (pending.Count > 0) Task.WaitAny(pending.Select(w => (Task)w.task).ToArray(), TimeSpan.FromSeconds(Engine.FrameTime));
            foreach (var www in pending.Where(w => w.task.IsCompleted).ToList())
            {
                pending.Remove(www);
                if (www.task.IsCompletedSuccessfully)
                {
                    var (status, reason, body, headers) = www.task.Result;
                    www.bytes = body;
                    www.responseHeaders = headers;
                    www.responseHeaders["STATUS"] = "HTTP/1.1 " + status + " " + reason;
                    if (status >= 400) www.error = status + " " + reason;
                }
                else www.error = www.task.Exception?.GetBaseException().Message ?? "request cancelled";
                www.done = true;
            }
        }

        public void Dispose() => pending.Remove(this);
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The game imports UnityEngine.Networking and sends its requests with WWW and BestHTTP; no member is called.</summary>
    public static class UnityWebRequest { }
}
