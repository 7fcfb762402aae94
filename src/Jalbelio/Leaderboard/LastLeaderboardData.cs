/*
 * Holds the last rank, rewards, score and version for one leaderboard; a concrete dictionary
 * subclass keyed by leaderboard type makes the collection serializable.
 */
using System;

namespace Jalbelio.Leaderboard
{
    [Serializable]
    public class LastLeaderboardDataDictionary : SerializableDictionary<LeaderboardTypes.Types, LastLeaderboardData> { }

    [Serializable]
    public class LastLeaderboardData
    {
        #region Variables

        /// <summary>
        /// Every numeric field starts at -1 and the type string starts empty until assigned.
        /// </summary>
        public int lastLeaderboardRank = -1;
        public int lastLeaderboardReward = -1;
        public int lastLeaderboardSecondaryReward = -1;
        public string lastLeaderboardSecondaryRewardType = string.Empty;
        public long lastLeaderboardScore = -1;
        public int lastVersion = -1;

        #endregion

        #region Methods
        public override string ToString()
        {
            // Only rank, reward and score appear; the secondary reward fields and the version are
            // left out.
            return string.Format("LastLeaderboardData rank:{0}, reward:{1}, score:{2}", lastLeaderboardRank, lastLeaderboardReward, lastLeaderboardScore);
        }

        #endregion
    }
}
