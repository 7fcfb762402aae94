/*
 * Reads the leaderboard_type property at app start and creates a matching pair of leaderboard
 * types manager and leaderboard manager.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Framework.Modules;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.Tower;

[System.Serializable]
public class LeaderboardManagerMHModule : MHModule
{
	public MHModuleProperty leaderboard_type = new MHModuleProperty("leaderboard_type", "default");
	public MHModuleProperty use_facebook_avatar = new MHModuleProperty("use_facebook_avatar", "false");
	public MHModuleProperty clear_data_on_new_request = new MHModuleProperty("clear_data_on_new_request", "false");

	private ILeaderboardTypes ldbTypesManager;
	private LeaderboardBase leaderboardManager;

	public override void AtStartApp()
	{
		// Accepted values are "default", "tower" and "tournament"; "instant" and any other string
		// throw.
		switch (leaderboard_type.AsString)
		{
			case "default":
				ldbTypesManager = new LeaderboardTypesManager();
				leaderboardManager = new LeaderboardManager();
				break;
			case "tower":
				ldbTypesManager = new TowerLeaderboardTypeManager();
				leaderboardManager = new TowerLeaderboardManager();
				break;
			case "instant":
				throw new UnityEngine.UnityException("instant leaderboard manager no longer supported!");
			case "tournament":
				ldbTypesManager = new LeaderboardTypesManagerTournament();
				leaderboardManager = new LeaderboardManagerTournament();
				break;
			default:
				throw new UnityEngine.UnityException("Unknown leaderboard type!");
		}
		// Guards against a branch that leaves either instance unset.
		if (ldbTypesManager == null)
		{
			throw new UnityEngine.UnityException("Cound not create instance of LeaderboardTypesManager!");
		}

		if (leaderboardManager == null)
		{
			throw new UnityEngine.UnityException("Could not create LeaderboardManager!");
		}
	}
}
