/*
 * Turns tournament round results and undo actions into "Quest"/"Condition" analytics events, and
 * adds context to every event it logs. TournamentTracking keeps one RoundTracking per started
 * round, and the code that drives it must call RoundStarted before a round ends.
 * AtTournamentRoundEnd first stores the round's result, then derives the win, score, rematch and
 * four-king conditions from that history. The overridden LogEvent builds a LogEvent with
 * currencies, level, timestamp and extras, then publishes it on the EventBus. After a practice
 * round or a finished tournament the history is cleared and dropped, and each round end asks for
 * quest progress to be sent to the server.
 */
using Jalbelio.Diamonds;
using Jalbelio.Events;
using static Jalbelio.Events.TrackingChannel;
using Jalbelio.PiggyBank;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.QuestsV2;
using Jalbelio.SplitTests;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace AlraVex
{
    public class QuestEventsTrackingManager : TrackingBase
    {
        protected DiamondsManager diamondsManager;
        protected PiggyBankManager piggyBankManager;

        protected SplitTestsManager splitTestManager;

        protected BaseTournamentManager tournamentManager;

        TournamentTracking tournamentTracking;

        /// <summary>
        /// The two provider listeners keep the first instance delivered; later provider events for
        /// the same type are ignored, so the managers are never swapped once set. Until they
        /// arrive, LogEvent skips the A/B-test version and the round-number lookup.
        /// </summary>
        public QuestEventsTrackingManager(UserManager userManager, MagicManager magicManager, DiamondsManager diamondsManager, PiggyBankManager piggyBankManager)
        {
            this.userManager = userManager;
            this.magicManager = magicManager;
            this.diamondsManager = diamondsManager;
            this.piggyBankManager = piggyBankManager;


            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, ev =>
            {
                if (tournamentManager == null)
                {
                    tournamentManager = ev.instance;
                }
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<SplitTestsManager>>(this, ev =>
            {
                if (splitTestManager == null)
                {
                    splitTestManager = ev.instance;
                }
            });
        }

        /// <summary>
        /// The caller owns the TournamentTracking. AtTournamentRoundEnd sets this field back to
        /// null itself once the tournament or practice round is over.
        /// </summary>
        public void SetTournamentTracking(TournamentTracking tournamentTracking)
        {
            this.tournamentTracking = tournamentTracking;
        }

        public void UnsetTournamentTracking()
        {
            this.tournamentTracking = null;
        }

        /// <summary>
        /// True only when a tracking object exists and at least one round has been started in it,
        /// so callers can use GetLastRound() without a null check.
        /// </summary>
        protected bool TournamentTrackingIsValid()
        {
            if (tournamentTracking == null)
                return false;

            if (tournamentTracking.GetLastRound() == null)
                return false;

            return true;
        }

        /// <summary>
        /// Each condition block has its own try/catch, so an exception in one block is logged and
        /// the blocks after it still run. The round number taken from the event is passed as the
        /// ROUND_NUMBER extra, which keeps LogEvent from looking it up from the tournament manager.
        /// </summary>
        public void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
        {
            int roundNumber = e.lastPlayedRoundNumber;
            Dictionary<TrackingBase.Extras, string> extras;

            extras = new Dictionary<TrackingBase.Extras, string>()
            {
                {TrackingBase.Extras.ROUND_NUMBER, roundNumber.ToString()}
            };

            if (tournamentTracking != null && e.gameResult != null)
            {
                // Stores the result on the last round before any check reads it. RoundFinished
                // ignores the call when no round was started.
                tournamentTracking.RoundFinished(e.gameResult);

#region winning conditions

                try
                {
                    if (e.gameResult.IsAnyWin())
                    {
                        LogEvent("Quest", "Condition", "Round won", extras);
                    }

                    if (e.gameResult.IsAnyWin() && e.tournament.IsFinishedWithFinalePlayed())
                    {
                        LogEvent("Quest", "Condition", "Tournament won", extras);
                    }

                    // The score checks nest. A winning round scoring 154 in round 3 logs four
                    // events: "150p", "154p", "150p r3" and "154p r3". A winning score of 151 in
                    // round 2 logs only "150p".
                    if (e.gameResult.IsAnyWin() && tournamentTracking.GetLastRound().IsHighScore())
                    {
                        LogEvent("Quest", "Condition", "150p", extras);

                        if (tournamentTracking.GetLastRound().IsMaxScore())
                        {
                            LogEvent("Quest", "Condition", "154p", extras);
                        }

                        if (roundNumber == 3)
                        {
                            LogEvent("Quest", "Condition", "150p r3", extras);

                            if (tournamentTracking.GetLastRound().IsMaxScore())
                            {
                                LogEvent("Quest", "Condition", "154p r3", extras);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                try
                {
                    if (e.gameResult.IsAnyWin() && tournamentTracking.GetLastRound().usedMagic)
                    {
                        LogEvent("Quest", "Condition", "Win magic round", extras);
                    }

                    if (tournamentTracking.WonRematch())
                    {
                        LogEvent("Quest", "Condition", "Draw win", extras);
                    }

                    // These two always log, win or lose, and send the card counts as the event
                    // value rather than as a condition flag.
                    LogEvent("Quest", "Condition", "Foundation cards", (long)e.gameResult.GetLocalUserCardsSent(), extras);
                    LogEvent("Quest", "Condition", "Bonus cards sent", (long)e.gameResult.GetLocalUserCardsSentFirst(), extras);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                try
                {
                    // Skipped for practice rounds. It runs only once the finale is played, so it
                    // judges the tournament's whole round history.
                    if (!e.WasPractice() && e.tournament.IsFinishedWithFinalePlayed())
                    {
                        if (tournamentTracking.FourKingAllRounds())
                        {
                            LogEvent("Quest", "Condition", "4k all rounds", extras);
                        }
                    }
#endregion

#region cleaning

                    //CLEAN /////////////////////////////////////////////////
                    if (e.WasPractice() || e.tournament.IsFinishedWithFinalePlayed())
                    {
                        tournamentTracking.Reset();
                        tournamentTracking = null;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

#endregion
            }

            // Published on every round end, even when no tracking was set or the result was null.
            EventBus.Instance.Publish(new QuestChannel.SendQuestProgressToServer());
        }

        /// <summary>
        /// The usedUndo flag makes this log at most once per round. Null extras let LogEvent fill
        /// ROUND_NUMBER from the tournament manager when a tournament is started.
        /// </summary>
        public void AtUserUsedUndo(BoardChannel.UndoActionEventValid e)
        {
            if (TournamentTrackingIsValid() && tournamentTracking.GetLastRound().usedUndo == false)
            {
                tournamentTracking.GetLastRound().usedUndo = true;

                LogEvent("Quest", "Condition", "First undo in round", null);
            }
        }

        /// <summary>
        /// Builds the event in a fixed order: basic fields, currencies, AI level, timestamp, caller
        /// extras, then three default extras. Each default is added only when the caller did not
        /// already supply that key. If anything in building or Log throws, the method returns
        /// before publishing, so the EventBus never sees a partly built event.
        /// </summary>
        protected override void LogEvent(string category, string action, string label, long value, Dictionary<Extras, string> extras = null)
        {
            LogEvent logEvent = new LogEvent();

            try
            {
                logEvent.category = category;
                logEvent.action = action;
                logEvent.label = label;
                logEvent.value = value;

                var currencies = GetAllCurrenciesFromProject();

                if (currencies != null)
                {
                    foreach (Jalbelio.Currencies.CurrencyName name in currencies.Keys)
                    {
                        logEvent.AddCurrency(name, currencies[name]);
                    }
                }

                if (userManager == null)
                {
                    if (enabledLogging) Debug.LogWarning("LogEvent but userModel is not ready yet.");
                }
                else
                {
                    logEvent.ai_level = userManager.userPlayer.GetLevel(false);
                }

                logEvent.timestamp = DateTimeUtil.GetUnixTimestampMillis();

                //Set extras
                if (extras != null)
                {
                    foreach (var key in extras.Keys)
                    {
                        logEvent.AddExtras(key, extras[key]);
                    }
                }

                //Set ABTest version if needed
                if (logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.ABTEST_VERSION))
                {
                    if (splitTestManager != null)
                    {
                        logEvent.AddExtras(Extras.ABTEST_VERSION, splitTestManager.GetCurrentActiveSplitTestVersion());
                    }
                }

                //Set Payment Status if needed
                if (logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.PAYING_STATUS))
                {
                    logEvent.AddExtras(Extras.PAYING_STATUS, userManager.UserPayingStatus.ToString());
                }

                //Set round number if needed
                if (logEvent.extras == null || !logEvent.extras.ContainsKey(Extras.ROUND_NUMBER))
                {
                    if (tournamentManager != null && tournamentManager.IsTournamentStarted())
                    {
                        var tournamentModel = tournamentManager.GetCurrentTournamentModel();

                        if (tournamentModel != null)
                        {
                            logEvent.AddExtras(Extras.ROUND_NUMBER, tournamentModel.GetRoundNumber().ToString());
                        }
                    }
                }

                // Logged locally first, then published on the EventBus in a separate try, so a
                // publish failure does not undo the local log.
                Log(logEvent);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }

            try
            {
                EventBus.Instance.Publish(logEvent);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Throws on every call; shop tracking data is not produced by this tracker.
        /// </summary>
        protected override string GetShopTrackingData(DRADAFEN.ShopType shopType, Jalbelio.Currencies.CurrencyName currencyName, bool isMissOut)
        {
            throw new UnityException("Why are you calling GetShopTrackingData from the QuestEventsTrackingManager? DONT!");
        }

        /// <summary>
        /// Adds a currency only for managers that are set. The result is never null; with no
        /// managers it is an empty dictionary.
        /// </summary>
        public override Dictionary<Jalbelio.Currencies.CurrencyName, int> GetAllCurrenciesFromProject()
        {
            Dictionary<Jalbelio.Currencies.CurrencyName, int> list = new Dictionary<Jalbelio.Currencies.CurrencyName, int>();

            if (magicManager != null)
                list.Add(Jalbelio.Currencies.CurrencyName.Magic, magicManager.GetAvailableCurrency());

            if (diamondsManager != null)
                list.Add(Jalbelio.Currencies.CurrencyName.Diamonds, diamondsManager.GetAvailableCurrency());

            if (piggyBankManager != null)
                list.Add(Jalbelio.Currencies.CurrencyName.PiggyBank, piggyBankManager.GetAvailableCurrency());

            return list;
        }
    }

    /// <summary>
    /// Holds one round's result and flags. The magic and undo flags are set by other code during
    /// play. GetResult, IsMaxScore and IsHighScore dereference the stored result, so
    /// SetEndGameResult must have been called first.
    /// </summary>
    public class RoundTracking
    {
        protected IEndGameResult result;

        public RoundTracking()
        {
        }

        public bool usedMagic { get; set; }

        public bool usedUndo { get; set; }

        public void SetEndGameResult(IEndGameResult result)
        {
            this.result = result;
        }

        public ResultType GetResult()
        {
            return this.result.GetResult();
        }

        public bool IsMaxScore()
        {
            return this.result.GetLocalUserScore() == 154L;
        }

        /// <summary>
        /// Inclusive range: a score of 150 or 154 counts, 149 and 155 do not.
        /// </summary>
        public bool IsHighScore()
        {
            long score = result.GetLocalUserScore();
            return 150L <= score && score <= 154L;
        }
    }

    public class TournamentTracking
    {
        List<RoundTracking> rounds = new List<RoundTracking>();

        public TournamentTracking()
        {
        }

        /// <summary>
        /// Looks only at the last two rounds. For example, [.., Draw, Won4K] returns true, while
        /// [.., Won, Draw] or a single round returns false.
        /// </summary>
        public bool WonRematch()
        {
            if (rounds.Count >= 2)
            {
                RoundTracking lastRound = rounds[rounds.Count - 1];
                RoundTracking preLastRound = rounds[rounds.Count - 2];

                if (preLastRound.GetResult() == ResultType.Draw)
                {
                    if (lastRound.GetResult() == ResultType.Won || lastRound.GetResult() == ResultType.Won4K)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Draw and Won4K both pass. [Won4K, Draw, Won4K] returns true and [Won4K, Won] returns
        /// false. An empty history also returns true, because the loop never runs.
        /// </summary>
        public bool FourKingAllRounds()
        {
            foreach (var round in rounds)
            {
                if (round.GetResult() != ResultType.Draw && round.GetResult() != ResultType.Won4K)
                {
                    return false;
                }
            }

            return true;
        }

        public void RoundStarted()
        {
            rounds.Add(new RoundTracking());
        }

        /// <summary>
        /// Writes the result onto the most recently started round. If no round was started, the
        /// result is discarded.
        /// </summary>
        public void RoundFinished(IEndGameResult result)
        {
            if (rounds == null || rounds.Count == 0)
                return;

            rounds[rounds.Count - 1].SetEndGameResult(result);
        }

        public RoundTracking GetLastRound()
        {
            if (rounds == null || rounds.Count == 0)
                return null;

            return rounds[rounds.Count - 1];
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so any RoundTracking references held
        /// elsewhere keep their data.
        /// </summary>
        public void Reset()
        {
            rounds = new List<RoundTracking>();
        }
    }
}
