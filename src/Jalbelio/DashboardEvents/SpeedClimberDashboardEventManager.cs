/*
 * Runs the speed climber dashboard challenge, in which the player must win a configured number of
 * games before a countdown ends, and each completed set shortens the time for the next one.
 * Collaborators arrive through provider events on the event bus and are kept in fields. Game,
 * pause/resume, leaderboard reset and event status events then drive the state. Wins, seconds
 * left, pause timestamp, event slug, completed sets and a started flag are written to player prefs
 * so a run survives restarts. Only InitTimer creates the countdown and only StopTimer tears it
 * down, while completion and reopening are reported by publishing SetEventCompleteStatus.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.CIL;
using Jalbelio.DashboardEvents;
using Jalbelio.Base;

using Jalbelio.Timers;
using Jalbelio.TimestampManager;
using DG.Tweening;
using Jalbelio.Leaderboard;
using Jalbelio.BoardV2;
using AlraVex;

namespace Jalbelio.DashboardEvents
{
    /// <summary>
    /// Holds at most one run at a time: a non-null eventCountdown means the run's timer exists, and
    /// numberOfWins at -1 means no run has loaded its wins yet.
    /// </summary>
    public class SpeedClimberDashboardEventManager : BelriLin, IDashboardEventInternalManager
	{
        /// <summary>
        /// Pref keys for the persisted run, one per Save/Get pair below; renaming a key makes its
        /// stored value read back as the default.
        /// </summary>
        static string speedClimberLoseFocusTimestampKey = "speedClimberLoseFocusTimestampKey";
        static string speedClimberEventTimetKey = "speedClimberEventTimetKey";
        static string speedClimberEventWinsKey = "speedClimberEventWinsKey";
        static string speedClimberEventSlugKey = "speedClimberEventSlugKey";
        static string speedClimberCompletedSetsKey = "speedClimberCompletedSetsKey";
        static string speedClimberChallengeStartedKey = "speedClimberChallengeStartedKey";

        private ITournament tournamentModel;

        private BaseTournamentManager tournamentManager;
        private TowerLeaderboardManager ldbManager;
        private ILeaderboardTypes ldbTypesManager;
        private DashboardEventsManager eventsManager;
        private ITimestampManager timestampManager;
        private SmarterCountdown eventCountdown;
        /// <summary>
        /// -1 marks that no run is loaded. InitTimer sets up a run only from this value and reads
        /// the stored wins, and ResetValues puts it back to -1.
        /// </summary>
        private int numberOfWins = -1;
        /// <summary>
        /// Highest leaderboard version CheckReset has acted on; starting at -1 lets any first
        /// version of 0 or more through.
        /// </summary>
        private int lastLeaderboardResetVersion = -1;
        private DashboardEventsManagerMHModule dashboardEventModule;

        private bool listenersAdded = false;
        /// <summary>
        /// Sets finished in time; each one takes speed_climber_time_penalty minutes off the next
        /// run (see GetTotalMinutesToFinishChallenge).
        /// </summary>
        private int completedSetsCount = 0;

        public SpeedClimberDashboardEventManager()
		{
			if (listenersAdded == false  )
			{
				listenersAdded = true;
				//add core listeners
				AddListeners();

                //Wait for the current module to start properly and then request a timer
                Sequence sequence = DOTween.Sequence();
                // InitTimer runs 5 seconds after construction. It creates no countdown while
                // eventsManager is still null, and the board-ready listeners below call it again.
                sequence.AppendInterval(5f);
                sequence.AppendCallback(() => {
                    InitTimer();
                });
                sequence.Play();
            }
		}

		public void AddListeners ()
		{
            // Read before any InitTimer so the minute penalty already counts sets finished in
            // earlier sessions.
            completedSetsCount = GetTotalCompletedSetsFromStorage();
            dashboardEventModule = GetMHModule<DashboardEventsManagerMHModule>();

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, delegate (StickyChannel.ProviderRequestAsync<DashboardEventsManager> ev)
            {
                eventsManager = ev.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, delegate (StickyChannel.ProviderRequestAsync<LeaderboardBase> e) {
                ldbManager = (TowerLeaderboardManager)e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate (StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev)
            {
                ldbTypesManager = ev.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ITimestampManager>>(this, delegate (StickyChannel.ProviderRequestAsync<ITimestampManager> e) {
                timestampManager = e.instance;
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate (StickyChannel.ProviderRequestAsync<BaseTournamentManager> e) {
                tournamentManager = e.instance;
            });


            // A device flag reset wipes everything, including the stored completed-sets count,
            // through fullReset.
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, delegate (CilEventChannel.ResetDeviceFlags ev) {
                completedSetsCount = 0;
                ResetValues(true);
                StopTimer();
            });

            // Checks the leaderboard manager's own reset record when it is provided, so CheckReset
            // can run even without a LeaderboardReset event.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, delegate (StickyChannel.ProviderRequestAsync<LeaderboardBase> e) {
				var manager = e.instance as TowerLeaderboardManager;
				if (manager == null)
				{
					return;
				}
				LastLeaderboardData lastData = null;
				if (manager.HasReset(out lastData))
				{
					CheckReset(lastData.lastVersion);
				}
			});

            EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardReset>(this, AtLeaderboardReset);

		    EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, delegate (DashboardEventsChannel.EventStatusChanged e) {

                // && binds tighter than ||, so this resets when there is no manager or no active
                // event, or when the active event is speed_climber and no longer Active; an active
                // event of another bundle resets nothing.
                if (eventsManager == null || eventsManager.GetActiveEvent() == null ||
                    eventsManager.GetActiveEvent().functionalityBundle == "speed_climber" && eventsManager.GetActiveEventStatus() != DashboardEvent.Status.Active)
                {
                    completedSetsCount = 0;
                    ResetValues();
                    StopTimer();
                }
            });

            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, delegate (GameChannel.BoardReadyAfterInitPlayer e) {
                InitTimer();
            });

            EventBus.Instance.AddListener<BoardV2Channel.BoardReadyAfterInitPlayer>(this, delegate (BoardV2Channel.BoardReadyAfterInitPlayer e) {
                InitTimer();
            });

            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, delegate (GameChannel.BeforeStopGame e) {
                // Wins count only while the countdown is Started, so a game ended before the timer
                // exists or after it stops adds nothing.
                if (e.gameResult != null && e.gameResult.IsAnyWin() && eventCountdown != null && eventCountdown.CurrentStatus ==  SmarterCountdown.Status.Started)
                {
                    numberOfWins++;
                    var currentEvent = eventsManager.GetActiveEvent();
                    // Example: with 3 rounds to win and the counter at 2, a win makes it 3 and
                    // completes the set; from 1 it becomes 2 and is only saved. Completion also
                    // needs ldbTypesManager.
                    if (numberOfWins >= GetRequiredProgress() && ldbTypesManager != null)
                    {
                        completedSetsCount++;
                        // ResetValues without fullReset stores the already incremented
                        // completedSetsCount, so the next run gets the extra penalty.
                        ResetValues();
                        StopTimer();

                        // Published only if the event is not already marked completed by the user.
                        if (currentEvent != null && currentEvent.functionalityBundle == "speed_climber" && !currentEvent.IsEventCompletedByUser())
                        {
                            EventBus.Instance.Publish(new DashboardEventsChannel.SetEventCompleteStatus(currentEvent.slug, true));
                            Logger.Info("Speed climber complete - show toast and pay reward!");
                        }
                    } else
                    {
                        // Stores wins, remaining seconds and slug so a restart resumes this run
                        // instead of starting over.
                        SaveWinsOnStorage(numberOfWins, completedSetsCount);
                        SaveSecondsLeftOnStorage(eventCountdown.GetCurrentTime());
                        if (currentEvent != null)
                        {
                           SaveCurrentEventSlugOnStorage(currentEvent.slug);
                        }
                    }
                }
            });
            // Stores the remaining seconds and the server time of pausing;
            // CheckIfTimeExpiredToResetValues uses both on resume to work out the time spent away.
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, delegate (ApplicationChannel.ApplicationPaused e) {
                if (eventCountdown != null)
                {
                    SaveSecondsLeftOnStorage(eventCountdown.GetCurrentTime());
                }
                if (timestampManager != null)
                {
                    SaveLoseFocusTimestampOnStorage(timestampManager.GetServerTimestamp());
                }

                if (eventsManager != null && eventsManager.GetActiveEvent() != null)
                {
                    SaveCurrentEventSlugOnStorage(eventsManager.GetActiveEvent().slug);
                }
            });

            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, delegate (ApplicationChannel.ApplicationResumed e) {
                CheckIfTimeExpiredToResetValues();
            });
        }

	    private void AtLeaderboardReset(LeaderboardChannel.LeaderboardReset e)
	    {
	        if (e.lastLeaderboardData == null)
	        {
	            return;
	        }
	        var lastVersion = e.lastLeaderboardData.lastVersion;
            CheckReset(lastVersion);
	    }

	    /// <summary>
	    /// Acts only on a version newer than the last one handled: with 4 handled, version 4 is
	    /// ignored and 5 is recorded. A completed speed climber event is then reopened by clearing
	    /// the started flag, publishing an incomplete status and wiping the run.
	    /// </summary>
	    private void CheckReset(int newVersion)
		{
			if (eventsManager == null)
			{
				return;
			}
			if (lastLeaderboardResetVersion >= newVersion)
			{
				return;
			}
			lastLeaderboardResetVersion = newVersion;
			var activeEvent = eventsManager.GetActiveEvent();
			if (activeEvent != null && activeEvent.functionalityBundle == "speed_climber" && activeEvent.IsEventCompletedByUser())
			{
			    SaveChallengeStartedOnStorage(false);
				EventBus.Instance.Publish(new DashboardEventsChannel.SetEventCompleteStatus(activeEvent.slug, false));
                ResetValues();
                StopTimer();
			}
		}


	    /// <summary>
	    /// Removes every listener registered with this instance as owner and clears listenersAdded.
	    /// </summary>
	    public void RemoveListeners ()
		{
            EventBus.Instance.RemoveAllListeners(this);
			listenersAdded = false;
		}

		public string GetManagerEventBundle ()
		{
			return "speed_climber";
		}

		/// <summary>
		/// -1 while no run is loaded, otherwise the wins in the current set.
		/// </summary>
		public int GetCurrentProgress ()
		{
            return  numberOfWins;
		}

		public int GetRequiredProgress ()
		{
            if (dashboardEventModule != null)
            {
                return dashboardEventModule.speed_climber_rounds_to_win.AsInt;
            }
            return -1;
		}

        public SmarterCountdown GetCustomTimer()
        {
            return eventCountdown;
        }

        public bool HasCustomTimer()
        {
            return eventCountdown != null;
        }

        public bool IsCustomTimerRunning()
        {
            return eventCountdown != null && eventCountdown.CurrentStatus == SmarterCountdown.Status.Started;
        }

        /// <summary>
        /// Base minutes minus one penalty per completed set, e.g. 30 minutes, penalty 5 and 2 sets
        /// give 20. A result of zero or less, with no seconds stored, leaves
        /// GetCountdownSecondsLeft with no positive time, so InitTimer starts no countdown.
        /// </summary>
        public int GetTotalMinutesToFinishChallenge()
        {
            var totalTimeToFinishChallengeInMinutes = 0;
            var minutes = dashboardEventModule.speed_climber_minutes_left.AsInt;
            if (completedSetsCount > 0)
            {
                totalTimeToFinishChallengeInMinutes = minutes - (dashboardEventModule.speed_climber_time_penalty.AsInt * completedSetsCount);
            } else
            {
                totalTimeToFinishChallengeInMinutes = minutes;
            }
            return totalTimeToFinishChallengeInMinutes;
        }

        /// <summary>
        /// Wipes the stored run, including completed sets, when the active event's slug differs
        /// from the saved one, so progress does not carry over from another event.
        /// </summary>
        private void CheckIfDifferentSlugToResetValues()
        {
            if (eventsManager != null && eventsManager.GetActiveEvent() != null)
            {
                var slugToCheck = eventsManager.GetActiveEvent().slug;
                string lastEventSlug = GetLastEventSlugFromStorage();
                if (slugToCheck != lastEventSlug)
                {
                    SaveChallengeStartedOnStorage(false);
                    ResetValues(true);
                }
            }
        }

        /// <summary>
        /// Takes the time spent away off the stored seconds left. Example: paused at 1000 with 300
        /// left and resumed at 1100, it stores 200; resumed at 1400, the 400 seconds away exceed
        /// 300, so the run is wiped and the timer stopped.
        /// </summary>
        private void CheckIfTimeExpiredToResetValues()
        {
            if (timestampManager != null)
            {
                var currentTimestamp = timestampManager.GetServerTimestamp();
                int lastPausedTimestamp = GetLoseFocusTimestampFromStorage();
                int lastSecondsLeft = GetSecondsLeftFromStorage();
                int pausedDurationInSeconds = (currentTimestamp - lastPausedTimestamp);
                if (pausedDurationInSeconds > lastSecondsLeft)
                {
                    ResetValues();
                    StopTimer();
                }
                else
                {
                    var secondsLeft = Mathf.Max(0, lastSecondsLeft - pausedDurationInSeconds);
                    SaveSecondsLeftOnStorage(secondsLeft);
                }
            }
        }

        /// <summary>
        /// Builds a countdown only when none exists and the tournament is not in a continue round.
        /// The slug and expiry checks run first so that stale values are cleared before the wins
        /// and seconds are read back. finishedCallback runs after the run is wiped once time runs
        /// out.
        /// </summary>
        private void InitTimer(System.Action finishedCallback = null)
        {
            if (eventCountdown == null && !IsContinueRound())
            {
                CheckIfDifferentSlugToResetValues();
                CheckIfTimeExpiredToResetValues();
                if (eventsManager != null)
                {
                    var currentEvent = eventsManager.GetActiveEvent();
                    // If no seconds remain, numberOfWins stays loaded and the method returns, so
                    // later calls skip setup until ResetValues sets it back to -1.
                    if (currentEvent != null && currentEvent.functionalityBundle == "speed_climber" && eventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active && numberOfWins == -1) // means we are starting a new challenge
                    {
                        SaveChallengeStartedOnStorage(true);
                        numberOfWins = GetWinsFromStorage();
                        var countdownSecondsLeft = GetCountdownSecondsLeft();
                        if (countdownSecondsLeft <= 0)
                        {
                            return;
                        }

                        eventCountdown = new SmarterCountdown("Countdown_SpeedClimberEvent");
                        eventCountdown.countToSeconds = countdownSecondsLeft;
                        eventCountdown.periodsDisplayCount = 2;

                        eventCountdown.StatusChanged.AddListener((status) => {
                            if (status == SmarterCountdown.Status.Finished)
                            {
                                ResetValues();
                                StopTimer();
                                if (finishedCallback != null)
                                    finishedCallback();
                            }
                        });

                        eventCountdown.StepChanged.AddListener((counter) => {
                            // The dashboard label is hidden in the last two seconds and asked to
                            // show on every other step.
                            if (counter.GetCurrentTime() <= 2)
                            {
                                Jalbelio.Events.EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventHideLabel(eventsManager.GetActiveEvent()));
                            } else
                            {
                                Jalbelio.Events.EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventTryShowLabel(eventsManager.GetActiveEvent()));
                            }
                        });

                        eventCountdown.StartCount();

                    }
                }
            }
        }

        /// <summary>
        /// Listeners are removed so the dropped countdown no longer calls into this manager, and
        /// the null field lets InitTimer build a new countdown.
        /// </summary>
        private void StopTimer()
        {
            if (eventCountdown != null)
            {
                eventCountdown.StopCount();
                eventCountdown.StepChanged.RemoveAllListeners();
                eventCountdown.StatusChanged.RemoveAllListeners();
                eventCountdown = null;
                Jalbelio.Events.EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventHideLabel(eventsManager.GetActiveEvent()));
            }
            
        }

        /// <summary>
        /// Saving the remainder means a later InitTimer starts from the paused value rather than a
        /// full set.
        /// </summary>
        private void PauseTimer()
        {
            if (eventCountdown != null)
            {
                eventCountdown.PauseCount();
                SaveSecondsLeftOnStorage(eventCountdown.GetCurrentTime());
            }
        }

        private void ResumeTimer()
        {
            if (eventCountdown != null)
            {
                eventCountdown.ResumeCount();
            }
        }

        /// <summary>
        /// Uses the stored remainder if it is positive, otherwise the full set time in seconds, and
        /// then caps it by the seconds until the active event changes. Example: with nothing stored
        /// and 20 minutes this gives 1200, and with the event changing in 900 seconds it returns
        /// 900. Returns 0 when the event is not Active.
        /// </summary>
        private int GetCountdownSecondsLeft()
        {
            var savedSecondsLeft = 0;
            if (GetSecondsLeftFromStorage() > 0)
            {
                savedSecondsLeft = GetSecondsLeftFromStorage();
            } else if (dashboardEventModule != null)
            {
                savedSecondsLeft = GetTotalMinutesToFinishChallenge() * 60;
            }

            if (eventsManager.GetActiveEventStatus() != DashboardEvent.Status.Active)
            {
                return 0;
            }

            var total = eventsManager.GetActiveEvent().GetSecondsUntilNextChange(eventsManager.GetTimestampManager().GetServerTimestamp());
            savedSecondsLeft = System.Math.Min(total, savedSecondsLeft);

            return savedSecondsLeft;
        }

        /// <summary>
        /// Clears the in-memory wins and the stored wins, seconds, pause timestamp and slug. Stored
        /// completed sets are kept unless fullReset is set; the completedSetsCount field is left
        /// alone, so callers that want it cleared zero it first.
        /// </summary>
        private void ResetValues (bool fullReset = false)
        {
            numberOfWins = -1;
            SaveWinsOnStorage(0, fullReset ? 0 : completedSetsCount);
            SaveSecondsLeftOnStorage(0);
            SaveLoseFocusTimestampOnStorage(0);
            SaveCurrentEventSlugOnStorage(string.Empty);
        }


        private int GetCurrentLeaderboardVersion()
        {
            if (ldbManager != null)
            {
             return ldbManager.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType()).GetCurrentVersion();
            }
            return -1;
        }

        /// <summary>
        /// Also refreshes tournamentModel. Reports a continue round only when the started flag is
        /// set, the current round is a continue and both the stored wins and seconds are 0;
        /// InitTimer then creates no countdown.
        /// </summary>
        private bool IsContinueRound()
        {

            if (tournamentManager != null)
            {
                tournamentModel = tournamentManager.GetCurrentTournamentModel();
            }
            if (!GetChallengeStartedFromStorage())
            {
                return false;
            }

            if (tournamentModel != null && tournamentModel.CurrentRoundIsContinue() == true && GetWinsFromStorage() == 0 && GetSecondsLeftFromStorage() == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The second argument is the completed-sets count, not a win total.
        /// </summary>
        private void SaveWinsOnStorage (int numberOfWins, int totalNumberOfWins)
        {
            MHPlayerPrefs.SetPref(speedClimberEventWinsKey, numberOfWins);
            MHPlayerPrefs.SetPref(speedClimberCompletedSetsKey, totalNumberOfWins);
        }

        private int GetWinsFromStorage()
        {
            return MHPlayerPrefs.GetPref(speedClimberEventWinsKey, 0);
        }

        private int GetTotalCompletedSetsFromStorage()
        {
            return MHPlayerPrefs.GetPref(speedClimberCompletedSetsKey, 0);
        }

        private void SaveSecondsLeftOnStorage(int secondsLeft)
        {
            MHPlayerPrefs.SetPref(speedClimberEventTimetKey, secondsLeft);
        }

        private int GetSecondsLeftFromStorage()
        {
            return MHPlayerPrefs.GetPref(speedClimberEventTimetKey, 0);
        }

        private void SaveLoseFocusTimestampOnStorage(int currentTimestamp)
        {
            MHPlayerPrefs.SetPref(speedClimberLoseFocusTimestampKey, currentTimestamp);
        }

        private int GetLoseFocusTimestampFromStorage()
        {
            return MHPlayerPrefs.GetPref(speedClimberLoseFocusTimestampKey, 0);
        }
        private void SaveCurrentEventSlugOnStorage(string eventSlug)
        {
            MHPlayerPrefs.SetPref(speedClimberEventSlugKey, eventSlug);
        }

        private string GetLastEventSlugFromStorage()
        {
            return MHPlayerPrefs.GetPref(speedClimberEventSlugKey, string.Empty);
        }

        private void SaveChallengeStartedOnStorage(bool challengeStarted)
        {
            MHPlayerPrefs.SetPref(speedClimberChallengeStartedKey, challengeStarted);
        }

        private bool GetChallengeStartedFromStorage()
        {
            return MHPlayerPrefs.GetPref(speedClimberChallengeStartedKey, false);
        }

    }
	
}
