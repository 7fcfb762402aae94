using UnityEngine;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// The scene object that builds the game's Manager and opens its first screen.
    /// </summary>
    public interface IManagerStarter
    {
        void StartNavigation();

        GameObject GetGameObject();
    }
}
