using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>
    /// Does the host's part: picks the game's Resources folders and builds the root objects that
    /// the game's scene holds. Nothing else: the game's own code does the rest.
    /// </summary>
    public static class SceneSetup
    {
        /// <summary>Player name of a game → its Resources folders, most specific first.</summary>
        public static readonly Dictionary<string, string[]> Games = new Dictionary<string, string[]>
        {
            ["cha1"] = new[] { "CHA1" },
            ["tower"] = new[] { "TOW1" },
            ["bistro"] = new[] { "BIS1", "TOW1" },
            ["detective"] = new[] { "DET1", "TOW1" },
        };

        public static string CurrentGame { get; private set; }

        public static void Boot(string game)
        {
            if (!Games.TryGetValue(game, out var folders))
                throw new ArgumentException("unknown game '" + game + "' (cha1, tower, bistro, detective)");
            CurrentGame = game;
            Engine.Reset();
            PlayerPrefs.Reload();
            ResourceFolders.Use(null);
            ResourceFolders.Roots.InsertRange(0, Array.ConvertAll(folders, f => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", f)));
            ResetStatics(System.Reflection.Assembly.Load("Game"));
            // The old scene's listeners and sticky events go with it (the bus may have been made
            // before the first boot).
            Jalbelio.Events.EventBus.Instance.ClearAllEventListeners();
            BuildRoots(game);
            UnityEngine.SceneManagement.SceneManager.sceneBuilder = scene => BuildRoots(game);
        }

        /// <summary>
        /// A boot is a fresh start of the game, as entering play mode is in Unity: the game
        /// assembly's static fields go back to the values they had at the first boot (collections
        /// as fresh copies).
        /// </summary>
        private static void ResetStatics(System.Reflection.Assembly assembly)
        {
            if (initialStatics == null)
            {
                initialStatics = new Dictionary<System.Reflection.FieldInfo, object>();
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static |
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
                foreach (var type in assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters) continue;
                    try
                    {
                        foreach (var field in type.GetFields(flags))
                            if (!field.IsLiteral && !field.IsInitOnly) initialStatics[field] = Copy(field.GetValue(null));
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return;
            }
            foreach (var initial in initialStatics) initial.Key.SetValue(null, Copy(initial.Value));
        }
        private static Dictionary<System.Reflection.FieldInfo, object> initialStatics;

        private static object Copy(object value)
        {
            if (value is Array array) return array.Clone();
            if (value is System.Collections.ICollection && value.GetType().IsGenericType)
            {
                try { return Activator.CreateInstance(value.GetType(), value); }
                catch (Exception) { }
            }
            return value;
        }

        private static void BuildRoots(string game)
        {
            // The local database (opponents table, analytics queue) the modules register with.
            Add(new GameObject("MHDBManager"), "MHDBManager");
            // The module manager starts every feature from the game's MHModuleBundle asset.
            Add(new GameObject("MHModuleManager"), "Jalbelio.Framework.Modules.MHModuleManagerAsync");
            Add(new GameObject("SplitTestsManager"), "Jalbelio.SplitTests.SplitTestsManager");
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // The boards' one-frame waits and animation queues.
            Add(new GameObject("AnimationQueueManager"), "Jalbelio.BoardV2.AnimationQueueManager");
            // The sound settings and players the volume button and the game's sounds ask for.
            Add(new GameObject("SoundManager"), "SoundManager");
            // The app's pause events (ApplicationPaused, AfterApplicationPaused, ApplicationResumed).
            Add(new GameObject("ApplicationPauseManager"), "ApplicationPauseManager");
            BuildNavigationRoots();
            // Debug builds hold the debug menu (a swipe on it shows the entries the game registers).
            if (Debug.isDebugBuild) UnityEngine.Object.Instantiate(Resources.Load<GameObject>("DebugMenu/DebugMenu")).name = "DebugMenu";
            AddStarter(game);
        }

        /// <summary>The game's navigation starter: it builds the Manager with its flow.</summary>
        public static readonly Dictionary<string, string> Starters = new Dictionary<string, string>
        {
            ["cha1"] = "AlraVex.CHA1ManagerStarter",
            ["tower"] = "Jalbelio.Tower.TowerManagerStarter",
            ["bistro"] = "Jalbelio.Bistro.BistroManagerStarter",
            ["detective"] = "Jalbelio.Tower.TowerDetectiveMagicStarter",
        };

        /// <summary>
        /// What the scene holds for navigation: "AnimationManager" (coroutine host of plain
        /// models), the "MHNavManager" canvas with one Canvas&lt;ScreenType&gt; layer per screen
        /// type, the resource loader, SlotManager, NodeTransitionsViewModel and BackButtonManager.
        /// Components are found by name, so a type the build does not hold is left out.
        /// </summary>
        public static void BuildNavigationRoots()
        {
            System.Reflection.Assembly.Load("Game");
            Add(new GameObject("AnimationManager"), "ModelAnimator");
            var navManager = new GameObject("MHNavManager");
            Add(navManager, "UnityEngine.Canvas");
            foreach (var layer in new[] { "Screen", "Modal", "Popup" })
                new GameObject("Canvas" + layer).transform.SetParent(navManager.transform);
            Add(new GameObject("ResourceLoader"), "Jalbelio.TelvoZo.ResourceLoader");
            Add(new GameObject("SlotManager"), "SlotManager");
            Add(new GameObject("NodeTransitionsViewModel"), "NodeTransitionsViewModel");
            Add(new GameObject("BackButtonManager"), "Jalbelio.Navigation.BackButtonManager");
        }

        /// <summary>The scene objects of a game beyond the navigation roots, each on its own object.</summary>
        public static readonly Dictionary<string, string[]> GameRoots = new Dictionary<string, string[]>
        {
            ["cha1"] = new[] { "ShuffleManager", "StatsManager", "ApplicationManager", "AlraVex.TournamentWithoutCooldownManager", "AlraVex.OnlineUsersManager" },
            ["tower"] = new[] { "ShuffleManager", "StatsManager" },
            ["bistro"] = new[] { "ShuffleManager", "StatsManager" },
            ["detective"] = new[] { "ShuffleManager", "StatsManager" },
        };

        /// <summary>The slots that the starter's object holds in the game's scene (the Detective Magic debug scene's buttons).</summary>
        public static readonly Dictionary<string, string[]> StarterSlots = new Dictionary<string, string[]>
        {
            ["detective"] = new[] { "board_magic_button", "board_powerup_undo" },
        };

        private static void AddStarter(string game)
        {
            if (GameRoots.TryGetValue(game, out var roots))
                foreach (var root in roots) Add(new GameObject(root.Substring(root.LastIndexOf('.') + 1)), root);
            var starter = new GameObject("NavigationStarter");
            // CHA1's starter object holds the navigation canvas: its settings find the main menu under the starter.
            if (game == "cha1") GameObject.Find("MHNavManager").transform.SetParent(starter.transform);
            if (StarterSlots.TryGetValue(game, out var slots))
            {
                // The debug scene's buttons are UI: the starter sits in the navigation canvas.
                starter.transform.SetParent(GameObject.Find("MHNavManager").transform);
                foreach (var label in slots)
                {
                    var slot = new GameObject(label);
                    slot.transform.SetParent(starter.transform);
                    var component = Add(slot, "Slot");
                    component.GetType().GetField("labels").SetValue(component, new[] { label });
                }
            }
            Add(starter, Starters[game]);
        }

        private static Component Add(GameObject go, string typeName)
        {
            var type = TypeCache.Find(typeName);
            if (type == null)
            {
                Console.WriteLine("[player] not in the build: " + typeName);
                return null;
            }
            return go.AddComponent(type);
        }
    }
}
