/*
 * Looks up leaderboard rewards by rank. Eight config properties, each defaulting to "0", hold the
 * primary reward for places 1, 2, 3 and all other places, once for HOF leaderboard types and once
 * for the rest. A fixed threshold table gives the secondary reward for one event bundle.
 */
using System.Collections.Generic;
using Jalbelio.Framework.Modules;
using Jalbelio.Leaderboard;

public class TowerLeaderboardRewardsMHModule : MHModule
{
    #region Variables and Properties
    public MHModuleProperty reward_place_1_regular = new MHModuleProperty("reaward_place_1", "0");
    public MHModuleProperty reward_place_2_regular = new MHModuleProperty("reaward_place_2", "0");
    public MHModuleProperty reward_place_3_regular = new MHModuleProperty("reaward_place_3", "0");
    public MHModuleProperty reward_place_other_regular = new MHModuleProperty("reaward_place_other", "0");

    public MHModuleProperty reward_place_1_hof = new MHModuleProperty("reaward_place_1_hof", "0");
    public MHModuleProperty reward_place_2_hof = new MHModuleProperty("reaward_place_2_hof", "0");
    public MHModuleProperty reward_place_3_hof = new MHModuleProperty("reaward_place_3_hof", "0");
    public MHModuleProperty reward_place_other_hof = new MHModuleProperty("reaward_place_other_hof", "0");

    /// <summary>
    /// Each key is the largest rank that earns its value, listed in ascending order; for example
    /// rank 75 is above 50 but within 100, so it gets 7.
    /// </summary>
    private Dictionary<int, int> secondaryRewardForRanksMultiboost = new Dictionary<int, int>()
    {
        { 20, 10 },
        { 50, 8 },
        { 100, 7 },
        { 200, 6 },
        { 500, 5 },
        { 1000, 4 },
        { 2000, 3 },
        { 5000, 2 },
        { 10000, 1 }
    };

    #endregion

    #region Public methods

    /// <summary>
    /// Places 1 to 3 have their own properties, and every other rank, including 0 or a negative
    /// one, uses the "other" property. For example, rank 2 on a HOF type returns reward_place_2_hof
    /// as an int.
    /// </summary>
    public int GetRewardAmountForRank(int rank, LeaderboardTypes.Types ldbType)
    {
        switch (rank)
        {
            case 1:
                if (!LeaderboardTypes.IsHOFType(ldbType))
                {
                    return reward_place_1_regular.AsInt;
                }
                else
                {
                    return reward_place_1_hof.AsInt;
                }
            case 2:
                if (!LeaderboardTypes.IsHOFType(ldbType))
                {
                    return reward_place_2_regular.AsInt;
                }
                else
                {
                    return reward_place_2_hof.AsInt;
                }
            case 3:
                if (!LeaderboardTypes.IsHOFType(ldbType))
                {
                    return reward_place_3_regular.AsInt;
                }
                else
                {
                    return reward_place_3_hof.AsInt;
                }
            default:
                if (!LeaderboardTypes.IsHOFType(ldbType))
                {
                    return reward_place_other_regular.AsInt;
                }
                else
                {
                    return reward_place_other_hof.AsInt;
                }

        }
	}

    public int GetSecondaryRewardAmountForRank(int rank, string dashboardEventBundle)
    {
        int result = 0;
        Dictionary<int, int> _secondaryRewardForRanks = new Dictionary<int, int>();

        // Only the "multiboost" bundle has a table; any other bundle, including null, yields 0.
        if(dashboardEventBundle == "multiboost")
        {
            _secondaryRewardForRanks = secondaryRewardForRanksMultiboost;
        } else {
            return result;
        }

        List<int> ranks = new List<int>(_secondaryRewardForRanks.Keys);

        // Ranks past the last key, 10000, get 0, for example rank 10001.
        if (ranks.Count == 0 || rank > ranks[ranks.Count - 1])
        {
            return result;
        }

        // The first threshold at or above the rank decides, so rank 20 gets 10 and rank 21 gets 8.
        foreach (var rankControll in ranks)
        {
            if (rank <= rankControll)
            {
                result = _secondaryRewardForRanks[rankControll];
                break;
            }
        }

        return result;
    }

	#endregion
}
