/*
 * Returns the game's two IDs as strings, read from the main config.
 */
using UnityEngine;

public class GameUtils {
	public static string GetGameID () {
		return ConfigManager.ConfigMain.configBundle.ToString ();
	}

	public static string GetGameIDCIL() {
		return ConfigManager.ConfigMain.CIL_game_id.ToString();
	}
}
