/*
 * Holds the piggy bank settings with their defaults and, at app start when enabled, creates the
 * PlayerPrefs storage and then the manager, each of which registers itself on the event bus.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.PiggyBank;

[System.Serializable]
public class PiggyBankMHModule : MHModule
{
	public MHModuleProperty install_quantity = new MHModuleProperty("install_quantity", 0);
	public MHModuleProperty round1VictoryReward = new MHModuleProperty("round1VictoryReward", 1);
	public MHModuleProperty round2VictoryReward = new MHModuleProperty("round2VictoryReward", 2);
	public MHModuleProperty round3VictoryReward = new MHModuleProperty("round3VictoryReward", 3);
	public MHModuleProperty useTimestamp = new MHModuleProperty("useTimestamp", false);

	public int GerRewardForRoundVictory(int round)
	{
		// Rounds 1 to 3 return their configured reward; any other round, such as 0 or 4, returns
		// 0.
		switch (round)
		{
			case 1:
				return round1VictoryReward.AsInt;
			case 2:
				return round2VictoryReward.AsInt;
			case 3:
				return round3VictoryReward.AsInt;
			default:
				return 0;
		}
	}

	public override void AtStartApp()
	{
		if (enabled.AsBool == false)
		{
			return;
		}

		PiggyBankPlayerPrefs pb = new PiggyBankPlayerPrefs();
		pb.ToString();

		PiggyBankManager manager = new PiggyBankManager();
		manager.ToString();
	}
}
