/*
 * Renders the active-event modal's three texts: event-wide supply progress, the player's own
 * contribution, and a fixed reward line. The texts are rebuilt after the base content is set and
 * again on each language change. When the dashboard events module is not registered or the manager
 * is missing, every assigned text is blanked instead.
 */
using Jalbelio.Base;

using System.Collections.Generic;

using UnityEngine.UI;

public class BabylonTowerDashboardEventModal : DashboardEventModal
{
    public Text eventProgressText;
    public Text eventContributionText;
    public Text eventRewardText;

    public override void SetUIContent()
    {
        base.SetUIContent();
        UpdateTexts();
    }

    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e)
    {
        UpdateTexts();
    }

    private void UpdateTexts()
    {
        // The module is only checked for presence; its value is not otherwise used here.
        DashboardEventsManagerMHModule module = LanmeLia.GetMHModule<DashboardEventsManagerMHModule>();
        if (module != null && dashboardEventsManager != null)
        {
            if (eventProgressText != null)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                // For example, 420 of a 1000 supply target passes current_quantity "420" and
                // end_quantity "1000" to the localized template.
                parameters.Add("current_quantity", dashboardEvent.GetCurrentLimitedSupply().ToString());
                parameters.Add("end_quantity", dashboardEvent.GetLimitedSupplyTarget().ToString());

                eventProgressText.text = Language.Get("ACTIVE_BABYLON_TOWER_PROGRESS", parameters);
            }

            if (eventContributionText != null)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("user_quantity", dashboardEventsManager.GetChallengeEventsProgress(dashboardEvent.slug).ToString());

                eventContributionText.text = Language.Get("BABYLON_TOWER_CONTRIBUTION", parameters);
            }

            if (eventRewardText != null)
            {
                eventRewardText.text = Language.Get("BABYLON_TOWER_REWARD");
            }
        }
        else
        {
            if (eventProgressText != null)
            {
                eventProgressText.text = string.Empty;
            }

            if (eventContributionText != null)
            {
                eventContributionText.text = string.Empty;
            }

            if (eventRewardText != null)
            {
                eventRewardText.text = string.Empty;
            }
        }
    }
}
