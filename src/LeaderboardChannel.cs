/*
 * Defines the leaderboard event types carried on the event bus. Every nested class derives from
 * LeaderboardChannel, so each one shares the channelName field. Many are empty markers whose type
 * alone is the message. The rest carry rank data, reset results, paid-out rewards, countdown
 * origin or fetch parameters in public fields set by their constructors.
 */
using Jalbelio.Events;
using Jalbelio.Currencies;
using Jalbelio.Leaderboard;

public class LeaderboardChannel:GameEvent {
    public string channelName = "LeaderboardChannel";
    
    /// <summary>
    /// Pairs a leaderboard type with the latest rank data for it; both values are set only in the
    /// constructor.
    /// </summary>
    public class RankUpdate:LeaderboardChannel {
        public LeaderboardTypes.Types type { get; private set; }
        public LeaderboardRanksServerData latest { get; private set; }

        public RankUpdate(LeaderboardTypes.Types type, LeaderboardRanksServerData data) {
            this.type = type;
            latest = data;
        }
    }

    public class NewLeadearboardModalOpened:LeaderboardChannel {
    }

    public class NewLeadearboardModalClosed:LeaderboardChannel {
    }

    /// <summary>
    /// Each overload fills a different subset of fields, and anything not passed keeps its default.
    /// For example, secondaryReward stays 0, secondaryRewardType and lastLeaderboardData stay null,
    /// and currency keeps the default enum value.
    /// </summary>
    public class LeaderboardReset:LeaderboardChannel {
        public bool movingToNewLeaderboard;
        public long score;
        public int playerRank;
        public int reward;
        public int secondaryReward;
        public string secondaryRewardType;
        public CurrencyName currency;
        public LastLeaderboardData lastLeaderboardData;

        public LeaderboardReset(bool movingToNewLeaderboard, long score, int playerRank, int reward) {
            this.movingToNewLeaderboard = movingToNewLeaderboard;
            this.score = score;
            this.playerRank = playerRank;
            this.reward = reward;
        }

        public LeaderboardReset(bool movingToNewLeaderboard, long score, int playerRank, int reward, LastLeaderboardData lastLeaderboardData) {
            this.movingToNewLeaderboard = movingToNewLeaderboard;
            this.score = score;
            this.playerRank = playerRank;
            this.reward = reward;
            this.lastLeaderboardData = lastLeaderboardData;
        }

        public LeaderboardReset(bool movingToNewLeaderboard, long score, int playerRank, int reward, int secondaryReward, string secondaryRewardType) {
            this.movingToNewLeaderboard = movingToNewLeaderboard;
            this.score = score;
            this.playerRank = playerRank;
            this.reward = reward;
            this.secondaryReward = secondaryReward;
            this.secondaryRewardType = secondaryRewardType;
        }

        public LeaderboardReset(bool movingToNewLeaderboard, long score, int playerRank, int reward, int secondaryReward, string secondaryRewardType, LastLeaderboardData lastLeaderboardData) {
            this.movingToNewLeaderboard = movingToNewLeaderboard;
            this.score = score;
            this.playerRank = playerRank;
            this.reward = reward;
            this.secondaryReward = secondaryReward;
            this.secondaryRewardType = secondaryRewardType;
            this.lastLeaderboardData = lastLeaderboardData;
        }

        /// <summary>
        /// The only overload that sets currency, and it always sets movingToNewLeaderboard to
        /// false.
        /// </summary>
        public LeaderboardReset(long score, int playerRank, int reward, CurrencyName currency) {
            movingToNewLeaderboard = false;
            this.score = score;
            this.playerRank = playerRank;
            this.reward = reward;
            this.currency = currency;
        }
    }

    /// <summary>
    /// Records a reward payout: the currency, the quantity, the update source, and the rank it was
    /// earned at, which is stored in lastRank.
    /// </summary>
    public class PayedOutLeaderboardRewards:LeaderboardChannel {
        public int lastRank;
        public CurrencyUpdateSource updateSource;
        public CurrencyName currency;
        public int quantity;

        public PayedOutLeaderboardRewards(CurrencyName currency, int quantity, CurrencyUpdateSource updateSource, int rank) {
            this.currency = currency;
            this.quantity = quantity;
            this.updateSource = updateSource;
            this.lastRank = rank;
        }
    }

    public class NewLeaderboardModalShown : LeaderboardChannel {
    }

    public class LeaderboardUpdateWithCurrentScore : LeaderboardChannel {
    }

    public class FailedToShowRankUpAnimation : LeaderboardChannel {
    }

    /// <summary>
    /// Carries whether the zero was reached from the leaderboard modal.
    /// </summary>
    public class LeaderboardCountdownReachZero : LeaderboardChannel {
        public bool fromLeaderboardModal;

        public LeaderboardCountdownReachZero(bool fromLeaderboardModal) {
            this.fromLeaderboardModal = fromLeaderboardModal;
        }
    }

    /// <summary>
    /// Names the leaderboard type to fetch ranks for, with the withScore flag passed through to the
    /// handler.
    /// </summary>
    public class FetchRanksData : LeaderboardChannel {
        public bool withScore;
        public LeaderboardTypes.Types ldbType;

        public FetchRanksData(LeaderboardTypes.Types ldbType, bool withScore) {
            this.withScore = withScore;
            this.ldbType = ldbType;
        }
    }

    /// <summary>
    /// Same fields as FetchRanksData plus a 64-bit score value.
    /// </summary>
    public class FetchRanksDataWithScore : LeaderboardChannel {
        public bool withScore;
        public System.Int64 scoreValue;
        public LeaderboardTypes.Types ldbType;

        public FetchRanksDataWithScore(LeaderboardTypes.Types ldbType, bool withScore, System.Int64 scoreValue) {
            this.scoreValue = scoreValue;
            this.withScore = withScore;
            this.ldbType = ldbType;
        }
    }

    public class LeaderboardRewardOpened : LeaderboardChannel {
    }

    public class LeaderboardRewardClosed : LeaderboardChannel {
    }

    public class LeaderboardOpenedByUser : LeaderboardChannel {
    }

    public class LeaderboardClosedByUser : LeaderboardChannel {
    }
}
