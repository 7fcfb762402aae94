using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Leaderboard.Testing;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    /// <summary>
    /// Base of the leaderboard managers: the leaderboard server requests (UserData, Ranks,
    /// DeleteUser), the latest ranks per type, the points waiting to be sent and the reward of the
    /// last finished version until it is claimed.
    /// </summary>
    public abstract class LeaderboardBase : BelriLin
    {
        public const string moveToNewLeaderboardPPKey = "moveToNewLeaderboardPPKey";
        public const string moveToNewLeaderboardRewardPPKey = "moveToNewLeaderboardRewardPPKey";
        private const string pointsToIncrementKey = "ldb_points_to_increment_";
        private const string lastVersionRewardKey = "ldb_last_version_reward_";
        private const string lastVersionRewardVersionKey = "ldb_last_version_reward_version_";
        private const string lastVersionRewardCurrencyKey = "ldb_last_version_reward_currency_";

        /// <summary>
        /// The player's id on the leaderboard server (session id or CIL id), sent as ldb_id.
        /// </summary>
        protected string ldbIdentifier;
        /// <summary>
        /// Set by the first successful UserData call.
        /// </summary>
        protected bool connectionEstablied;
        public bool rankRequestInprogress;
        public bool lastRanksCallFailed;
        /// <summary>
        /// Debug builds only: ranks come from LeaderboardMockupServerData instead of the server.
        /// </summary>
        public bool overrideServerData;
        protected int requestsTimeOut = 30000;
        protected int requestsMaxRetries = 3;
        protected Dictionary<LeaderboardTypes.Types, LeaderboardRanksServerData> currentRank =
            new Dictionary<LeaderboardTypes.Types, LeaderboardRanksServerData>();
        private List<LeaderboardTypes.Types> requestedRankTypes = new List<LeaderboardTypes.Types>();

        public abstract void SendUserDataToServer(bool sendCurrentScore);

        public abstract void FetchRankDataFromServer(LeaderboardTypes.Types type);

        public virtual void FetchRankDataFromServerWithoutScore(LeaderboardTypes.Types type)
        {
            FetchRankDataFromServer(type);
        }

        public virtual int GetRewardAmountForRank(int rank)
        {
            return 0;
        }

        public abstract CurrencyName GetRewardCurrencyNameForRank(int rank);

        protected virtual int GetSecondaryRewardAmountForRank(int rank, LeaderboardTypes.Types ldbType)
        {
            return 0;
        }

        protected virtual int GetLeaderboardApiVersion()
        {
            return 1;
        }

        protected string GetLeaderboardApiUrl(int version, string endpoint)
        {
            return ConfigManager.ConfigUrls.Mhapi_base + "/leaderboard/v" + version + "/" + endpoint;
        }

        private Dictionary<string, string> GetDefaultParams()
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            if (!string.IsNullOrEmpty(ldbIdentifier))
            {
                paramList.Add("ldb_id", ldbIdentifier);
            }
            return paramList;
        }

        /// <summary>
        /// Registers the player (name and fbid when known) with the leaderboard server.
        /// </summary>
        protected void UpdateUserData(Dictionary<string, string> extraParams, WebRequest.WebRequestCallback callbacks, WebRequest.Options options)
        {
            Dictionary<string, string> paramList = GetDefaultParams();
            foreach (KeyValuePair<string, string> param in extraParams)
            {
                paramList[param.Key] = param.Value;
            }
            new WebRequest().Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "UserData"), paramList, callbacks, options);
        }

        /// <summary>
        /// Asks for the ranks of a type, sending the player's points when there are any.
        /// </summary>
        protected void GetRanks(LeaderboardTypes.Types type, WebRequest.WebRequestCallback callbacks, WebRequest.Options options, long points)
        {
            if (!requestedRankTypes.Contains(type))
            {
                requestedRankTypes.Add(type);
            }
            if (!Debug.isDebugBuild)
            {
                overrideServerData = false;
            }
            if (overrideServerData)
            {
                callbacks.onSuccess(GetMockupRanks(type));
                return;
            }
            Dictionary<string, string> paramList = GetDefaultParams();
            paramList.Add("type", type.ToString().ToLower());
            if (points > 0)
            {
                paramList.Add("points", points.ToString());
            }
            new WebRequest().Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "Ranks"), paramList, callbacks, options);
        }

        private WebRequest.Result GetMockupRanks(LeaderboardTypes.Types type)
        {
            if (LeaderboardTypes.IsHOFType(type))
            {
                return LeaderboardMockupServerData.GetHOFData;
            }
            if (LeaderboardTypes.IsTOWType(type))
            {
                return LeaderboardMockupServerData.TowLandmakrsData;
            }
            if (LeaderboardTypes.IsTournamentType(type))
            {
                return LeaderboardMockupServerData.CHA1LandmarksData;
            }
            return LeaderboardMockupServerData.ThreePlayer_MoveToFirst;
        }

        /// <summary>
        /// Keeps the reward of a finished version until ClearLastVersionReward. A version is
        /// rewarded once: an older or already seen version changes nothing.
        /// </summary>
        protected void AfterRanksUpdate(LeaderboardTypes.Types type, int version, int reward, CurrencyName currency)
        {
            if (version <= MHPlayerPrefs.GetPref(lastVersionRewardVersionKey + type, 0))
            {
                return;
            }
            MHPlayerPrefs.SetPref(lastVersionRewardVersionKey + type, version);
            MHPlayerPrefs.SetPref(lastVersionRewardKey + type, Mathf.Max(0, reward));
            MHPlayerPrefs.SetPref(lastVersionRewardCurrencyKey + type, currency.ToString());
        }

        public int GetLastVersionRewardQuantity(LeaderboardTypes.Types type)
        {
            return MHPlayerPrefs.GetPref(lastVersionRewardKey + type, 0);
        }

        public void ClearLastVersionReward(LeaderboardTypes.Types type)
        {
            MHPlayerPrefs.SetPref(lastVersionRewardKey + type, 0);
        }

        /// <summary>
        /// Fetches the types that have points waiting, and those whose last ranks call failed.
        /// </summary>
        public void FetchRanksIfDirty()
        {
            foreach (LeaderboardTypes.Types type in Enum.GetValues(typeof(LeaderboardTypes.Types)))
            {
                bool failed = lastRanksCallFailed && requestedRankTypes.Contains(type) && !HasRanksFor(type);
                if (GetPointsToIncrement(type) != 0 || failed)
                {
                    FetchRankDataFromServer(type);
                }
            }
        }

        public void AddOrDeductPointsToIncrement(LeaderboardTypes.Types type, long points)
        {
            SetPointsAbsolute(type, GetPointsToIncrement(type) + points);
        }

        public long GetPointsToIncrement(LeaderboardTypes.Types type)
        {
            long points;
            long.TryParse(MHPlayerPrefs.GetPref(pointsToIncrementKey + type, "0"), out points);
            return points;
        }

        public void SetPointsAbsolute(LeaderboardTypes.Types type, long points)
        {
            MHPlayerPrefs.SetPref(pointsToIncrementKey + type, points.ToString());
        }

        public LeaderboardRanksServerData GetLatestRank(LeaderboardTypes.Types type)
        {
            LeaderboardRanksServerData rank;
            currentRank.TryGetValue(type, out rank);
            return rank;
        }

        public bool HasRanksFor(LeaderboardTypes.Types type)
        {
            return currentRank.ContainsKey(type) && currentRank[type] != null;
        }

        /// <summary>
        /// Debug: removes the player from the server's current leaderboard and forgets the local
        /// ranks and points; the next UserData call registers the player again.
        /// </summary>
        public void DeleteUserData()
        {
            Dictionary<string, string> paramList = GetDefaultParams();
            new WebRequest().Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "DeleteUser"), paramList,
                new WebRequest.WebRequestCallback(result =>
                {
                    foreach (LeaderboardTypes.Types type in Enum.GetValues(typeof(LeaderboardTypes.Types)))
                    {
                        SetPointsAbsolute(type, 0);
                    }
                    currentRank.Clear();
                    connectionEstablied = false;
                }, result =>
                {
                    Log("DeleteUser failed " + result.statusCode + " " + result.error);
                }), new WebRequest.Options(requestsTimeOut));
        }
    }
}
