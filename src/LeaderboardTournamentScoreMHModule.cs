/*
 * Holds configurable tournament score multipliers with defaults 1, 1, 1 and 6, and at app start,
 * only when the module is enabled, builds the LeaderboardTournamentScore that is given this
 * module.
 */
using System;
using Jalbelio.Framework.Modules;
using AlraVex;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Leaderboard;

[Serializable]
public class LeaderboardTournamentScoreMHModule : MHModule
{
    public MHModuleProperty multiplier_base                 = new MHModuleProperty("multiplier_base", 1);
    public MHModuleProperty multiplier_round_win            = new MHModuleProperty("multiplier_round_win", 1);
    public MHModuleProperty multiplier_round_lose           = new MHModuleProperty("multiplier_round_lose", 1);
    public MHModuleProperty min_multiplier_for_iap          = new MHModuleProperty("min_multiplier_for_iap", 6);

    private LeaderboardTournamentScore ldbTournamentScore;

    public override void AtStartApp()
    {
        if (enabled.AsBool)
        {
            ldbTournamentScore = new LeaderboardTournamentScore(this);
        }
    }

    /// <summary>
    /// Returns null when AtStartApp has not run yet or found the module disabled.
    /// </summary>
    public LeaderboardTournamentScore GetLdbTournamentScore()
    {
        return ldbTournamentScore;
    }
}
