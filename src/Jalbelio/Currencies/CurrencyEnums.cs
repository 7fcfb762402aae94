using System;
using UnityEngine;

namespace Jalbelio.Currencies
{
    /// <summary>
    /// MUST SYNCHRONIZE WITH the backoffice list of history update source types
    /// </summary>
    public enum CurrencyUpdateSource
    {
        /// <summary>
        /// Values come from declaration order, so new sources go at the end to keep existing
        /// values.
        /// </summary>
        StartingAmount,
        Shop /* VarCurrency */,
        Reward,
        ClearCooldown,
        Purchase,
        InGame,
        Refund,
        Debug,
        InstallConversion,
        Conversion,
        FTUEReward,
        TournamentRoundWin,
        QuestsV2,
        CIL,
        InternalMigration,
        UpdateReward,
        LeaderboardReward,
        EventReward,
        NewLeaderboardReward,
        WelcomeGift
    }
}
