using UnityEngine;

namespace Jalbelio.BoardV2
{
    /// <summary>
    /// Locks and unlocks the Tower menu bar's buttons that the menu bar hands over.
    /// </summary>
    public interface IMenuBarTowerInputManager
    {
        void SetButtons(GameObject magicButton, GameObject undoButton, GameObject reshuffleButton, GameObject giveUpButton, GameObject menuButton);
    }
}
