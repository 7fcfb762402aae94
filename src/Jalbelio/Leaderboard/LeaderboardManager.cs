/*
 * Keeps the player's global weekly leaderboard entry in step with the server. When the leaderboard
 * module is enabled, the constructor waits for a UserManager to be provided, then registers the
 * player with the server and subscribes to login, logout, tournament and game-start events. A
 * successful user-data request sets connectionEstablied, and FetchRankDataFromServer falls back to
 * sending user data while that flag is false. Pending points are taken out of the local counter
 * when a rank request sends them, and put back if it fails. Rank results are published as
 * RankUpdate events, and MakeFakeUsersForWeeklyLdb seeds the server with fake entries.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.CIL;
using static Jalbelio.CIL.CilEventChannel;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Leaderboard;
using Jalbelio.Utils;
using AlraVex;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardManager : LeaderboardBase
    {
        /// <summary>
        /// Set only by the ProviderRequestAsync&lt;UserManager&gt; event, so it is null until then;
        /// SendUserDataToServer reads it inside a try block.
        /// </summary>
        protected UserManager userManager;
        /// <summary>
        /// Single-flight flag for SendUserDataToServer: set before the request and cleared in both
        /// callbacks, so calls made while it is set are dropped, not queued.
        /// </summary>
        protected bool dataRequestInProgress;
        /// <summary>
        /// When true, the first successful user-data call also fetches GLOBAL_WEEKLY ranks once and
        /// clears this, so later successes rely on FetchRanksIfDirty alone.
        /// </summary>
        public bool requestRanksAtInit = true;

        public LeaderboardManager() : base()
        {
            LeaderboardManagerMHModule ldbModule = BelriLin.GetMHModule<LeaderboardManagerMHModule>();
            // A missing or disabled module makes the constructor return early: no listeners are
            // added, nothing is sent and ldbIdentifier is left unassigned.
            if (ldbModule == null || !ldbModule.enabled.AsBool)
            {
                return;
            }

            // The first user-data send and all other event listeners wait until a UserManager has
            // been provided.
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, delegate(ProviderRequestAsync<UserManager> ev)
            {
                userManager = ev.instance;
                SendUserDataToServer(true);
                AddListeners();
            });

            // The leaderboard identifier for this manager is the session ID.
            ldbIdentifier = MHSessionID.Get();
        }

        private void AddListeners()
        {
            // Announces this instance to anything waiting for a LeaderboardBase provider.
            EventBus.Instance.Publish<ProviderRequestAsync<LeaderboardBase>>(
                new ProviderRequestAsync<LeaderboardBase>(this));
            
            EventBus.Instance.AddListener<LoginUserData>(this, AtLoginUserData);
            EventBus.Instance.AddListener<Logout>(this, AtFacebookLogout);
            EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        }

        protected void AtTournamentEnded(TournamentChannel.TournamentEnded ev)
        {
            // A win adds one pending point to GLOBAL_WEEKLY before fetching; a loss fetches
            // without adding, which still sends any points already pending.
            if (ev.userWon)
            {
                AddOrDeductPointsToIncrement(LeaderboardTypes.Types.GLOBAL_WEEKLY, 1);
                FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
            }
            else
            {
                FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
            }
        }

        private void AtStartGame(GameChannel.StartGame ev)
        {
            // Until a user-data request has succeeded, starting a game retries that request
            // instead of checking ranks.
            if (!connectionEstablied)
            {
                Debug.LogWarning("Retry leaderboard /userData (connectionEstablied is false)");
                SendUserDataToServer(true);
                return;
            }

            FetchRanksIfDirty();
        }

        private void AtLoginUserData(LoginUserData e)
        {
            SendUserDataToServer(true);
        }

        private void AtFacebookLogout(Logout e)
        {
            SendUserDataToServer(true);
        }

        public override void SendUserDataToServer(bool sendCurrentScore)
        {
            if (dataRequestInProgress)
            {
                return;
            }

            dataRequestInProgress = true;

            Dictionary<string, string> extraParams = new Dictionary<string, string>();
            // Facebook fields are optional: if the player has no Facebook ID, or reading the user
            // data throws (for example while userManager is still null), the exception is logged
            // and the request goes out with whatever entries were added before the failure.
            try
            {
                if (userManager.userPlayer.HasFacebookId())
                {
                    extraParams.Add("name", userManager.userPlayer.GetFirstName());
                    extraParams.Add("fbid", userManager.userPlayer.GetFacebookId());
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            // Reports the outgoing request by name on the persistent-connection channel before it
            // is made.
            EventBus.Instance.Publish<PersistentConnectionChannel.SendWWWRequestEvent>(new PersistentConnectionChannel.SendWWWRequestEvent("SendUserDataToServer"));
            WebRequest.Options options = new WebRequest.Options(requestsTimeOut);
            UpdateUserData(extraParams, new WebRequest.WebRequestCallback(delegate(WebRequest.Result result)
            {
                // Success marks the connection usable for rank fetches and stores the per-type
                // versions from the response before any rank fetch starts.
                connectionEstablied = true;
                dataRequestInProgress = false;
                UpdateLastKnownVersions(result.GetResponseAsJSON());
                if (requestRanksAtInit)
                {
                    FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
                    requestRanksAtInit = false;
                }

                FetchRanksIfDirty();
            }, delegate(WebRequest.Result result)
            {
                dataRequestInProgress = false;
                // Failure clears the flag so a later event can retry. A status code other than -1
                // outside a debug build throws with the response and code appended; with -1, or in
                // a debug build, nothing else happens.
                if (result.statusCode != -1 && !Debug.isDebugBuild)
                {
                    throw new UnityException("LeaderboardManager/UserData failed" + result.response +
                                             result.statusCode);
                }
            }), options);
        }
        
        public override void FetchRankDataFromServer(LeaderboardTypes.Types type)
        {
            // Offline, the rank request is not queued: user data is sent instead, and its success
            // callback fetches ranks next (once through requestRanksAtInit, then through
            // FetchRanksIfDirty).
            if (!connectionEstablied)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer (connectionEstablied is false)");
                SendUserDataToServer(true);
                return;
            }

            // Only one rank request runs at a time across all types; a second call while one is
            // open is dropped.
            if (rankRequestInprogress)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer (rankRequestInprogress is true)");
                return;
            }

            rankRequestInprogress = true;

            WebRequest.Options options = new WebRequest.Options(requestsTimeOut);

            // Pending points move into the request: the counter drops by the amount sent, so
            // points added while the request is open stay pending. Example: 3 pending are sent and
            // the counter goes to 0, a win meanwhile makes it 1, and on failure the 3 are added
            // back, giving 4.
            long incrementPointsForServer = GetPointsToIncrement(type);
            AddOrDeductPointsToIncrement(type, -incrementPointsForServer);
            EventBus.Instance.Publish<PersistentConnectionChannel.SendWWWRequestEvent>(new PersistentConnectionChannel.SendWWWRequestEvent("FetchRankDataFromServer"));
            // The cached rank for this type is dropped now, so until the callback stores new data
            // currentRank has no entry for it.
            currentRank.Remove(type);
            lastRanksCallFailed = false;
            GetRanks(type, new WebRequest.WebRequestCallback(delegate(WebRequest.Result result)
            {
                // A response without JSON restores the points like a failure but leaves
                // lastRanksCallFailed false and publishes no RankUpdate.
                if (result.GetResponseAsJSON() == null)
                {
                    rankRequestInprogress = false;
                    AddOrDeductPointsToIncrement(type, incrementPointsForServer);
                    // Zeroing the captured amount means any later use of it adds nothing.
                    incrementPointsForServer = 0;
                    return;
                }

                LeaderboardRanksServerData data = new LeaderboardRanksServerData(type, result.GetResponseAsJSON(), true);
                currentRank[type] = data;
                // Data about the previous leaderboard version goes to AfterRanksUpdate with its
                // reward and the currency for its rank, and that version is stored under
                // ldb_last_week_version_<type>.
                if (data.HasLastVersionData())
                {
                    AfterRanksUpdate(type, data.GetLastVersionVersion(), data.GetLastVersionReward(),
                        GetRewardCurrencyNameForRank(data.GetLastVersionRank()));
                    MHPlayerPrefs.SetPref("ldb_last_week_version_" + type, data.GetLastVersionVersion());
                }

                // The current version replaces the value UpdateLastKnownVersions stored for this
                // type.
                MHPlayerPrefs.SetPref("ldb_last_known_version_" + type, data.GetCurrentVersion());

                if (enabledLogging)
                {
                    foreach (LeaderboardRanksRow row in data.modalRanks3)
                    {
                        Debug.LogFormat("LDB Rank {0}=>{1} Points {2}=>{3} Name {4}",
                            row.visibleRankBeforeAnim, row.visibleRankAfterAnim, row.visiblePointsBeforeAnim,
                            row.visiblePointsAfterAnim, row.name);
                    }

                    if (data.HasLastVersionData())
                    {
                        Debug.LogFormat("LDB Last week #{0} points {1} magic reward: {2} ldb version {3}",
                            data.GetLastVersionRank(),
                            data.GetLastVersionPoints(), data.GetLastVersionReward(), data.GetLastVersionVersion());
                    }
                }

                // Listeners get the data just stored; the in-progress flag is cleared only after
                // publishing.
                EventBus.Instance.Publish<LeaderboardChannel.RankUpdate>(new LeaderboardChannel.RankUpdate(type,
                    currentRank[type]));

                rankRequestInprogress = false;
            }, delegate(WebRequest.Result result)
            {
                lastRanksCallFailed = true;
                rankRequestInprogress = false;
                AddOrDeductPointsToIncrement(type, incrementPointsForServer);
                incrementPointsForServer = 0;
                if (result.statusCode != -1)
                {
                    Debug.LogError("LDB /Ranks failed code " + result.statusCode + " ,error " + result.error);
                }
            }), options, incrementPointsForServer);
        }

        private void UpdateLastKnownVersions(JSONNode serverResponse)
        {
            // Each enum value is looked up by its lowercased name, e.g. GLOBAL_WEEKLY reads
            // data.leaderboards_versions.global_weekly and is stored under
            // ldb_last_known_version_GLOBAL_WEEKLY.
            foreach (LeaderboardTypes.Types type in Enum.GetValues(typeof(LeaderboardTypes.Types)))
            {
                int lastKnownVersion = serverResponse["data"]["leaderboards_versions"][type.ToString().ToLower()].AsInt;
                MHPlayerPrefs.SetPref("ldb_last_known_version_" + type, lastKnownVersion);
            }
        }

        public override CurrencyName GetRewardCurrencyNameForRank(int rank)
        {
            // The currency is Magic for every rank.
            return CurrencyName.Magic;
        }

        /// <summary>
        /// Seeds the weekly leaderboard with 36 fake users (fakeWins 1 to 4 times i 0 to 8), each
        /// name and session made distinct with the machine's user name. Per user, three requests
        /// are chained against API version 1: DeleteUser, then UserData with name and fbid, then
        /// Ranks with points, each started only from the previous one's success callback and
        /// carrying that user's session. Failures are only logged.
        /// </summary>
        public void MakeFakeUsersForWeeklyLdb()
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();

            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            paramList.Add("type", LeaderboardTypes.Types.GLOBAL_WEEKLY.ToString().ToLower());
            for (int fakeWins = 1; fakeWins < 5; fakeWins++)
            {
                for (int i = 0; i < 9; i++)
                {
                    // Copied per iteration because a for loop variable is shared by all closures;
                    // without this each Ranks request would read fakeWins after the loop ended,
                    // which is 5.
                    int wins = fakeWins;
                    string fakeSessionID = "session_fake_" + i + "_" + fakeWins + "_" + Environment.UserName;
                    string fakeName = "user_fake_" + i + "__" + fakeWins + Environment.UserName;

                    WebRequest request = new WebRequest();
                    request.Execute(GetLeaderboardApiUrl(1, "DeleteUser"), paramList, new WebRequest.WebRequestCallback(
                        delegate(WebRequest.Result result)
                        {
                            paramList["name"] = fakeName;
                            paramList["fbid"] = "100000000000001";
                            request = new WebRequest();
                            request.Execute(GetLeaderboardApiUrl(1, "UserData"), paramList,
                                new WebRequest.WebRequestCallback(
                                    delegate(WebRequest.Result result2)
                                    {
                                        // Points equal the copied win count, 1 to 4.
                                        paramList["points"] = wins.ToString();
                                        request = new WebRequest();
                                        request.Execute(GetLeaderboardApiUrl(1, "Ranks"), paramList,
                                            new WebRequest.WebRequestCallback(
                                                delegate(WebRequest.Result result3)
                                                {
                                                    Logger.Warn(
                                                        "LeaderboardMakeFakeUsers RanksUpdate with success");
                                                }, delegate(WebRequest.Result result3)
                                                {
                                                    Logger.Warn(
                                                        "LeaderboardMakeFakeUsers RanksUpdate failed" +
                                                        result3.response + result3.statusCode);
                                                }), new Dictionary<string, string>
                                            {
                                                {"client_session", fakeSessionID},
                                            },
                                            new WebRequest.Options());
                                    }, delegate(WebRequest.Result result2)
                                    {
                                        Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" +
                                                    result2.response + result2.statusCode);
                                    }), new Dictionary<string, string>
                                    {
                                        {"client_session", fakeSessionID},
                                    },
                                    new WebRequest.Options());
                        }, delegate(WebRequest.Result result)
                        {
                            Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + result.response +
                                        result.statusCode);
                        }), new Dictionary<string, string>
                        {
                            {"client_session", fakeSessionID}
                        }, new WebRequest.Options());
                }
            }
        }
    }
}
