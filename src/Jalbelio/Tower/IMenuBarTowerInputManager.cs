using UnityEngine;

namespace Jalbelio.Tower
{
	/// <summary>
	/// Locks and unlocks the tower menu bar buttons for the round; the component beside MenuBarTower.
	/// </summary>
	public interface IMenuBarTowerInputManager
	{
		void SetButtons(GameObject magicButton, GameObject undoButton, GameObject reshuffleButton, GameObject giveUpButton, GameObject menuButton);
	}
}
