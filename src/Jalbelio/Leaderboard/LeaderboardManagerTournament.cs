/*
 * Tournament version of the daily CIL leaderboard. Finished tournaments add points to whichever
 * leaderboard type the types manager reports as current, and a rank fetch then sends the pending
 * points, guarded per type. Responses are parsed as API version 4 landmark data, and after each
 * rank update a reward for a finished leaderboard version is announced once, with the last viewed
 * version kept both in player prefs and in CIL custom data. Reward amounts and currencies come
 * from the rewards module, and GetLastResultText builds the localized summary of a past result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class LeaderboardManagerTournament : DailyCILLeaderboardManager
    {
        private const string localizationKeyLastResult = "LEADERBOARD_LAST_RESULT_2";
        private const string localizationKeyLastResultNoRank = "LEADERBOARD_LAST_RESULT_NO_RANK_2";
        private const string localizationKeyLastResultPiggyBank = "LEADERBOARD_LAST_RESULT_PIGGY_BANK_2";
        private const string localizationKeyLastResultNoRankPiggyBank = "LEADERBOARD_LAST_RESULT_PIGGY_BANK_NO_RANK";
        private const string lastRewardVersionKey = "ldb_last_reward_v";
        /// <summary>
        /// Both modules are resolved in AddListeners; either can be null when its module is not
        /// found.
        /// </summary>
        private LeaderboardTournamentScoreMHModule ldbScoreModule;
        private LeaderboardTournamentRewardsMHModule ldbRewardsModule;
        /// <summary>
        /// Taken from the score module in AddListeners and left null when that module is missing.
        /// </summary>
        private LeaderboardTournamentScore ldbTournamentScore;

        /// <summary>
        /// Stores the UserManager, CILManager and ILeaderboardTypes instances as their providers
        /// arrive; the CILManager arrival is what triggers the first user-data send at start-up.
        /// </summary>
        protected override void AddListeners()
        {
            ldbScoreModule = BelriLin.GetMHModule<LeaderboardTournamentScoreMHModule>();
            ldbRewardsModule = BelriLin.GetMHModule<LeaderboardTournamentRewardsMHModule>();
            EventBus.Instance.AddListener<TournamentChannel.TournamentEnded>(this, AtTournamentEnded);
            EventBus.Instance.AddListener<DocumentUpdate>(this, AtCilUpdate);
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this,
                delegate(ProviderRequestAsync<UserManager> ev) { userManager = ev.instance; });
            EventBus.Instance.AddListener<ProviderRequestAsync<CILManager>>(this,
                delegate(ProviderRequestAsync<CILManager> ev)
                {
                    cil = ev.instance;
                    SendUserDataAtStartApp(cil);
                });
            EventBus.Instance.AddListener<ProviderRequestAsync<ILeaderboardTypes>>(this,
                delegate(ProviderRequestAsync<ILeaderboardTypes> ev) { ldbTypesManager = ev.instance; });

            if (ldbScoreModule != null)
            {
                ldbTournamentScore = ldbScoreModule.GetLdbTournamentScore();
            }

            if (ShouldWaitForFacebook())
            {
                AddFacebookListeners();
            }
        }

        protected override void AtCilUpdate(DocumentUpdate ev)
        {
            // Before the first successful send, every CIL document update retries the start-up
            // send with that event's manager.
            if (!connectionEstablied)
            {
                SendUserDataAtStartApp(ev.cilManager);
                return;
            }

            // Once connected, a document whose cilID differs from ldbIdentifier triggers a fresh
            // user-data send with sendCurrentScore false.
            if (ev.cilDocument.cilID != ldbIdentifier)
            {
                Log("Cil id changed - sending user data to server");
                SendUserDataToServer(false);
            }
        }

        private void AtTournamentEnded(TournamentChannel.TournamentEnded e)
        {
            // Tournaments of type BRONZE_PED never change leaderboard points.
            if (e.tournamentModel != null &&
                e.tournamentModel.GetTournamentType() == TournamentType.BRONZE_PED)
            {
                return;
            }

            Sequence s = DOTween.Sequence();
            s.AppendInterval(Time.deltaTime); //wait one frame
            s.AppendCallback(delegate
            {
                // A win adds the full tournament score to the current type. A loss adds the latest
                // score multiplier only when it is above 0 and quitFromTree is false, or true with
                // a round number above 1. Example: quitFromTree in round 1 adds nothing; a loss in
                // round 3 with multiplier 2 adds 2 points and fetches.
                if (e.userWon)
                {
                    LeaderboardTypes.Types type = ldbTypesManager.GetCurrentLeaderboardType();
                    AddOrDeductPointsToIncrement(type, ldbTournamentScore.GetTournamentScore());
                    FetchRankDataFromServer(type);
                }
                else if (!e.quitFromTree || (e.quitFromTree && e.tournamentModel.GetRoundNumber() > 1))
                {
                    int latestScoreMultiplier = ldbTournamentScore.GetLatestScoreMultiplier();
                    if (latestScoreMultiplier > 0)
                    {
                        LeaderboardTypes.Types type = ldbTypesManager.GetCurrentLeaderboardType();
                        AddOrDeductPointsToIncrement(type, latestScoreMultiplier); // small points for a lost round 
                        FetchRankDataFromServer(type);
                    }
                }
            });
            s.Play();
        }

        public override void FetchRankDataFromServer(LeaderboardTypes.Types ldbType)
        {
            FetchRanksAllCases(ldbType);
        }

        public override void FetchRankDataFromServerWithoutScore(LeaderboardTypes.Types type)
        {
            FetchRanksAllCases(type);
        }

        /// <summary>
        /// Both fetch variants send the pending score. It is written back as an absolute value when
        /// offline; on success the sent amount is subtracted, and on failure the pending score is
        /// kept. Example: 40 pending, success gives 0, failure keeps 40.
        /// </summary>
        private void FetchRanksAllCases(LeaderboardTypes.Types type)
        {
            // The pending amount is read once, before any guard; this value is what gets sent and
            // later subtracted.
            long totalScore = GetPointsToIncrement(type);

            if (!connectionEstablied)
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer (connectionEstablied is false)");
                SetPointsAbsolute(type, totalScore);
                // Offline, user data is sent with sendCurrentScore false and the rank fetch is not
                // retried here.
                SendUserDataToServer(false);
                return;
            }

            // The guard is per type, so an open request for another type does not block this one.
            if (rankRequestInProgressTypes.Contains(type))
            {
                Debug.LogWarning("Ignored FetchRankDataFromServer - rankRequestInProgressTypes contains: " + type);
                return;
            }

            // The callback reads the counter again, so points added during the request survive a
            // success. Example: 40 sent and 5 more added meanwhile, success writes 45 - 40 = 5.
            GetRankDataFromServer(totalScore, type, success => {
                if(success)
                    SetPointsAbsolute(type, GetPointsToIncrement(type) - totalScore);
                else
                    SetPointsAbsolute(type, GetPointsToIncrement(type));
            });
        }

        protected override int GetLeaderboardApiVersion()
        {
            // Version used when building leaderboard API URLs, as in MakeFakeUsersForTowerLdb.
            return 4;
        }
        
        protected override LeaderboardRanksServerData ParseServerData(LeaderboardTypes.Types type, JSONNode serverResponse)
        {
            // Rank responses of every type are parsed as TowerLeaderboardLandmarksRanksServerData.
            return new TowerLeaderboardLandmarksRanksServerData(type, serverResponse);
        }

        public override int GetRewardAmountForRank(int rank)
        {
            // Amount and currency come from the rewards module resolved in AddListeners, so both
            // need AddListeners to have run first.
            return ldbRewardsModule.GetRewardAmountForRank(rank);
        }

        public override CurrencyName GetRewardCurrencyNameForRank(int rank)
        {
            return ldbRewardsModule.GetRewardCurrencyNameForRank(rank);
        }

        protected override void AfterRankUpdated(LeaderboardTypes.Types type, LeaderboardRanksServerData data)
        {
            // The viewed version is the larger of the local and CIL values.
            int lastLastVersionViewed = GetLastViewedRewardVersion();

            Logger.Info("Check Leaderboard reset : lastLastVersionViewed " + lastLastVersionViewed +
                        " currentLastVersion" + data.GetLastVersionVersion());

            // A reset is announced only for a newer finished version with a positive reward, and
            // the version is marked viewed before publishing so it is not announced again.
            // Example: viewed 12, data reports version 13 with reward 50: 13 is stored and
            // LeaderboardReset goes out; the next update still reporting 13 does nothing.
            if (data != null && data.HasLastVersionData() &&
                data.GetLastVersionVersion() > lastLastVersionViewed && data.GetLastVersionReward() > 0)
            {
                SetLastVersionViewed(data.GetLastVersionVersion());
                // The event's reward amount and currency are looked up from the rewards module by
                // the last rank; the server's reward only decides whether to publish.
                LeaderboardChannel.LeaderboardReset eveLdbReset = new LeaderboardChannel.LeaderboardReset(
                    data.GetLastVersionPoints(), data.GetLastVersionRank(),
                    GetRewardAmountForRank(data.GetLastVersionRank()),
                    GetRewardCurrencyNameForRank(data.GetLastVersionRank()));
                Logger.Info("OK Leaderboard reset " + eveLdbReset.score + " " + eveLdbReset.playerRank + " " +
                            eveLdbReset.reward + " " + eveLdbReset.currency);
                EventBus.Instance.Publish<LeaderboardChannel.LeaderboardReset>(eveLdbReset);
            }
        }

        public string GetLastResultText(long points, int rank, int rewardQuantity, CurrencyName currencyName)
        {
            string textLayout = "";

            // The no-rank text is used when points are 0 or less or rank is below 1, e.g. 0 points
            // at rank 5 still lands here, and it fills only number and currency. A PiggyBank
            // reward switches each branch to its own key.
            if (points <= 0 || rank < 1)
            {
                string localizationKey = localizationKeyLastResultNoRank;
                if (currencyName == CurrencyName.PiggyBank)
                {
                    localizationKey = localizationKeyLastResultNoRankPiggyBank;
                }

                textLayout = Language.Get(
                    localizationKey,
                    new Dictionary<string, string>
                    {
                        {"number", rewardQuantity.ToString()},
                        {"currency", Currency.GetCurrencyLabel(currencyName, false)}
                    }
                );
            }
            else
            {
                string localizationKey = localizationKeyLastResult;
                if (currencyName == CurrencyName.PiggyBank)
                {
                    localizationKey = localizationKeyLastResultPiggyBank;
                }

                // Points are formatted through FormattingUtils with EN_US, while rank and reward
                // quantity use plain ToString.
                textLayout = Language.Get(
                    localizationKey,
                    new Dictionary<string, string>
                    {
                        {"points", FormattingUtils.GetFormattedNumberLocalized(points, FormattingUtils.EN_US)},
                        {"rank", rank.ToString()},
                        {"number", rewardQuantity.ToString()},
                        {"currency", Currency.GetCurrencyLabel(currencyName, false)}
                    }
                );
            }

            return textLayout;
        }

        private int GetLastViewedRewardVersion()
        {
            // A missing pref reads as 0.
            int local = MHPlayerPrefs.GetPref(lastRewardVersionKey, 0);
            int server = 0;
            // The CIL value counts only when the manager, its current document, its custom data
            // and this key all exist; otherwise it stays 0.
            if (cil != null && cil.currentDocument != null && cil.currentDocument.projectCustomDataFields != null &&
                cil.currentDocument.projectCustomDataFields[lastRewardVersionKey] != null)
            {
                server = cil.currentDocument.projectCustomDataFields[lastRewardVersionKey].AsInt;
            }

            // Example: local 7 and CIL 9 give 9, so a version recorded in either place is not
            // announced again.
            return Mathf.Max(local, server);
        }

        private void SetLastVersionViewed(int version)
        {
            // Writes the version locally and publishes it as a CIL custom-data update under the
            // same key GetLastViewedRewardVersion reads from the CIL document.
            MHPlayerPrefs.SetPref(lastRewardVersionKey, version);
            EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(
                new CilEventChannel.CustomDataUpdated(lastRewardVersionKey, version.ToString(), true));
        }

        /// <summary>
        /// Seeds the current leaderboard type with numberOfUsers fake users, i starting at 1, so 0
        /// or less sends nothing. Each user gets its own ldb_id and session and goes through
        /// DeleteUser, UserData and Ranks against API version 4, each request started from the
        /// previous one's success callback; failures are only logged.
        /// </summary>
        public void MakeFakeUsersForTowerLdb(int numberOfUsers)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();

            paramList.Add("game", ConfigManager.ConfigMain.Leaderboard_game);
            paramList.Add("type", ldbTypesManager.GetCurrentLeaderboardType().ToString().ToLower());
            for (int i = 1; i <= numberOfUsers; i++)
            {
                // Copied per iteration because a for loop variable is shared by all closures; the
                // callbacks need this user's value.
                int fakeWins = i;
                string fakeLdbId = "cil_id_fake_" + i + "_" + Environment.UserName;
                string fakeSessionID = "session_fake_" + i + "_" + fakeWins + "_" + Environment.UserName;
                string fakeName = "user_fake_" + i + "__" + fakeWins + Environment.UserName;

                WebRequest request = new WebRequest();
                request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "DeleteUser"), paramList,
                    new WebRequest.WebRequestCallback(
                        delegate(WebRequest.Result result)
                        {
                            paramList["name"] = fakeName;
                            paramList["fbid"] = "fb_id_fake_111111111_" + fakeWins;
                            request = new WebRequest();
                            request.Execute(GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "UserData"), paramList,
                                new WebRequest.WebRequestCallback(
                                    delegate(WebRequest.Result result2)
                                    {
                                        // Points scale with the index: user 3 sends 3000.
                                        paramList["points"] = (fakeWins * 1000).ToString();
                                        request = new WebRequest();
                                        request.Execute(
                                            GetLeaderboardApiUrl(GetLeaderboardApiVersion(), "Ranks"),
                                            paramList,
                                            new WebRequest.WebRequestCallback(
                                                delegate(WebRequest.Result result3)
                                                {
                                                    Logger.Warn(
                                                        "LeaderboardMakeFakeUsers RanksUpdate with success");
                                                }, delegate(WebRequest.Result result3)
                                                {
                                                    Logger.Warn(
                                                        "LeaderboardMakeFakeUsers RanksUpdate failed" +
                                                        result3.response +
                                                        result3.statusCode);
                                                }),
                                            new Dictionary<string, string>
                                            {
                                                {"client_session", fakeSessionID},
                                                {"ldb_id", fakeLdbId}
                                            },
                                            new WebRequest.Options());
                                    }, delegate(WebRequest.Result result2)
                                    {
                                        Logger.Warn("LeaderboardMakeFakeUsers UserDataUpdate failed" +
                                                    result2.response + result2.statusCode);
                                    }),
                                new Dictionary<string, string>
                                {
                                    {"client_session", fakeSessionID},
                                    {"ldb_id", fakeLdbId}
                                },
                                new WebRequest.Options());
                        }, delegate(WebRequest.Result result)
                        {
                            Logger.Warn("LeaderboardMakeFakeUsers DeleteUserUpdate failed" + result.response +
                                        result.statusCode);
                        }),
                    new Dictionary<string, string>
                    {
                        {"client_session", fakeSessionID},
                        {"ldb_id", fakeLdbId}
                    },
                    new WebRequest.Options()
                );
            }
        }
    }
}
