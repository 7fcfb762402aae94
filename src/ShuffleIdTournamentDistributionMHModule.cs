/*
 * Holds twelve named module properties with default weights, one per shuffle type and tournament
 * stage. It turns a type and round into a ShuffleWeight: round 0 reads the practice weights, and
 * rounds 1 to 3 read the matching round weights. In each stage the defaults add up to 100, e.g.
 * round 1 is 40 + 50 + 10 and round 3 is 0 + 80 + 20, so each weight reads as a percentage.
 */
using Jalbelio.Framework.Modules;
using UnityEngine;

public class ShuffleIdTournamentDistributionMHModule : MHModule
{
	public MHModuleProperty practice_4k_weight = new MHModuleProperty("practice_4k", 100f);
	public MHModuleProperty practice_easy_no_4k_weight = new MHModuleProperty("practice_easy_no_4k", 0f);
	public MHModuleProperty practice_hard_no_4k_weight = new MHModuleProperty("practice_hard_no_4k", 0f);
	public MHModuleProperty round_1_4k_weight = new MHModuleProperty("round_1_4k", 40f);
	public MHModuleProperty round_1_easy_no_4k_weight = new MHModuleProperty("round_1_easy_no_4k", 50f);
	public MHModuleProperty round_1_hard_no_4k_weight = new MHModuleProperty("round_1_hard_no_4k", 10f);
	public MHModuleProperty round_2_4k_weight = new MHModuleProperty("round_2_4k", 10f);
	public MHModuleProperty round_2_easy_no_4k_weight = new MHModuleProperty("round_2_easy_no_4k", 75f);
	public MHModuleProperty round_2_hard_no_4k_weight = new MHModuleProperty("round_2_hard_no_4k", 15f);
	public MHModuleProperty round_3_4k_weight = new MHModuleProperty("round_3_4k", 0f);
	public MHModuleProperty round_3_easy_no_4k_weight = new MHModuleProperty("round_3_easy_no_4k", 80f);
	public MHModuleProperty round_3_hard_no_4k_weight = new MHModuleProperty("round_3_hard_no_4k", 20f);

	/// <summary>
	/// For a known type, a round outside 0 to 3 sets the type but no weight, so the result keeps
	/// ShuffleWeight's default of 100.
	/// </summary>
	public ShuffleWeight GetShuffleWeightForTypeAndRound(ShuffleModel.ShuffleType shuffletype, int round = 0)
	{
		ShuffleWeight shuffleWeight = new ShuffleWeight();

		switch (shuffletype)
		{
			case ShuffleModel.ShuffleType.FourK:
				shuffleWeight.SetShuffleType(ShuffleModel.ShuffleType.FourK);
				switch (round)
				{
					case 0:
						shuffleWeight.SetWeight(practice_4k_weight.AsInt);
						break;
					case 1:
						shuffleWeight.SetWeight(round_1_4k_weight.AsInt);
						break;
					case 2:
						shuffleWeight.SetWeight(round_2_4k_weight.AsInt);
						break;
					case 3:
						shuffleWeight.SetWeight(round_3_4k_weight.AsInt);
						break;
				}
				break;
			case ShuffleModel.ShuffleType.EasyNo4K:
				shuffleWeight.SetShuffleType(ShuffleModel.ShuffleType.EasyNo4K);
				switch (round)
				{
					case 0:
						shuffleWeight.SetWeight(practice_easy_no_4k_weight.AsInt);
						break;
					case 1:
						shuffleWeight.SetWeight(round_1_easy_no_4k_weight.AsInt);
						break;
					case 2:
						shuffleWeight.SetWeight(round_2_easy_no_4k_weight.AsInt);
						break;
					case 3:
						shuffleWeight.SetWeight(round_3_easy_no_4k_weight.AsInt);
						break;
				}
				break;
			case ShuffleModel.ShuffleType.HardNo4K:
				shuffleWeight.SetShuffleType(ShuffleModel.ShuffleType.HardNo4K);
				switch (round)
				{
					case 0:
						shuffleWeight.SetWeight(practice_hard_no_4k_weight.AsInt);
						break;
					case 1:
						shuffleWeight.SetWeight(round_1_hard_no_4k_weight.AsInt);
						break;
					case 2:
						shuffleWeight.SetWeight(round_2_hard_no_4k_weight.AsInt);
						break;
					case 3:
						shuffleWeight.SetWeight(round_3_hard_no_4k_weight.AsInt);
						break;
				}
				break;
			// An unknown type is logged and answered as FourK with weight 100.
			default:
				Debug.LogError("ShuffleType unknown: " + shuffletype);
				shuffleWeight.SetShuffleType(ShuffleModel.ShuffleType.FourK);
				shuffleWeight.SetWeight(100);
				break;
		}

		return shuffleWeight;
	}

}
