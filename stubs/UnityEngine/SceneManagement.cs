// Stand-in for Unity's scene loading over the one scene the player builds ("Main", build index 0).
// LoadScene takes effect on the next frame, as in Unity: the roots not kept by DontDestroyOnLoad
// are destroyed and the player's scene builder builds the scene's roots again. A scene the player
// does not have is refused with Unity's error.
using System;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        /// <summary>Builds the scene's root objects (the player sets it).</summary>
        public static Action<string> sceneBuilder;

        public static void LoadScene(int sceneBuildIndex) => Load(sceneBuildIndex == active.buildIndex ? active.name : null, sceneBuildIndex.ToString());
        public static void LoadScene(string sceneName) => Load(sceneName == active.name ? active.name : null, sceneName);

        private static void Load(string name, string asked)
        {
            if (name == null)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Action load = null;
            load = () =>
            {
                Engine.Tick -= load;
                foreach (var root in Engine.Roots.Where(r => !r.dontDestroyOnLoad)) Engine.DestroyNow(root);
                sceneBuilder?.Invoke(name);
            };
            Engine.Tick += load;
        }
    }
}
