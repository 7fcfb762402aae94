/*
 * Tracks consecutive wins for the "win_streak" dashboard event and marks the event complete once
 * the count reaches the configured target. AddListeners subscribes to game-stop, leaderboard and
 * device-flag events and loads the stored count. Every change to the count is written to player
 * prefs. A win adds one; any other result except PreReshuffle clears the streak. Reaching the
 * target publishes a completed status and restarts the count. A newer leaderboard version reopens
 * an event the user had completed, and an identity switch clears the count.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.CIL;
using Jalbelio.Leaderboard;

namespace Jalbelio.DashboardEvents
{
    public class WinStreakDashboardEventManager : BelriLin, IDashboardEventInternalManager
    {
        /// <summary>
        /// Player-pref keys: the running win count, and the slug of the event those wins belong to.
        /// </summary>
        const string eventWinsKey = "winStreakEventWinsKey";
        const string eventSlugKey = "winStreakEventSlugKey";

        DashboardEventsManagerMHModule module;
        DashboardEventsManager eventsManager;

        bool listenersAdded;

        int numberOfWins;

        /// <summary>
        /// Highest leaderboard version already handled. Starting at -1 lets version 0 be handled.
        /// </summary>
        int lastLeaderboardResetVersion = -1;

        public WinStreakDashboardEventManager()
        {
            if(!listenersAdded)
            {
                listenersAdded = true;
                AddListeners();
            }
        }

        bool IsEventActive(out string eventSlug)
        {
            Logger.Info("Checking if event is active");
            if(eventsManager != null)
            {
                var activeEvent = eventsManager.GetActiveEvent();
                if(activeEvent != null)
                {
                    // Matches only an uncompleted win_streak event, so wins stop counting once the
                    // user has completed it.
                    if(activeEvent.functionalityBundle == "win_streak" && !activeEvent.IsEventCompletedByUser())
                    {
                        eventSlug = activeEvent.slug;
                        return true;
                    }
                }
            }

            eventSlug = null;
            return false;
        }

        bool IsEventActiveAndCompleted(out string eventSlug)
        {
            if(eventsManager != null)
            {
                var activeEvent = eventsManager.GetActiveEvent();
                if(activeEvent != null)
                {
                    if(activeEvent.functionalityBundle == "win_streak" && activeEvent.IsEventCompletedByUser())
                    {
                        eventSlug = activeEvent.slug;
                        return true;
                    }
                }
            }

            eventSlug = null;
            return false;
        }

        #region IDashboardEventInternalManager
        public void AddListeners()
        {
            module = GetMHModule<DashboardEventsManagerMHModule>();
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, e => {
                eventsManager = e.instance;
            });
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(
                this, 
                e =>
                {
                    // Only a TowerLeaderboardManager can report a past reset; any other provider
                    // is ignored.
                    var manager = e.instance as TowerLeaderboardManager;
                    if(manager == null)
                    {
                        return;
                    }

                    LastLeaderboardData lastLeaderboardData;
                    if(manager.HasReset(out lastLeaderboardData))
                    {
                        // Both this path and AtLeaderboardReset go through CheckReset, whose
                        // version check handles each reset only once.
                        CheckReset(lastLeaderboardData.lastVersion);
                    }
                }
            );
            EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardReset>(this, AtLeaderboardReset);
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, AtCilResetDeviceFlags);
            numberOfWins = GetWinsFromStorage();
        }
        public void RemoveListeners()
        {
            // Clears and saves a zero count before unsubscribing.
            Reset();
            EventBus.Instance.RemoveAllListeners(this);
        }
        public string GetManagerEventBundle()
        {
            return "win_streak";
        }

        public int GetCurrentProgress()
        {
            return numberOfWins;
        }
        public int GetRequiredProgress()
        {
            return module.win_streak_rounds_to_win.AsInt;
        }
        #endregion

        void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            string currentEventSlug;
            if(e.gameResult != null && IsEventActive(out currentEventSlug))
            {
                if(e.gameResult.IsAnyWin())
                {
                    // Runs before the increment, so wins left over from a different event are
                    // cleared and the count restarts at 1.
                    CheckOldEventData(currentEventSlug);
                    numberOfWins++;
                    SaveWinsOnStorage(numberOfWins);
                    CheckWins(currentEventSlug);
                }
                else if(e.gameResult.GetResult() != ResultType.PreReshuffle)   // lose
                {
                    Reset();
                }
            }
        }

        void AtLeaderboardReset(LeaderboardChannel.LeaderboardReset e)
        {
            if(eventsManager == null)
            {
                return;
            }
            if(e.lastLeaderboardData == null)
            {
                return;
            }

            int lastLdbVersion = e.lastLeaderboardData.lastVersion;

            CheckReset(lastLdbVersion);
        }

        void CheckReset(int newVersion)
        {
            if(eventsManager == null)
            {
                return;
            }

            // Same or older versions are ignored. For example, with 4 already handled, a second
            // report of 4 does nothing and 5 proceeds.
            if(lastLeaderboardResetVersion >= newVersion)
            {
                return;
            }

            lastLeaderboardResetVersion = newVersion;
            string eventSlug;
            if(IsEventActiveAndCompleted(out eventSlug))
            {
                // Reopens the completed event for the new leaderboard period and starts its streak
                // from zero.
                EventBus.Instance.Publish(new DashboardEventsChannel.SetEventCompleteStatus(eventSlug, false));
                Reset();
            }
        }

        void AtCilResetDeviceFlags( CilEventChannel.ResetDeviceFlags ev )
        {
            if( ev.isFromIdentitySwitch )
            {
                Reset();
            }
        }

        public void Reset()
        {
            numberOfWins = 0;
            SaveWinsOnStorage(0);
        }

        void CheckWins(string activeEventSlug)
        {
            Logger.Info("Checking Wins " + numberOfWins + " " + GetRequiredProgress());
            // Example: with a target of 3, the third straight win makes numberOfWins 3, so the
            // event is marked complete and the count goes back to 0.
            if(numberOfWins >= GetRequiredProgress())
            {
                EventBus.Instance.Publish(new DashboardEventsChannel.SetEventCompleteStatus(activeEventSlug, true));
                Reset();
            }
            // Saved even after a completion reset, so CheckOldEventData can tell later wins apart
            // from wins for another event.
            MHPlayerPrefs.SetPref(eventSlugKey, activeEventSlug);
        }

        void CheckOldEventData(string currentActiveEventSlug)
        {
            string lastActiveEventSlug = MHPlayerPrefs.GetPref(eventSlugKey, string.Empty);
            // With no slug stored yet there is nothing to compare, so any saved count is kept.
            if(string.IsNullOrEmpty(lastActiveEventSlug))
            {
                return;
            }

            if(currentActiveEventSlug != lastActiveEventSlug)
            {
                Reset();
            }
        }

        void SaveWinsOnStorage(int numberOfWins)
        {
            MHPlayerPrefs.SetPref(eventWinsKey, numberOfWins);
        }

        int GetWinsFromStorage()
        {
            return MHPlayerPrefs.GetPref(eventWinsKey, 0);
        }


    }
}
