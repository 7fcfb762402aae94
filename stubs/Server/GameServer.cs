// Stand-in for the game's backend (a game server is not rebuilt): one plain HttpListener on
// 127.0.0.1 that answers each endpoint the game sends, HTTP and over the Socket.IO connection
// ("api/request"), computed from what it was sent and kept in memory: CIL user documents
// (created, stored, restored by device or business token), data pushes (queued, delivered once),
// leaderboard scores (submitted, ranked, daily or weekly versions, rewards), dashboard events and their limited
// items, split-test versions, shuffle usage, cross-promo campaigns (hash / not modified), the
// nagging config and analytics uploads. Encrypted forms (__mvhq/__mvht, OpenSSL AES-256-CBC with
// the MD5 key derivation) are decoded, as the protocol needs. Started by ServerHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public partial class GameServer
    {
        private HttpListener listener;
        private readonly object gate = new object();
        private readonly string stateFile;

        /// <summary>With a folder, what the server was sent is kept in it across runs.</summary>
        public GameServer(string dataDir = null)
        {
            if (string.IsNullOrEmpty(dataDir)) return;
            Directory.CreateDirectory(dataDir);
            stateFile = Path.Combine(dataDir, "server.json");
            if (File.Exists(stateFile)) Load(JsonNode.Parse(File.ReadAllText(stateFile)).AsObject());
        }

        public string Url { get; private set; }

        // ---------- state ----------
        private class User
        {
            public string CilId;
            public string Btoken;
            public long CreatedAt;
            public readonly List<string> Devices = new List<string>();
            public readonly Dictionary<string, JsonObject> Games = new Dictionary<string, JsonObject>();
        }

        private class Score
        {
            public string Id;
            public string Name;
            public long Points;
            public int Country;
            public int OldRank;
            public long OldPoints;
        }

        private class Board
        {
            public int Version;
            public readonly Dictionary<string, Score> Scores = new Dictionary<string, Score>();
            public readonly Dictionary<string, (int rank, long points, int version)> Last = new Dictionary<string, (int, long, int)>();
        }

        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> pushes = new Dictionary<string, List<KeyValuePair<string, string>>>();
        private readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
        private readonly List<JsonObject> events = new List<JsonObject>();
        private readonly Dictionary<string, Dictionary<string, int>> shuffleUsage = new Dictionary<string, Dictionary<string, int>>();
        private readonly List<(string slug, List<Dictionary<string, string>> versions)> splitTests = new List<(string, List<Dictionary<string, string>>)>();
        private readonly List<JsonObject> banners = new List<JsonObject>();
        private readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
        private readonly List<JsonNode> analyticsEvents = new List<JsonNode>();
        private readonly Dictionary<string, List<Session>> rooms = new Dictionary<string, List<Session>>();
        private string latestAppVersion = "";

        /// <summary>
        /// The operators' reward for a board's last period, by rank: first, second, third place, then
        /// every other ranked player.
        /// </summary>
        public int[] RankRewards { get; set; } = { 100, 50, 25, 10 };

        /// <summary>Nagging config served with the latest client version seen.</summary>
        public int NaggingSessionsAvailable { get; set; }
        public bool NaggingEnabled { get; set; }

        // ---------- what the backend's operators would feed in ----------
        public void QueuePush(string cilId, string name, string value)
        {
            lock (gate)
            {
                if (!pushes.TryGetValue(cilId, out var list)) pushes[cilId] = list = new List<KeyValuePair<string, string>>();
                list.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        /// <summary>An event the operators schedule; a server with a folder keeps them in its state file's "events".</summary>
        public void AddEvent(string json)
        {
            lock (gate) events.Add(JsonNode.Parse(json).AsObject());
        }

        /// <summary>A split test the operators run; a server with a folder keeps them in its state file's "split_tests".</summary>
        public void AddSplitTest(string slug, params Dictionary<string, string>[] versions)
        {
            lock (gate) splitTests.Add((slug, versions.ToList()));
        }

        public void AddBanner(string json)
        {
            lock (gate) banners.Add(JsonNode.Parse(json).AsObject());
        }

        /// <summary>A campaign image the operators upload, served at /xpromo/name.</summary>
        public void AddImage(string name, byte[] bytes)
        {
            lock (gate) images["/xpromo/" + name] = bytes;
        }

        public int AnalyticsEventCount
        {
            get { lock (gate) return analyticsEvents.Count; }
        }

        /// <summary>Crash-report lines posted to the log input.</summary>
        public int LogCount { get; private set; }

        public IList<string> CilIds
        {
            get { lock (gate) return users.Select(u => u.CilId).ToList(); }
        }

        // ---------- HTTP ----------
        public void Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                    Url = "http://127.0.0.1:" + port;
                    break;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                }
            }
            Task.Run(Accept);
        }

        public void Stop()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (Exception)
            {
            }
        }

        private async Task Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                if (request.IsWebSocketRequest && request.Url.AbsolutePath.StartsWith("/socket.io"))
                {
                    var ws = await context.AcceptWebSocketAsync(null);
                    await new Session(this, ws.WebSocket, request.QueryString["game"]).Run();
                    return;
                }
                byte[] image;
                lock (gate) images.TryGetValue(request.Url.AbsolutePath, out image);
                if (image != null)
                {
                    response.ContentType = "image/png";
                    response.ContentLength64 = image.Length;
                    await response.OutputStream.WriteAsync(image, 0, image.Length);
                    response.Close();
                    return;
                }
                var fields = new Dictionary<string, string>();
                foreach (string key in request.QueryString.AllKeys.Where(k => k != null)) fields[key] = request.QueryString[key];
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        foreach (var pair in ParseForm(reader.ReadToEnd())) fields[pair.Key] = pair.Value;
                    }
                }
                var (status, body) = Route(request.Url.AbsolutePath, fields);
                response.StatusCode = status;
                response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                if (status != 204 && status != 304) await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception e)
            {
                try
                {
                    response.StatusCode = 500;
                    var bytes = Encoding.UTF8.GetBytes(Error(e.Message));
                    await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = part.IndexOf('=');
                var key = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                result[key] = eq < 0 ? "" : WebUtility.UrlDecode(part.Substring(eq + 1));
            }
            return result;
        }

        /// <summary>
        /// One request, from HTTP or from the socket's api/request: path and fields → status and
        /// JSON body.
        /// </summary>
        internal (int status, string body) Route(string path, Dictionary<string, string> fields)
        {
            if (fields.TryGetValue("__mvhq", out var encrypted) && fields.TryGetValue("__mvht", out var stamp))
            {
                var plain = JsonNode.Parse(Decrypt(encrypted, stamp.Substring(stamp.Length - 3))).AsObject();
                foreach (var p in plain) fields[p.Key] = p.Value == null ? null : p.Value.ToString();
                fields.Remove("__mvhq");
                fields.Remove("__mvht");
            }
            lock (gate)
            {
                var answer = Dispatch(path, fields);
                if (stateFile != null)
                {
                    File.WriteAllText(stateFile + ".tmp", Save().ToJsonString());
                    File.Move(stateFile + ".tmp", stateFile, true);
                }
                return answer;
            }
        }

        private (int status, string body) Dispatch(string path, Dictionary<string, string> fields)
        {
            var segments = path.Trim('/').Split('/');
            var last = segments[segments.Length - 1];
            {
                // The app's version: a cross-promo request names its library's as client_version.
                if ((fields.TryGetValue("app_version", out var version) || fields.TryGetValue("client_version", out version)) && string.CompareOrdinal(version, latestAppVersion) > 0)
                {
                    latestAppVersion = version;
                }
                if (segments[0] == "analytics") return Analytics(fields);
                if (segments[0] == "nagging") return (200, Nagging());
                if (segments[0] == "inputs") return (200, Data(new JsonObject { ["logged"] = ++LogCount }));
                if (segments.Length >= 3 && segments[0] == "cil3" && last == "User") return (200, Cil(fields));
                if (segments[0] == "shuffleUsage" && last == "Update") return (200, ShuffleUsage(fields));
                switch (last)
                {
                    case "DataPush": return (200, DataPush(fields));
                    case "GetEvents": return (200, Data(new JsonArray(events.Select(e => e.DeepClone()).ToArray())));
                    case "UpdateEvent": return UpdateEvent(fields);
                    case "Ranks":
                    case "UserData":
                    case "DeleteUser":
                    case "MoveToLdb":
                        return (200, Leaderboard(last, fields));
                    case "SplitTests": return (200, SplitTests(fields));
                    case "Get": return Xpromo(fields);
                    case "Quests":
                    case "UpdateQuests":
                    case "ClaimQuest":
                        return Quests(last, fields);
                }
            }
            return (404, Error("unknown endpoint " + path));
        }

        // ---------- state file ----------
        private JsonObject Save()
        {
            return new JsonObject
            {
                ["latest_app_version"] = latestAppVersion,
                ["events"] = new JsonArray(events.Select(e => e.DeepClone()).ToArray()),
                ["split_tests"] = new JsonArray(splitTests.Select(t => (JsonNode)new JsonObject
                {
                    ["slug"] = t.slug,
                    ["versions"] = new JsonArray(t.versions.Select(v => (JsonNode)new JsonObject(v.Select(r => KeyValuePair.Create(r.Key, (JsonNode)r.Value)))).ToArray())
                }).ToArray()),
                ["quests"] = SaveQuests(),
                ["users"] = new JsonArray(users.Select(u => (JsonNode)new JsonObject
                {
                    ["cilId"] = u.CilId, ["btoken"] = u.Btoken, ["created_at"] = u.CreatedAt,
                    ["devices"] = new JsonArray(u.Devices.Select(d => (JsonNode)d).ToArray()),
                    ["games"] = new JsonObject(u.Games.Select(g => KeyValuePair.Create(g.Key, (JsonNode)g.Value.DeepClone())))
                }).ToArray()),
                ["pushes"] = new JsonObject(pushes.Select(p => KeyValuePair.Create(p.Key, (JsonNode)new JsonArray(
                    p.Value.Select(v => (JsonNode)new JsonObject { ["name"] = v.Key, ["value"] = v.Value }).ToArray())))),
                ["boards"] = new JsonObject(boards.Select(b => KeyValuePair.Create(b.Key, (JsonNode)new JsonObject
                {
                    ["version"] = b.Value.Version,
                    ["scores"] = new JsonArray(b.Value.Scores.Values.Select(c => (JsonNode)new JsonObject
                    {
                        ["id"] = c.Id, ["name"] = c.Name, ["points"] = c.Points, ["country"] = c.Country
                    }).ToArray()),
                    ["last"] = new JsonArray(b.Value.Last.Select(l => (JsonNode)new JsonObject
                    {
                        ["id"] = l.Key, ["rank"] = l.Value.rank, ["points"] = l.Value.points, ["version"] = l.Value.version
                    }).ToArray())
                })))
            };
        }

        private void Load(JsonObject state)
        {
            latestAppVersion = (string)state["latest_app_version"] ?? "";
            if (state["quests"] != null) LoadQuests(state["quests"].AsObject());
            if (state["events"] != null) events.AddRange(state["events"].AsArray().Select(e => e.DeepClone().AsObject()));
            if (state["split_tests"] != null) splitTests.AddRange(state["split_tests"].AsArray().Select(t => ((string)t["slug"],
                t["versions"].AsArray().Select(v => v.AsObject().ToDictionary(r => r.Key, r => (string)r.Value)).ToList())));
            foreach (var u in (state["users"] ?? new JsonArray()).AsArray())
            {
                var user = new User { CilId = (string)u["cilId"], Btoken = (string)u["btoken"], CreatedAt = (long)u["created_at"] };
                user.Devices.AddRange(u["devices"].AsArray().Select(d => (string)d));
                foreach (var g in u["games"].AsObject()) user.Games[g.Key] = g.Value.DeepClone().AsObject();
                users.Add(user);
            }
            foreach (var p in (state["pushes"] ?? new JsonObject()).AsObject())
            {
                pushes[p.Key] = p.Value.AsArray().Select(v => new KeyValuePair<string, string>((string)v["name"], (string)v["value"])).ToList();
            }
            foreach (var b in (state["boards"] ?? new JsonObject()).AsObject())
            {
                var board = boards[b.Key] = new Board { Version = (int)b.Value["version"] };
                foreach (var c in b.Value["scores"].AsArray())
                {
                    board.Scores[(string)c["id"]] = new Score { Id = (string)c["id"], Name = (string)c["name"], Points = (long)c["points"], Country = (int)c["country"] };
                }
                foreach (var l in b.Value["last"].AsArray()) board.Last[(string)l["id"]] = ((int)l["rank"], (long)l["points"], (int)l["version"]);
            }
        }

        private long clockOffset;

        /// <summary>Moves the server's clock on (a test's day or week passing: the leaderboards' reset).</summary>
        public void AdvanceClock(TimeSpan time)
        {
            lock (gate) clockOffset += (long)time.TotalSeconds;
        }

        internal long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + clockOffset;
        }

        private static string Data(JsonNode data)
        {
            return new JsonObject { ["status"] = "ok", ["data"] = data }.ToJsonString();
        }

        private static string Error(string message)
        {
            return new JsonObject { ["error"] = message }.ToJsonString();
        }

        private static string Get(Dictionary<string, string> fields, string key)
        {
            return fields.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value) ? value : null;
        }

        // ---------- CIL: user documents ----------
        private string Cil(Dictionary<string, string> fields)
        {
            var game = Get(fields, "game") ?? "";
            var device = Get(fields, "device_id") ?? Get(fields, "client_device") ?? "";
            var btoken = Get(fields, "btoken");
            var now = Now();
            var user = btoken != null
                ? users.FirstOrDefault(u => u.Btoken == btoken)
                : users.FirstOrDefault(u => u.Btoken == null && u.Devices.Contains(device));
            if (user == null)
            {
                user = new User { CilId = Guid.NewGuid().ToString("N"), Btoken = btoken, CreatedAt = now };
                users.Add(user);
            }
            if (device.Length > 0 && !user.Devices.Contains(device)) user.Devices.Add(device);
            // A user is new to each game it has no document of yet (the client then sends what it
            // knows of the player; projectCount tells a first game from another).
            var newUser = !user.Games.TryGetValue(game, out var doc);
            if (newUser)
            {
                user.Games[game] = doc = new JsonObject
                {
                    ["game_id"] = game,
                    ["register_date"] = now,
                    ["login_days"] = new JsonArray(),
                    ["currency"] = new JsonArray(),
                    ["ftue"] = new JsonArray(),
                    ["custom_data"] = new JsonObject(),
                    ["references"] = new JsonArray(),
                    ["platforms"] = new JsonArray()
                };
            }
            var update = Get(fields, "json");
            if (update != null)
            {
                var day = (now - now % 86400).ToString();
                var text = update.Replace("##datetime##", now.ToString()).Replace("##date##", day);
                foreach (var field in JsonNode.Parse(text).AsObject().ToList())
                {
                    doc[field.Key] = field.Value == null ? null : field.Value.DeepClone();
                    if (field.Key == "last_login" && !doc["login_days"].AsArray().Any(d => d.ToString() == field.Value.ToString()))
                    {
                        doc["login_days"].AsArray().Add(field.Value.ToString());
                    }
                }
            }
            var globals = new JsonObject
            {
                ["device_id"] = new JsonArray(user.Devices.Select(d => (JsonNode)d).ToArray()),
                ["created_at"] = user.CreatedAt
            };
            if (user.Btoken != null) globals["btoken"] = user.Btoken;
            return new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["cilId"] = user.CilId,
                    ["now"] = now,
                    ["new_user"] = newUser,
                    ["globals"] = globals,
                    ["games"] = new JsonArray(user.Games.Values.Select(g => g.DeepClone()).ToArray())
                }
            }.ToJsonString();
        }

        // ---------- data push: queued by the operators, delivered once ----------
        private string DataPush(Dictionary<string, string> fields)
        {
            var cilId = Get(fields, "cil_id") ?? "";
            var delivered = new JsonArray();
            if (pushes.TryGetValue(cilId, out var list))
            {
                foreach (var push in list) delivered.Add(new JsonObject { ["name"] = push.Key, ["value"] = push.Value });
                pushes.Remove(cilId);
            }
            return Data(delivered);
        }

        // ---------- dashboard events ----------
        private (int, string) UpdateEvent(Dictionary<string, string> fields)
        {
            var slug = Get(fields, "slug");
            var ev = events.FirstOrDefault(e => (string)e["slug"] == slug);
            if (ev == null) return (404, Error("no event " + slug));
            var counter = ev["limited_items_counter"];
            if (Get(fields, "type") == "quotient" && counter != null)
            {
                ev["limited_items_counter"] = Math.Max(0, counter.GetValue<int>() - 1);
            }
            return (200, Data(ev.DeepClone()));
        }

        // ---------- shuffle usage ----------
        private string ShuffleUsage(Dictionary<string, string> fields)
        {
            var shuffle = Get(fields, "shuffleId") ?? "";
            var label = Get(fields, "event") ?? "";
            if (!shuffleUsage.TryGetValue(shuffle, out var counts)) shuffleUsage[shuffle] = counts = new Dictionary<string, int>();
            counts[label] = counts.TryGetValue(label, out var n) ? n + 1 : 1;
            var data = new JsonObject { ["shuffleId"] = shuffle };
            foreach (var c in counts) data[c.Key] = c.Value;
            return Data(data);
        }

        // ---------- leaderboards: scores submitted and ranked, daily or weekly versions ----------
        /// <summary>
        /// One board per game and type; ldb_id names the player. The Tower boards (tower_*) are sent
        /// the player's tower score, its total; the others (global_weekly, tournament_weekly) the
        /// points won since the last request, which add up.
        /// </summary>
        private string Leaderboard(string endpoint, Dictionary<string, string> fields)
        {
            var type = Get(fields, "type") ?? Get(fields, "ldb") ?? "global_weekly";
            var key = (Get(fields, "game") ?? "") + "/" + type;
            var me = Get(fields, "ldb_id") ?? Get(fields, "fbid") ?? Get(fields, "client_device") ?? Get(fields, "client_session") ?? "";
            // A board's period: a day for the daily types, else a week.
            var period = type.EndsWith("daily") ? 86400L : 604800L;
            var week = (int)(Now() / period);
            var board = GetBoard(key, week);
            switch (endpoint)
            {
                case "UserData":
                    return Data(new JsonObject { ["leaderboards_versions"] = new JsonObject { [type] = board.Version } });
                case "DeleteUser":
                    board.Scores.Remove(me);
                    return Data(new JsonObject { ["deleted"] = me });
                case "MoveToLdb":
                    foreach (var other in boards.Where(b => b.Key.StartsWith((Get(fields, "game") ?? "") + "/") && b.Value != board))
                    {
                        if (other.Value.Scores.TryGetValue(me, out var moved))
                        {
                            other.Value.Scores.Remove(me);
                            board.Scores[me] = moved;
                        }
                    }
                    break;
            }
            var points = Get(fields, "points");
            if (board.Scores.TryGetValue(me, out var score))
            {
                // The player's rank and points as its last request left them: a rank-up shows once.
                score.OldRank = Ranked(board).FindIndex(s => s.Id == me) + 1;
                score.OldPoints = score.Points;
            }
            if (points != null)
            {
                if (score == null) board.Scores[me] = score = new Score { Id = me };
                score.Points = type.StartsWith("tower_") ? long.Parse(points) : score.Points + long.Parse(points);
                score.Name = Get(fields, "name") ?? score.Name ?? "";
                score.Country = int.TryParse(Get(fields, "country"), out var country) ? country : score.Country;
            }
            var ranked = Ranked(board);
            var mine = ranked.FindIndex(s => s.Id == me);
            var from = Math.Max(0, Math.Min(mine < 0 ? 0 : mine - 5, ranked.Count - 10));
            var players = new JsonArray();
            for (int i = from; i < Math.Min(ranked.Count, from + 10); i++) players.Add(Row(ranked[i], i + 1, me));
            var data = new JsonObject
            {
                ["players"] = players,
                ["players_old"] = new JsonArray(),
                ["top_rank"] = ranked.Count > 0 ? from + 1 : 0,
                ["landmarks"] = new JsonArray(),
                ["version_payload"] = new JsonObject { ["reset_at"] = (week + 1) * period - Now(), ["version"] = board.Version }
            };
            if (ranked.Count > 0)
            {
                data["top_player"] = Row(ranked[0], 1, me);
                // The first place as the landmark boards read it.
                data["top_landmark"] = Row(ranked[0], 1, me);
            }
            if (board.Last.TryGetValue(me, out var last))
            {
                data["last_version"] = new JsonObject { ["rank"] = last.rank, ["points"] = last.points, ["reward"] = RankRewards[Math.Min(last.rank, RankRewards.Length) - 1], ["version"] = last.version };
            }
            return Data(data);
        }

        private static List<Score> Ranked(Board board)
        {
            return board.Scores.Values.OrderByDescending(s => s.Points).ThenBy(s => s.Id, StringComparer.Ordinal).ToList();
        }

        private Board GetBoard(string key, int week)
        {
            if (!boards.TryGetValue(key, out var board)) boards[key] = board = new Board { Version = week };
            if (board.Version < week)
            {
                var ranked = board.Scores.Values.OrderByDescending(s => s.Points).ToList();
                board.Last.Clear();
                for (int i = 0; i < ranked.Count; i++) board.Last[ranked[i].Id] = (i + 1, ranked[i].Points, board.Version);
                board.Scores.Clear();
                board.Version = week;
            }
            return board;
        }

        private static JsonObject Row(Score s, int rank, string me)
        {
            return new JsonObject
            {
                ["fbid"] = s.Id, ["name"] = s.Name, ["rank"] = rank, ["points"] = s.Points,
                ["isMe"] = s.Id == me, ["country"] = s.Country, ["ldbid"] = s.Id,
                ["oldRank"] = s.Id == me ? s.OldRank : 0, ["oldPoints"] = s.Id == me ? s.OldPoints : 0
            };
        }

        // ---------- split tests: a version per device ----------
        private string SplitTests(Dictionary<string, string> fields)
        {
            var device = Get(fields, "client_device") ?? Get(fields, "device_id") ?? "";
            var result = new JsonArray();
            foreach (var test in splitTests)
            {
                var ver = (int)((uint)StableHash(test.slug + "/" + device) % (uint)test.versions.Count);
                var res = new JsonArray(test.versions[ver].Select(r => (JsonNode)new JsonObject { ["n"] = r.Key, ["v"] = r.Value }).ToArray());
                result.Add(new JsonObject { ["slug"] = test.slug, ["ver"] = ver, ["refs"] = new JsonArray(test.slug + "_" + ver), ["res"] = res });
            }
            return Data(result);
        }

        private static int StableHash(string text)
        {
            unchecked
            {
                int hash = 23;
                foreach (var c in text) hash = hash * 31 + c;
                return hash;
            }
        }

        // ---------- cross-promo campaigns ----------
        private (int, string) Xpromo(Dictionary<string, string> fields)
        {
            var data = new JsonObject
            {
                ["baseUrls"] = new JsonArray("//api.gamebackend.example/xpromo/"),
                ["banners"] = new JsonArray(banners.Select(b => b.DeepClone()).ToArray())
            };
            var text = data.ToJsonString();
            var hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
            if (Get(fields, "req_hash") == hash) return (304, "");
            return (200, new JsonObject { ["hash"] = hash, ["data"] = JsonNode.Parse(text) }.ToJsonString());
        }

        private string Nagging()
        {
            return new JsonObject
            {
                ["update_fields"] = new JsonObject { ["latestAppVersion"] = latestAppVersion },
                ["config_fields"] = new JsonObject
                {
                    ["sessionsAvailable"] = NaggingSessionsAvailable.ToString(),
                    ["isEnabled"] = NaggingEnabled ? "1" : "0"
                }
            }.ToJsonString();
        }

        // ---------- analytics upload: base64 JSON payload {.., e:[events]} ----------
        private (int, string) Analytics(Dictionary<string, string> fields)
        {
            var data = Get(fields, "data");
            if (data == null) return (400, Error("no data"));
            // The game puts the base64 in the query unescaped: a '+' arrives as a space.
            var payload = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data.Replace(' ', '+'))));
            var list = payload["e"] as JsonArray;
            if (list != null) analyticsEvents.AddRange(list.Select(e => e.DeepClone()));
            return (200, Data(new JsonObject { ["accepted"] = list == null ? 0 : list.Count }));
        }

        // ---------- OpenSSL-compatible decryption of the game's encrypted form ----------
        internal static string Decrypt(string encrypted, string passphrase)
        {
            var wrapper = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(encrypted)));
            var salt = Convert.FromHexString((string)wrapper["s"]);
            var pass = Encoding.UTF8.GetBytes(passphrase);
            var derived = new List<byte>();
            var block = new byte[0];
            while (derived.Count < 48)
            {
                block = MD5.HashData(block.Concat(pass).Concat(salt).ToArray());
                derived.AddRange(block);
            }
            using (var aes = Aes.Create())
            {
                aes.Key = derived.Take(32).ToArray();
                aes.IV = derived.Skip(32).Take(16).ToArray();
                var cipher = Convert.FromBase64String((string)wrapper["mhq"]);
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, aes.IV));
            }
        }

        // ---------- Socket.IO (Engine.IO 3 over a WebSocket) ----------
        private class Session
        {
            private readonly GameServer server;
            private readonly WebSocket socket;
            private readonly string game;
            private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
            private string room;

            public Session(GameServer server, WebSocket socket, string game)
            {
                this.server = server;
                this.socket = socket;
                this.game = game ?? "";
            }

            public async Task Run()
            {
                await Send("0" + new JsonObject { ["sid"] = Guid.NewGuid().ToString("N"), ["upgrades"] = new JsonArray(), ["pingInterval"] = 25000, ["pingTimeout"] = 60000 }.ToJsonString());
                await Send("40");
                var buffer = new byte[64 * 1024];
                var message = new StringBuilder();
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        // No ping deadline is kept here, so a silent client stays connected until
                        // it closes. A Socket.IO server on Engine.IO 3 instead drops a client that
                        // sends no ping within pingInterval plus pingTimeout.
                        var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                        if (!result.EndOfMessage) continue;
                        var text = message.ToString();
                        message.Clear();
                        if (text == "2") await Send("3");
                        else if (text == "41") break;
                        else if (text.StartsWith("42")) await OnEvent(text.Substring(2));
                    }
                }
                catch (Exception)
                {
                }
                server.Leave(this);
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    try
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Only the default namespace is read here. A packet such as 42/chat,["x"] reaches the
            /// JSON parse with its namespace prefix still on it, unlike a Socket.IO server, which
            /// routes it to that namespace.
            /// </summary>
            private async Task OnEvent(string text)
            {
                int i = 0;
                while (i < text.Length && char.IsDigit(text[i])) i++;
                var id = i > 0 ? text.Substring(0, i) : null;
                var args = JsonNode.Parse(text.Substring(i)).AsArray();
                var name = (string)args[0];
                JsonArray answer = null;
                switch (name)
                {
                    case "connection_test":
                        answer = new JsonArray(server.Now());
                        break;
                    case "device_join":
                        room = game + "/" + args[1];
                        foreach (var other in server.Join(this, room))
                        {
                            await other.Send("42" + new JsonArray("server_update", new JsonObject
                            {
                                ["from"] = "server", ["action"] = "device_join", ["data"] = new JsonObject { ["type"] = "connect" }
                            }).ToJsonString());
                        }
                        answer = new JsonArray(true);
                        break;
                    case "api/request":
                    case "staging-api/request":
                        var request = args[1].AsObject();
                        var route = ((string)request["request"]).Split('?', 2);
                        var fields = route.Length > 1 ? ParseForm(route[1]) : new Dictionary<string, string>();
                        foreach (var p in request["data"].AsObject()) fields[p.Key] = p.Value == null ? null : (string)p.Value;
                        var (status, body) = server.Route("/" + route[0], fields);
                        answer = new JsonArray(status >= 400 ? (JsonNode)body : null, status, body);
                        break;
                    default:
                        answer = new JsonArray((JsonNode)("unknown event " + name));
                        break;
                }
                if (id != null) await Send("43" + id + answer.ToJsonString());
            }

            public async Task Send(string text)
            {
                await sendLock.WaitAsync();
                try
                {
                    await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception)
                {
                }
                finally
                {
                    sendLock.Release();
                }
            }

            public string Room
            {
                get { return room; }
            }
        }

        /// <summary>A device joins its user's room: the sessions already in it are kicked out.</summary>
        private List<Session> Join(Session session, string room)
        {
            lock (gate)
            {
                Leave(session);
                var kicked = rooms.TryGetValue(room, out var members) ? members.ToList() : new List<Session>();
                rooms[room] = new List<Session> { session };
                return kicked;
            }
        }

        private void Leave(Session session)
        {
            lock (gate)
            {
                foreach (var members in rooms.Values) members.Remove(session);
            }
        }
    }
}
