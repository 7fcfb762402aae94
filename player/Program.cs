/*
 * Runs one card game as a console program that is driven by typed commands. The game comes from
 * the first argument, lower-cased, with cha1 as the default. A local game server is started unless
 * its address setting is already set. The scene is then booted and run for one second. After that,
 * standard input is read one line at a time until quit or end of input. Each command either
 * advances the engine, prints the active objects, or injects a tap, drag or key press and then
 * steps frames so the game reacts. The exit code is 2 for an unknown game and 0 otherwise.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>
    /// dotnet run --project player -- cha1|tower|bistro|detective
    /// Then type commands: screen, tap &lt;path&gt;, drag &lt;path&gt; &lt;path&gt;, key &lt;name&gt;,
    /// wait &lt;seconds&gt;, quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var game = args.Length > 0 ? args[0].ToLowerInvariant() : "cha1";
            // The accepted names are the keys of SceneSetup.Games, so a new game needs an entry
            // there as well as in the usage text.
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
                // The server keeps its files under the user's profile, in .cardgames/server.
                GameServer.ServerHost.Start(System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cardgames", "server"));
            }
            Console.WriteLine("[player] game server at " + Environment.GetEnvironmentVariable(GameServer.ServerHost.Setting));
            SceneSetup.Boot(game);
            // Boot clears every event listener, so this listener has to be added after Boot or it
            // would be removed.
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Framework.Modules.MHModuleChannel.ModulesLoadFinished>(typeof(Program), e =>
                Console.WriteLine("[player] modules started: " + string.Join(", ", MHModuleBundle.GetBuildBundle().Modules.Where(m => m != null).Select(m => m.Slug))));
            // Advances the game by one second before the first command is read.
            Engine.Run(1f);
            Console.WriteLine("[player] " + game + " started; commands: screen, tap <path>, drag <path> <path>, key <name>, wait <seconds>, background <seconds>, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting into at most two parts keeps spaces inside the argument, so in "tap
                // Menu/Play Button" the whole of "Menu/Play Button" is the argument.
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                var arg = parts.Length > 1 ? parts[1].Trim() : "";
                switch (parts[0])
                {
                    case "quit":
                        // OnApplicationQuit is broadcast before Application.Quit is called.
                        Engine.Broadcast("OnApplicationQuit", null);
                        Application.Quit();
                        Console.WriteLine("[player] bye");
                        return 0;
                    case "wait":
                        // Parsing uses the invariant culture, so "0.5" is read the same in every
                        // locale. A missing or unreadable number falls back to one second.
                        Engine.Run(float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1f);
                        Console.WriteLine("[player] t=" + Time.time.ToString("F2"));
                        break;
                    case "background":
                        // Uses the same parsing and default as wait. One frame is stepped
                        // afterwards.
                        Engine.Background(float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var away) ? away : 1f);
                        Engine.Step();
                        break;
                    case "screen":
                        // The rows are listed first so that an empty screen can be reported.
                        var rows = UiInspector.Describe().ToList();
                        if (rows.Count == 0) Console.WriteLine("[player] no active objects");
                        foreach (var row in rows) Console.WriteLine(row);
                        break;
                    case "tap":
                        var tapped = UiInspector.Find(arg);
                        if (tapped == null) { Console.WriteLine("[player] no active object at '" + arg + "'"); break; }
                        UiInspector.Tap(tapped);
                        Engine.Step();
                        break;
                    case "drag":
                        GameObject from = null, onto = null;
                        // Object paths may contain spaces, so each space is tried in turn, from
                        // the left, as the split point until both halves name active objects. For
                        // "A B C" the tries are "A" with "B C", then "A B" with "C". With no
                        // space, IndexOf returns -1 and the loop never runs.
                        for (int i = arg.IndexOf(' '); i > 0 && (from == null || onto == null); i = arg.IndexOf(' ', i + 1))
                        {
                            from = UiInspector.Find(arg.Substring(0, i));
                            onto = UiInspector.Find(arg.Substring(i + 1).Trim());
                        }
                        if (from == null || onto == null) { Console.WriteLine("[player] drag needs two active object paths: '" + arg + "'"); break; }
                        UiInspector.Drag(from, onto);
                        Engine.Step();
                        break;
                    case "key":
                        // Enum.TryParse also accepts numbers and ignores case. IsDefined rejects a
                        // number that names no KeyCode.
                        if (!Enum.TryParse<KeyCode>(arg, true, out var key) || !Enum.IsDefined(key)) { Console.WriteLine("[player] unknown key '" + arg + "'"); break; }
                        Input.PressKey(key);
                        Engine.Step();
                        Engine.Step();
                        break;
                    default:
                        Console.WriteLine("[player] unknown command '" + parts[0] + "'");
                        break;
                }
            }
            // At end of input the program exits without broadcasting OnApplicationQuit.
            return 0;
        }
    }
}
