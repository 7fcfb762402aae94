using System;
using UnityEngine;

namespace Jalbelio.Currencies
{
    /// <summary>
    /// The currency name should always be the same for external 
    /// currency systems like Parse and social networks
    /// NEVER change the name of an existing currency on the ArrayListEnum
    /// </summary>
    [SerializeField]
    public enum CurrencyName
    {
        /// <summary>
        /// None is 0, so an unset currency reads as None.
        /// </summary>
        None,
        Magic,
        InGameTime,
        TournamentWithoutCooldown,
        /// <summary>
        /// Obsolete with error set to true, so any use fails to compile. Keeping the member holds
        /// the later currencies at their values.
        /// </summary>
        [Obsolete("This was used by VER1, need to reimplement if used in another project", true)]
        Coins,
        Diamonds,
        PiggyBank,
        Reshuffle,
        Power, // not to confuse with 2 stars package power up
        KeepMultiplier,
        Multiplier,
        Scraps,
        Candy
    }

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
