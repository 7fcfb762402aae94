using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>
    /// dotnet run --project player -- cha1|tower|bistro|detective
    /// Then type commands: wait &lt;seconds&gt;, quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var game = args.Length > 0 ? args[0].ToLowerInvariant() : "cha1";
            if (!SceneSetup.Games.ContainsKey(game))
            {
                Console.Error.WriteLine("usage: Player cha1|tower|bistro|detective");
                return 2;
            }
            // The game-server stand-in, keeping what it was sent beside the players' data (a new
            // install of the game finds its cloud save there); its address goes to the game
            // through GAME_SERVER_URL (an address already set there is used instead).
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(GameServer.ServerHost.Setting)))
            {
                GameServer.ServerHost.Start(System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cardgames", "server"));
            }
            Console.WriteLine("[player] game server at " + Environment.GetEnvironmentVariable(GameServer.ServerHost.Setting));
            SceneSetup.Boot(game);
            Engine.Run(1f);
            Console.WriteLine("[player] " + game + " started; commands: wait <seconds>, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                var arg = parts.Length > 1 ? parts[1].Trim() : "";
                switch (parts[0])
                {
                    case "quit":
                        Engine.Broadcast("OnApplicationQuit", null);
                        Application.Quit();
                        Console.WriteLine("[player] bye");
                        return 0;
                    case "wait":
                        Engine.Run(float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1f);
                        Console.WriteLine("[player] t=" + Time.time.ToString("F2"));
                        break;
                    default:
                        Console.WriteLine("[player] unknown command '" + parts[0] + "'");
                        break;
                }
            }
            return 0;
        }
    }
}
