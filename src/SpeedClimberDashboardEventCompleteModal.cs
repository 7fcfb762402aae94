/*
 * Completion modal for the speed climber event. On setup it subscribes for the leaderboard and
 * leaderboard-type providers. If the active event still has at least a day left, it shows a
 * countdown to the next leaderboard reset; otherwise it hides the extra texts and gives the image
 * its native size. The countdown starts only if both providers have arrived by the time
 * SetUIContent runs, and OnDestroy stops it and drops the bus listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;
using Jalbelio.DashboardEvents;
using Jalbelio.Timers;
using System.Collections.Generic;
using Jalbelio.Leaderboard;

public class SpeedClimberDashboardEventCompleteModal : DashboardEventModal {
    public Image eventImage;
    public Text eventExtraInfoText;
	public Text eventTimerStartText;
    private LeaderboardBase ldb;
    private ILeaderboardTypes ldbTypesManager;
    private SmarterCountdown countdown;

    public override void SetUIContent()
	{
		base.SetUIContent();

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, delegate (StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
        {
            ldb = ev.instance;
        });

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate (StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev)
        {
            ldbTypesManager = ev.instance;
        });

        DashboardEventsManagerMHModule eventsModule = LanmeLia.GetMHModule<DashboardEventsManagerMHModule>();
        if (eventsModule != null && dashboardEventsManager != null)
        {
            int days = 0;
            var activeEvent = dashboardEventsManager.GetActiveEvent();
            if (activeEvent != null)
            {
                days = DateTimeUtil.ConvertSecondsToDays(activeEvent.GetSecondsUntilNextChange(dashboardEventsManager.GetTimestampManager().GetServerTimestamp()));
            }

            // Zero days also covers the case of no active event, since days starts at 0.
            if (days <= 0)
            {
                eventExtraInfoText.enabled = false;
                eventTimerStartText.enabled = false;
                eventImage.SetNativeSize();
            }
            else
            {
                eventExtraInfoText.enabled = true;
                eventTimerStartText.enabled = true;
                InitCountdown();
            }

        }
       
    }

    private void InitCountdown()
    {
        if (countdown == null && ldb != null && ldbTypesManager != null)
        {
            // Without ranks for the current leaderboard type there is no reset time to count to,
            // so only the timer text is hidden.
            if (ldb.HasRanksFor(ldbTypesManager.GetCurrentLeaderboardType()) == false)
            {
                eventTimerStartText.enabled = false;
                return;
            }
            countdown = new SmarterCountdown("SpeedClimberCompleteTimerView");
            countdown.countToSeconds = ldb.GetLatestRank(ldbTypesManager.GetCurrentLeaderboardType()).GetSecondsUntilReset();
            countdown.periodsDisplayCount = 2;
            // A reset three seconds away or less is not shown. The countdown stays assigned but is
            // never started, so later calls here do nothing.
            if (countdown.countToSeconds <= 3)
            {
                eventTimerStartText.enabled = false;
                return;
            }
            countdown.StepChanged.AddListener((instance) => {
                UpdateCustomTimerCountdown(instance);
            });

            countdown.StartCount();
        }
    }

    void UpdateCustomTimerCountdown(SmarterCountdown instance)
    {
        if(eventTimerStartText != null)
        {
            // Each step rewrites the text with the translated event name and the current step as
            // text.
            eventTimerStartText.text = Language.Get("DASHBOARD_EVENT_RESTART_COUNTDOWN", new Dictionary<string, string> { { "event_name", Language.Get(eventNameKey) }, { "countdown", instance.GetCurrentStepAsText(true) } }); 
        }
    }

	protected void OnDestroy()
	{
        if (countdown != null)
        {
            countdown.StopCount();
            countdown.StepChanged.RemoveAllListeners();
            countdown.StatusChanged.RemoveAllListeners();
            countdown = null;
        }

        EventBus.Instance.RemoveAllListeners(this);
    }

}
