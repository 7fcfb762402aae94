/*
 * Holds tournament tuning properties with their defaults, a 900-second cooldown, 7 opponents and
 * the cooldown switched on, and creates the TournamentManager when the app starts.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.Base;


[System.Serializable]
public class TournamentManagerMHModule : BaseTournamentManagerMHModule
{
	public MHModuleProperty cooldown_time_seconds_to_wait = new MHModuleProperty("cooldown_time_seconds_to_wait", 900);

	public MHModuleProperty number_of_opponents = new MHModuleProperty("number_of_opponents", 7);

	public MHModuleProperty cooldown_enabled = new MHModuleProperty("cooldown_enabled", true);

	private AlraVex.TournamentManager tournamentManager;
	public override void AtStartApp()
	{
		// The manager's constructor looks up this module through GetMHModule and throws if none is
		// found, and it also reads these properties later.
		tournamentManager = new AlraVex.TournamentManager();
		if(tournamentManager == null)
		{
			throw new UnityException("Cound not create instance of TournamentManager!");
		}
	}
}
