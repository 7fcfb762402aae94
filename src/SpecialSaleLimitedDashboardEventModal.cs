/*
 * Sets the limited special sale modal's subtitle to the translated limited-offer label followed by
 * the number of packages left, both on UI setup and on language change.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;


using System.Collections.Generic;
using Jalbelio.DashboardEvents;
using Jalbelio.Timers;
using Jalbelio.Leaderboard;
using AlraVex;
using Jalbelio.TimestampManager;

public class SpecialSaleLimitedDashboardEventModal : DashboardEventModal {
    
    public Text subTitle;
    
    public override void SetUIContent() {
        base.SetUIContent();
        UpdateText();
    }
    
    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e) {
        UpdateText();
    }
    
    private void UpdateText() {
        if (dashboardEvent.functionalityBundle == "special_sale_limited")
        {
            // Only the special_sale_limited bundle gets this text; the current limited supply
            // fills the number placeholder.
            subTitle.text = Language.Get("LIMITED_OFFER") + " " + Language.Get("SPECIAL_SALE_PACKAGES_LEFT", new Dictionary<string, string>{{"number", dashboardEvent.GetCurrentLimitedSupply().ToString()}});
        }
    }
}
