/*
 * Shows the completed state of the win-streak dashboard event, and can add a countdown to the next
 * leaderboard reset. SetUIContent subscribes to the leaderboard and leaderboard-type providers. It
 * then uses the active event's remaining days to decide whether the extra info and timer texts are
 * shown. InitCountdown builds the countdown only after both providers have delivered an instance.
 * Each countdown step rewrites the timer text, and OnDestroy stops the countdown and removes every
 * event-bus listener owned by this modal.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Timers;
using Jalbelio.Leaderboard;
using Jalbelio.Base;

namespace Jalbelio.DashboardEvents
{
    public class WinStreakDashboardEventCompleteModal : DashboardEventModal
    {
        [SerializeField] public Text eventExtraInfoText;
        [SerializeField] public Text eventTimerStartText;

        /// <summary>
        /// Set by provider callbacks. While either field is still null, InitCountdown does nothing.
        /// </summary>
        LeaderboardBase ldb;
        ILeaderboardTypes ldbTypesManager;

        SmarterCountdown countdown;

        public override void SetUIContent()
        {
            base.SetUIContent();
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(
                this,
                ev => ldb = ev.instance
            );
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(
                this,
                ev => ldbTypesManager = ev.instance
            );

            DashboardEventsManagerMHModule ldrModule = LanmeLia.GetMHModule<DashboardEventsManagerMHModule>();
            if(ldrModule != null && dashboardEventsManager != null)
            {
                int days = 0;
                var activeEvent = dashboardEventsManager.GetActiveEvent();
                if(activeEvent != null)
                {
                    // Whole days until the active event's next change, measured against the server
                    // timestamp rather than the device clock.
                    days = DateTimeUtil.ConvertSecondsToDays(activeEvent.GetSecondsUntilNextChange(dashboardEventsManager.GetTimestampManager().GetServerTimestamp()));
                }
                

                // With no active event, days stays 0, so both texts are hidden just as they are
                // when the event changes within the day.
                if(days <= 0)
                {
                    eventExtraInfoText.enabled = false;
                    eventTimerStartText.enabled = false;
                }
                else
                {
                    eventExtraInfoText.enabled = true;
                    eventTimerStartText.enabled = true;
                    InitCountdown();
                }
            }

        }

        void InitCountdown()
        {
            // The null check on countdown means repeated SetUIContent calls create at most one
            // countdown.
            if(countdown == null && ldb != null && ldbTypesManager!= null)
            {
                // With no ranks for the current leaderboard type there is no reset time to count
                // to, so only the timer text is hidden.
                if(!ldb.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()))
                {
                    eventTimerStartText.enabled = false;
                    return;
                }
                countdown = new SmarterCountdown("WinStreakCompleteTimerView");
                countdown.countToSeconds = ldb.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType()).GetSecondsUntilReset();
                countdown.periodsDisplayCount = 2;
                // If the reset is three seconds away or less, the timer text is hidden and the
                // countdown is never started.
                if(countdown.countToSeconds <= 3)
                {
                    eventTimerStartText.enabled = false;
                    return;
                }
                countdown.StepChanged.AddListener(instance => UpdateCustomTimerCountdown(instance));
                countdown.StartCount();
            }
        }

        void UpdateCustomTimerCountdown(SmarterCountdown instance)
        {
            // The message combines the localized event name with the countdown's current step
            // text.
            if(eventTimerStartText != null)
                eventTimerStartText.text = Language.Get(
                    "DASHBOARD_EVENT_RESTART_COUNTDOWN",
                    new Dictionary<string,string>
                    {
                        {   "event_name",   Language.Get(eventNameKey)  },
                        { "countdown", instance.GetCurrentStepAsText()}
                    }
                );
        }

        protected void OnDestroy()
        {
            // Stopping the countdown and clearing both of its listener lists keeps step callbacks
            // from reaching this destroyed modal.
            if(countdown != null)
            {
                countdown.StopCount();
                countdown.StepChanged.RemoveAllListeners();
                countdown.StatusChanged.RemoveAllListeners();
                countdown = null;
            }
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
