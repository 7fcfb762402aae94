/*
 * Keeps the player's standing on a daily leaderboard tied to the current CIL document, talking to
 * the server through WebSocket requests. The constructor adds event listeners and publishes the
 * instance as the LeaderboardBase provider. Provider events then fill in the user manager, CIL
 * manager and leaderboard-type manager, and the CIL manager's arrival starts the first user-data
 * send. A successful user-data request sets connectionEstablied and fetches ranks for the current
 * type. Rank responses are parsed into currentRank and announced with RankUpdate, and a score that
 * fails to reach the server is kept in scoreBeforeRequest for the next attempt. When config asks
 * for Facebook avatars without a Facebook connection, user data waits for a Facebook response.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Jalbelio.Events;
using Jalbelio.Currencies;
using AlraVex;
using Jalbelio.CIL;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Base;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.StickyChannel;
using LoginFailed = Jalbelio.Events.FacebookChannel.LoginFailed;

namespace Jalbelio.Leaderboard
{
    public class DailyCILLeaderboardManager : LeaderboardBase
    {
        /// <summary>
        /// Lets only one user-data request run at a time; both request callbacks clear it, so a
        /// failed send can be retried later.
        /// </summary>
        protected bool dataRequestInProgress = false;
        /// <summary>
        /// Types with a rank request in flight; another fetch for a listed type is ignored until
        /// that request's callback removes it.
        /// </summary>
        protected List<LeaderboardTypes.Types> rankRequestInProgressTypes = new List<LeaderboardTypes.Types>();
        /// <summary>
        /// These three references come from the provider listeners in AddListeners and stay null
        /// until those events arrive.
        /// </summary>
        protected AlraVex.UserManager userManager;
        protected Jalbelio.CIL.CILManager cil;
        protected ILeaderboardTypes ldbTypesManager;
        /// <summary>
        /// Highest score whose rank request failed or got no JSON; a later fetch sends it when it
        /// beats the pending points, and a parsed response resets it to 0.
        /// </summary>
        protected long scoreBeforeRequest = 0;
        /// <summary>
        /// Result of the latest round; UpdateLeaderboardWithCurrentScore does nothing while it is
        /// null.
        /// </summary>
        protected IEndGameResult lastGameresult;
        /// <summary>
        /// Set only by FacebookReady; while ShouldWaitForFacebook holds, user data is not sent
        /// until this is true.
        /// </summary>
        protected bool gotFacebookResponse = false;
        /// <summary>
        /// A successful rank response needs both round flags set to check for a missed rank-up
        /// animation, and then clears both.
        /// </summary>
        protected bool roundStarted = false;
        protected bool roundEnded = false;
        /// <summary>
        /// Cleared when any rank request ends, whether it succeeded or failed.
        /// </summary>
        protected bool switchingLeaderboardType = false;

        /// <summary>
        /// Listeners are added before the instance is published as the LeaderboardBase provider.
        /// </summary>
        public DailyCILLeaderboardManager()
        {
            AddListeners();
            // To find corresponding provider listeners use ctrl+click on StickyChannel
            EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<LeaderboardBase>(this));
        }

        /// <summary>
        /// Subscribes to rank-fetch requests, tournament round start and end, CIL document updates
        /// and the three provider announcements. Facebook listeners are added only if
        /// ShouldWaitForFacebook is true when this runs.
        /// </summary>
        protected virtual void AddListeners()
        {
            EventBus.Instance.AddListener<LeaderboardChannel.FetchRanksData>(this, AtFetchRanksData);
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundStart>(this, AtRoundStart);
            EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtRoundEnd);
            EventBus.Instance.AddListener<Jalbelio.CIL.CilEventChannel.DocumentUpdate>(this, AtCilUpdate);
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager> ev) => {

                userManager = ev.instance;
            });
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.CIL.CILManager>>(this, (Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.CIL.CILManager> ev) => {

                cil = ev.instance;
                // The CIL manager's arrival starts the first user-data send; that send still
                // aborts if the CIL has no data yet or Facebook has not answered.
                SendUserDataAtStartApp(cil);
            });
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, (Jalbelio.Events.StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev) => {

                ldbTypesManager = ev.instance;
            });
            if (ShouldWaitForFacebook())
            {
                AddFacebookListeners();
            }
        }

        protected void AtRoundStart(NavigationChannelTournament.TournamentRoundStart ev)
        {
            roundStarted = true;
        }

        /// <summary>
        /// Stores the round result before pushing it, because UpdateLeaderboardWithCurrentScore
        /// reads lastGameresult.
        /// </summary>
        protected virtual void AtRoundEnd(NavigationChannelTournament.TournamentRoundEnd ev)
        {
            roundEnded = true;
            lastGameresult = ev.gameResult;
            UpdateLeaderboardWithCurrentScore();
        }

        protected virtual void UpdateLeaderboardWithCurrentScore()
        {
            UpdateLeaderboardWithCurrentScore(
                ldbTypesManager.GetCurrentLeaderboardType());
        }

        /// <summary>
        /// Does nothing before the user-data handshake succeeds. Otherwise it sets the type's
        /// points to the local user's score and asks for ranks with a score.
        /// </summary>
        protected virtual void UpdateLeaderboardWithCurrentScore(LeaderboardTypes.Types type)
        {
            if (!connectionEstablied)
            {
                return;
            }
            if (lastGameresult != null)
            {
                SetPointsAbsolute(type, lastGameresult.GetLocalUserScore());
                FetchRankDataFromServer(type);
            }
        }

        /// <summary>
        /// Each CIL document update reruns the start-up send, which only acts while no connection
        /// is established.
        /// </summary>
        protected virtual void AtCilUpdate(Jalbelio.CIL.CilEventChannel.DocumentUpdate ev)
        {
            SendUserDataAtStartApp(ev.cilManager);
        }

        /// <summary>
        /// Works only before the connection exists. It adopts the given manager when none has been
        /// supplied, then sends user data without a score.
        /// </summary>
        protected void SendUserDataAtStartApp(CILManager manager)
        {
            if (!connectionEstablied)
            {
                if (cil == null)
                    cil = manager;
                SendUserDataToServer(false);
            }
        }

        /// <summary>
        /// Returns early when a user-data request is in flight, when the CIL is missing or has no
        /// data, or when Facebook is still awaited. Otherwise it sets ldbIdentifier from the
        /// current CIL id and builds the payload. It then sends with retries over WebSocket;
        /// sendCurrentScore picks which rank fetch follows success.
        /// </summary>
        public override void SendUserDataToServer(bool sendCurrentScore)
        {
            if (dataRequestInProgress)
            {
                return;
            }
            if (cil == null || !cil.HasData())
            {
                Log("Aborting update - no CIL");
                return;
            }
            if (ShouldWaitForFacebook() && !gotFacebookResponse)
            {
                Log("Aborting update , waiting for facebook response!");
                return;
            }
            dataRequestInProgress = true;
            Dictionary<string, string> data = new Dictionary<string, string>();
            ldbIdentifier = cil.currentDocument.cilID.ToString();
            // Name and fbid go in only when the player has a Facebook id. An exception while
            // reading the player is logged, and the request still goes out with whatever was
            // added, possibly nothing.
            try
            {
                if (userManager.userPlayer.HasFacebookId())
                {
                    Log("SendUserDataToServer add fbid ");
                    data.Add("name", userManager.userPlayer.GetFirstName());
                    data.Add("fbid", userManager.userPlayer.GetFacebookId());
                }
                else
                {
                    Log("SendUserDataToServer - don't have FB data for user "
                        + userManager.userPlayer.GetFirstName());
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Jalbelio.Events.EventBus.Instance.Publish(new PersistentConnectionChannel.SendWWWRequestEvent("SendUserDataToServer"));
            WebRequest.Options wwwOptionsUserData =
                new WebRequest.Options(requestsTimeOut);
            wwwOptionsUserData.retryRequestOnFail = true;
            wwwOptionsUserData.maxRetries = requestsMaxRetries;
            wwwOptionsUserData.requestType = WebRequest.RequestType.WebSocket;
            UpdateUserData(data,
                new WebRequest.WebRequestCallback(
                (WebRequest.Result result) =>
                {
                    // Success marks the connection established and frees the guard before
                    // fetching, so later fetches pass their connection check.
                    connectionEstablied = true;
                    dataRequestInProgress = false;
                    Log("SendUserDataToServer sendCurrentScore=" + sendCurrentScore);
                    if (sendCurrentScore)
                    {
                        FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                    }
                    else
                    {
                        FetchRankDataFromServerWithoutScore(ldbTypesManager.GetCurrentLeaderboardType());
                    }
                }
                , (WebRequest.Result result) =>
                {
                    // On failure connectionEstablied stays false, so later fetches route back
                    // here. Status -1 skips reporting; other codes go to a Bugsnag tab, then a
                    // debug build throws and a release build logs an error.
                    dataRequestInProgress = false;
                    if (result.statusCode != -1)
                    {
                        Bugsnag.ClearTab("webrequest");
                        Bugsnag.AddToTab("webrequest", "response", result.response);
                        Bugsnag.AddToTab("webrequest", "error", result.error);
                        Bugsnag.AddToTab("webrequest", "code", result.statusCode.ToString());
                        if (Debug.isDebugBuild)
                        {
                            throw new UnityException("LeaderboardManager/UserData failed "
                                + result.statusCode);
                        }
                        else
                        {
                            Logger.Error("LeaderboardManager/UserData failed " + result.statusCode);
                        }
                    }
                })
                , wwwOptionsUserData);
            
        }

        /// <summary>
        /// When not connected, this sends user data instead and returns. Success there fetches
        /// ranks without a score, and this call's points are not sent.
        /// </summary>
        public override void FetchRankDataFromServer(LeaderboardTypes.Types type)
        {
            if (!connectionEstablied)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer (connectionEstablied is false)");
                SendUserDataToServer(false);
                return;
            }

            if (rankRequestInProgressTypes.Contains(type))
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer - rankRequestInProgressTypes contains: " + type);
                return;
            }


            // Example: pending points 200 after an earlier failed send of 500 give
            // scoreBeforeRequest 500, so 500 is sent.
            long pointsToSend = GetPointsToIncrement(type);

            if (scoreBeforeRequest > pointsToSend)
            {
                pointsToSend = scoreBeforeRequest;
            }

            GetRankDataFromServer(currentScore: pointsToSend, type);
        }

        /// <summary>
        /// Same guards as FetchRankDataFromServer, but always sends a score of 0.
        /// </summary>
        public override void FetchRankDataFromServerWithoutScore(LeaderboardTypes.Types type)
        {
            if (!connectionEstablied)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServerWithoutScore (connectionEstablied is false)");
                SendUserDataToServer(false);
                return;
            }

            if (rankRequestInProgressTypes.Contains(type))
            {
                Debug.LogWarning("Ignored FetchRankDataFromServerWithoutScore - rankRequestInProgressTypes contains: " + type);
                return;
            }

            GetRankDataFromServer(currentScore: 0, type);
        }

        

        /// <summary>
        /// Marks the type busy and may drop its cached rank, depending on config. It publishes
        /// SendWWWRequestEvent, resets lastRanksCallFailed, then requests ranks with currentScore.
        /// callback gets true only after a response is parsed and published.
        /// </summary>
        protected void GetRankDataFromServer(long currentScore, LeaderboardTypes.Types type
            , Action<bool> callback = null)
        {
            rankRequestInProgressTypes.Add(type);
            WebRequest.Options wwwOptionsRank =
                new WebRequest.Options(requestsTimeOut);
            wwwOptionsRank.retryRequestOnFail = true;
            wwwOptionsRank.maxRetries = requestsMaxRetries;
            wwwOptionsRank.requestType = WebRequest.RequestType.WebSocket;

            var ldbMHModule = BelriLin.GetMHModule<LeaderboardManagerMHModule>();
            if (ldbMHModule.clear_data_on_new_request.AsBool)
            {
                currentRank.Remove(type);
            }

            Jalbelio.Events.EventBus.Instance.Publish(new PersistentConnectionChannel.SendWWWRequestEvent("FetchRankDataFromServer"));
            lastRanksCallFailed = false;
            GetRanks(type,
               new WebRequest.WebRequestCallback(
               (WebRequest.Result result) =>
               {
                   // A response without JSON is handled like a failure. The larger score is kept,
                   // the type is freed and callback gets false.
                   if (result.GetResponseAsJSON() == null)
                   {
                       if (currentScore > scoreBeforeRequest)
                       {
                           scoreBeforeRequest = currentScore;
                       }
                       rankRequestInProgressTypes.Remove(type);
                       if (callback != null)
                           callback(false);
                       return;
                   }
                   scoreBeforeRequest = 0;

                   LeaderboardRanksServerData newData = ParseServerData(type, result.GetResponseAsJSON());
                   currentRank[type] = newData;

                   // With last-version data, the reward and the currency for that rank go to
                   // AfterRanksUpdate, and the version is saved under a per-type pref key. The
                   // current version is saved on every parsed response.
                   if (newData.HasLastVersionData())
                   {
                       AfterRanksUpdate(type, newData.GetLastVersionVersion(), newData.GetLastVersionReward()
                           , GetRewardCurrencyNameForRank(newData.GetLastVersionRank()));
                       MHPlayerPrefs.SetPref("ldb_last_week_version_" + type.ToString(), newData.GetLastVersionVersion());
                   }
                   MHPlayerPrefs.SetPref("ldb_last_known_version_" + type.ToString(), newData.GetCurrentVersion());

                   int rankFromRound = -1;
                   int rankToRound = -1;

                   // Fills reward amounts for each row's rank before and after the animation. The
                   // user's row gives the from and to ranks; both stay -1 if no row is marked
                   // isUser.
                   foreach (LeaderboardRanksRow row in newData.GetRanksRowsFromAll())
                   {

                       row.visibleRewardAmountBeforeAnim = GetRewardAmountForRank(row.visibleRankBeforeAnim);
                       row.visibleRewardAmountAfterAnim = GetRewardAmountForRank(row.visibleRankAfterAnim);
                       row.visibleSecondaryRewardAmountBeforeAnim = GetSecondaryRewardAmountForRank(row.visibleRankBeforeAnim, type);
                       row.visibleSecondaryRewardAmountAfterAnim = GetSecondaryRewardAmountForRank(row.visibleRankAfterAnim, type);

                       if (row.isUser)
                       {
                           rankFromRound = row.visibleRankBeforeAnim;
                           rankToRound = row.visibleRankAfterAnim;
                       }
                   }

                   // Example: the user row going from 12 to 5 after a round started and ended
                   // gives 12 > 5, so FailedToShowRankUpAnimation is published.
                   if (roundEnded && roundStarted && rankFromRound > rankToRound)
                   {
                       EventBus.Instance.Publish(new LeaderboardChannel.FailedToShowRankUpAnimation());
                   }

                   // Both round flags are cleared on every parsed response, whether or not the
                   // event was sent.
                   roundEnded = roundStarted = false;

                   // The AfterRankUpdated hook runs before RankUpdate is published, and the type
                   // is freed only after both.
                   AfterRankUpdated(type, currentRank[type]);
                   EventBus.Instance.Publish(new LeaderboardChannel.RankUpdate(type, currentRank[type]));
                   rankRequestInProgressTypes.Remove(type);

                   if (switchingLeaderboardType)
                   {
                       switchingLeaderboardType = false;
                   }
                   if (callback != null)
                       callback(true);
               }
               , (WebRequest.Result result) =>
               {
                   // Failure sets lastRanksCallFailed and keeps the larger score for the next
                   // fetch. It frees the type, and codes other than -1 are reported through
                   // Bugsnag.
                   lastRanksCallFailed = true;
                   if (currentScore > scoreBeforeRequest)
                   {
                       scoreBeforeRequest = currentScore;
                   }

                   rankRequestInProgressTypes.Remove(type);
                   if (result.statusCode != -1)
                   {
                       Bugsnag.ClearTab("webrequest");
                       Bugsnag.AddToTab("webrequest", "response", result.response);
                       Bugsnag.AddToTab("webrequest", "error", result.error);
                       Bugsnag.AddToTab("webrequest", "code", result.statusCode.ToString());
                       Logger.DebugException(new UnityException("LDB/Ranks failed " + result.statusCode));
                   }
                   if (switchingLeaderboardType)
                   {
                       switchingLeaderboardType = false;
                   }
                   if (callback != null)
                       callback(false);
               })
               , wwwOptionsRank
               , currentScore);
        }

        /// <summary>
        /// Subclasses can supply another parser; this one builds TowerLeaderboardRanksServerData.
        /// </summary>
        protected virtual LeaderboardRanksServerData ParseServerData(LeaderboardTypes.Types type, SimpleJSON.JSONNode serverResponse)
        {
            return new TowerLeaderboardRanksServerData(type, serverResponse);
        }

        protected virtual void AfterRankUpdated(LeaderboardTypes.Types type, LeaderboardRanksServerData data)
        {

        }

        /// <summary>
        /// Default rewards: amount 0 for every rank and Magic as the currency. The secondary amount
        /// is also 0.
        /// </summary>
        public override int GetRewardAmountForRank(int rank)
        {
            return 0;
        }

        public override CurrencyName GetRewardCurrencyNameForRank(int rank)
        {
            return CurrencyName.Magic;
        }

        protected override int GetSecondaryRewardAmountForRank(int rank, LeaderboardTypes.Types ldbType)
        {
            return 0;
        }

        protected override int GetLeaderboardApiVersion()
        {
            return 2;
        }

        public LeaderboardTypes.Types GetLdbType()
        {
            return ldbTypesManager.GetCurrentLeaderboardType();
        }

        /// <summary>
        /// True only when both config modules exist, facebook_connection is false and
        /// use_facebook_avatar is true. Comparing against preferFacebook, which is true, is the
        /// same as requiring true.
        /// </summary>
        protected bool ShouldWaitForFacebook()
        {
            bool preferFacebook = true;
            CILMHModule cilModule = BelriLin.GetMHModule<CILMHModule>();
            LeaderboardManagerMHModule lbModule = BelriLin.GetMHModule<LeaderboardManagerMHModule>();
            return cilModule != null && lbModule != null
                && !cilModule.facebook_connection.AsBool
                && lbModule.use_facebook_avatar.AsBool == preferFacebook;
        }

        /// <summary>
        /// A session start that reports no connection, or arriving login user data, counts as the
        /// Facebook response.
        /// </summary>
        protected void AddFacebookListeners()
        {
            EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.SessionStart>(this, e =>
            {
                if (!e.connected)
                {
                    FacebookReady();
                }
            });
            EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginUserData>(this, e =>
            {
                FacebookReady();
            });
            EventBus.Instance.AddListener<Jalbelio.Events.FacebookChannel.LoginFailed>(this, e =>
            {
            });
        }

        /// <summary>
        /// Releases the Facebook wait and sends user data unless a connection was already set up
        /// without it.
        /// </summary>
        private void FacebookReady()
        {
            gotFacebookResponse = true;
            if (!connectionEstablied)
            {
                Log("Facebook finished! Sending user data to leaderboard!");
                SendUserDataToServer(false);
            }
            else
            {
                Log("Facebook finished after CIL! Request already done!");
            }
        }

        /// <summary>
        /// Logs only when enabledLogging is on. It prints the modalRanks3 rows' before and after
        /// ranks and points, plus the last-version summary when present.
        /// </summary>
        protected virtual void LogLeaderboardRanks(LeaderboardRanksServerData newData)
        {
            if (enabledLogging)
            {
                foreach (LeaderboardRanksRow row in newData.modalRanks3)
                {
                    Debug.LogFormat("LDB Rank {0}=>{1} Points {2}=>{3} Name {4}",
                    row.visibleRankBeforeAnim
                    , row.visibleRankAfterAnim
                    , row.visiblePointsBeforeAnim
                    , row.visiblePointsAfterAnim
                    , row.name);
                }

                if (newData.HasLastVersionData())
                {
                    Debug.LogFormat("LDB Last week #{0} points {1} magic reward: {2} ldb version {3}",
                    newData.GetLastVersionRank()
                    , newData.GetLastVersionPoints()
                    , newData.GetLastVersionReward()
                    , newData.GetLastVersionVersion());
                }
            }
        }

        /// <summary>
        /// withScore chooses between the fetch that sends points and the one that sends 0.
        /// </summary>
        private void AtFetchRanksData(LeaderboardChannel.FetchRanksData e)
        {
            if (e.withScore)
            {
                FetchRankDataFromServer(e.ldbType);
            }
            else
            {
                FetchRankDataFromServerWithoutScore(e.ldbType);
            }
        }
    }
}
