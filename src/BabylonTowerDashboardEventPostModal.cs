/*
 * Renders the post-event modal: how much of the limited supply was left unclaimed, and the
 * player's contribution. Content is built after the base modal sets up and rebuilt on each
 * language change; without an event or a manager, both texts are cleared.
 */
using Jalbelio.DashboardEvents;

using System.Collections.Generic;

using UnityEngine.UI;

public class BabylonTowerDashboardEventPostModal : DashboardEventModal
{
    public Text eventProgressText;
    public Text eventContributionText;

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
        if (dashboardEvent != null && dashboardEventsManager != null)
        {
            if (eventProgressText != null)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                // The remaining quantity is target minus current, so a target of 1000 and a
                // current of 850 give "150". If current exceeds target, the value is negative.
                parameters.Add("quantity_left", (dashboardEvent.GetLimitedSupplyTarget() - dashboardEvent.GetCurrentLimitedSupply()).ToString());

                eventProgressText.text = Language.Get("POST_BABYLON_TOWER_INFO", parameters);
            }

            if (eventContributionText != null)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("user_quantity", dashboardEventsManager.GetChallengeEventsProgress(dashboardEvent.slug).ToString());

                // Uses the same contribution key as the active modal, not the completion one.
                eventContributionText.text = Language.Get("BABYLON_TOWER_CONTRIBUTION", parameters);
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
        }
    }
}
