// Stand-in for the game's backend hosts: starts the game-server stand-in (GameServer) on
// 127.0.0.1 at a free port and publishes its address in the one setting GAME_SERVER_URL. The
// game's configs name the placeholder hosts of the backend (*.example, a reserved domain that
// never resolves); the network stand-ins send those to the address in GAME_SERVER_URL. Other hosts
// are left as they are (with no network they fail, the way the code handles a failure).
using System;

namespace GameServer
{
    public static class ServerHost
    {
        public const string Setting = "GAME_SERVER_URL";

        private static GameServer server;

        public static GameServer Current
        {
            get { return server; }
        }

        /// <summary>
        /// Starts the stand-in once per process and sets GAME_SERVER_URL to it. With a folder, what
        /// it was sent is kept there across runs (the player's), else in memory (tests).
        /// </summary>
        public static GameServer Start(string dataDir = null)
        {
            if (server == null)
            {
                server = new GameServer(dataDir);
                server.AddOperatorQuests(System.IO.Path.Combine(AppContext.BaseDirectory, "Server", "OperatorQuests.json"));
                server.Start();
                Environment.SetEnvironmentVariable(Setting, server.Url);
            }
            return server;
        }

        public static void Stop()
        {
            if (server == null) return;
            server.Stop();
            server = null;
            Environment.SetEnvironmentVariable(Setting, null);
        }

        /// <summary>A placeholder backend host (*.example) → the address in GAME_SERVER_URL.</summary>
        public static Uri Resolve(Uri uri)
        {
            var setting = Environment.GetEnvironmentVariable(Setting);
            if (string.IsNullOrEmpty(setting) || uri == null || !uri.IsAbsoluteUri
                || !uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                return uri;
            }
            var target = new Uri(setting);
            var secure = target.Scheme == "https";
            var builder = new UriBuilder(uri)
            {
                Host = target.Host,
                Port = target.Port,
                Scheme = uri.Scheme == "ws" || uri.Scheme == "wss" ? (secure ? "wss" : "ws") : target.Scheme
            };
            return builder.Uri;
        }
    }
}
