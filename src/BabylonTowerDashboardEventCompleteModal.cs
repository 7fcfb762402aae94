/*
 * Fills in the completion modal for this event. After the base modal content is set, a
 * contribution line shows the player's challenge progress for the event's slug, and the same text
 * is rebuilt whenever the language changes.
 */
using Jalbelio.DashboardEvents;

using System.Collections.Generic;

using UnityEngine.UI;

public class BabylonTowerDashboardEventCompleteModal : DashboardEventModal
{
    public Text eventContributionText;

    public override void SetUIContent()
    {
        base.SetUIContent();
        SetContributionText();
    }

    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e)
    {
        SetContributionText();
    }

    private void SetContributionText()
    {
        // A modal without this text component simply skips the contribution line.
        if (eventContributionText != null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("user_quantity", dashboardEventsManager.GetChallengeEventsProgress(dashboardEvent.slug).ToString());

            eventContributionText.text = Language.Get("COMPLETE_BABYLON_TOWER_CONTRIBUTION", parameters);
        }
    }
}
