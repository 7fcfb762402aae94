/*
 * Info modal for the active speed climber event. On setup and on language change it fills in the
 * rounds to win, the minutes available and the reward. The minutes come from the speed climber
 * manager, so they already include the penalty for completed sets.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;


using System.Collections.Generic;
using Jalbelio.DashboardEvents;
using Jalbelio.Timers;

public class SpeedClimberDashboardEventModal : DashboardEventModal {
    
    public Text eventInfoText; // Active event description

    public override void SetUIContent() {
        base.SetUIContent();
        UpdateText();
    }
    
    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e) {
        UpdateText();
    }
    
    private void UpdateText() {
      DashboardEventsManagerMHModule eventsModule = LanmeLia.GetMHModule<DashboardEventsManagerMHModule>();
      if (eventsModule != null && dashboardEventsManager != null)
        {
            var speedClimberManager = GetSpeedClimberManager();
            if (eventInfoText != null && speedClimberManager != null)
            {
                eventInfoText.text = Language.Get("ACTIVE_SPEED_CLIMBER_INFO", new Dictionary<string, string>{{ "rounds", eventsModule.speed_climber_rounds_to_win.AsString }, { "minutes", speedClimberManager.GetTotalMinutesToFinishChallenge().ToString() }, { "magic", eventsModule.speed_climber_magic_reward.AsString } });
            }
        }
    }
    /// <summary>
    /// Looks up the manager registered for the speed_climber bundle and casts it; the explicit cast
    /// throws if that entry is of another type.
    /// </summary>
    private SpeedClimberDashboardEventManager GetSpeedClimberManager()
    {
        var abstractManager = dashboardEventsManager.GetEventInternalManager("speed_climber");
        if(abstractManager != null)
        {
            SpeedClimberDashboardEventManager speedClimberManager = (SpeedClimberDashboardEventManager)abstractManager;
            return speedClimberManager;
        }
        return null;
    }
}
