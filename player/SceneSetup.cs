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
            ResetStatics(System.Reflection.Assembly.Load("Game"));
            PlayerPrefs.Reload();
            ResourceFolders.Use(null);
            ResourceFolders.Roots.InsertRange(0, Array.ConvertAll(folders, f => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", f)));
            BuildRoots(game);
            UnityEngine.SceneManagement.SceneManager.sceneBuilder = scene => BuildRoots(game);
        }

        /// <summary>
        /// A boot is a fresh start of the game, as entering play mode is in Unity: the game
        /// assembly's static fields go back to their initial values.
        /// </summary>
        private static void ResetStatics(System.Reflection.Assembly assembly)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            foreach (var type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsLiteral || field.IsInitOnly) continue;
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                try { type.TypeInitializer?.Invoke(null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void BuildRoots(string game)
        {
        }
    }
}
