/*
 * Maps a tournament rank to its reward amount and currency using a fixed table of inclusive rank
 * ranges. Both lookups scan the table in order and stop at the first range containing the rank, so
 * they always resolve to the same row. A rank outside every range, such as zero or a negative
 * number, logs an error and yields -1 or CurrencyName.None.
 */
using Jalbelio.Currencies;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardTournamentRewardsMHModule : MHModule
{
    private class LdbRewardMapping
    {
        public int minRank;
        public int maxRank;
        public int rewardAmount;
        public CurrencyName currency;

        public LdbRewardMapping(int minRank, int maxRank, int rewardAmount, CurrencyName currency)
        {
            this.minRank = minRank;
            this.maxRank = maxRank;
            this.rewardAmount = rewardAmount;
            this.currency = currency;
        }
    }

    /// <summary>
    /// Ranges are contiguous from 1 to int.MaxValue: rank 1 gets 10 Magic, the rest get PiggyBank
    /// amounts falling with rank; rank 150 falls in 101 to 200 and gets 40.
    /// </summary>
    private List<LdbRewardMapping> leaderboardTournamentRewards = new List<LdbRewardMapping>()
    {
        new LdbRewardMapping( 1, 1, 10, CurrencyName.Magic),
        new LdbRewardMapping( 2, 20, 100, CurrencyName.PiggyBank),
        new LdbRewardMapping( 21, 50, 80, CurrencyName.PiggyBank),
        new LdbRewardMapping( 51, 100, 60, CurrencyName.PiggyBank),
        new LdbRewardMapping( 101, 200, 40, CurrencyName.PiggyBank),
        new LdbRewardMapping( 201, 500, 30, CurrencyName.PiggyBank),
        new LdbRewardMapping( 501, 1000, 25, CurrencyName.PiggyBank),
        new LdbRewardMapping( 1001, 2000, 20, CurrencyName.PiggyBank),
        new LdbRewardMapping( 2001, 5000, 15, CurrencyName.PiggyBank),
        new LdbRewardMapping( 5001, int.MaxValue, 10, CurrencyName.PiggyBank)
    };

    public int GetRewardAmountForRank(int rank)
    {
        // -1 marks "no range found"; no table entry has a negative amount, so it cannot be a real
        // reward.
        int rewardAmount = -1;
        foreach (LdbRewardMapping mapping in leaderboardTournamentRewards)
        {
            if (rank >= mapping.minRank && rank <= mapping.maxRank)
            {
                rewardAmount = mapping.rewardAmount;
                break;
            }
        }
        if (rewardAmount == -1)
        {
            Debug.LogError("Could not find reward amount for rank: " + rank);
        }
        return rewardAmount;
    }

    public CurrencyName GetRewardCurrencyNameForRank(int rank)
    {
        // None marks "no range found"; every table entry names Magic or PiggyBank.
        CurrencyName rewardCurrencyName = CurrencyName.None;
        foreach (LdbRewardMapping mapping in leaderboardTournamentRewards)
        {
            if (rank >= mapping.minRank && rank <= mapping.maxRank)
            {
                rewardCurrencyName = mapping.currency;
                break;
            }
        }

        if (rewardCurrencyName == CurrencyName.None)
        {
            Debug.LogError("Could not find reward currency name for rank: " + rank);
        }
        return rewardCurrencyName;
    }
}
