/*
 * Fills the two extra text fields of a cross-promo dashboard event modal with localized strings.
 * The subtitle shows current and required wins, and the extra info shows the reward amount. All
 * three numbers come from the cross-promo manager that the dashboard events manager returns for
 * this event. The text is rebuilt when the base content is set and again on each language change,
 * so the numbers and the language stay in step.
 */
using System.Collections.Generic;
using Jalbelio.DashboardEvents;
using UnityEngine.UI;

public class CrossPromoDashboardEventModal : DashboardEventModal
{
    public Text subTitle;

    public string subTitleKey;

    public Text extraInfo;

    public string extraInfoKey;

    public override void SetUIContent()
    {
        base.SetUIContent();
        UpdateText();
    }

    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        // Events whose bundle isn't a cross-promo one get both fields cleared instead of
        // formatted.
        if (DashboardEventsBundles.IsXpromoEvent(dashboardEvent.functionalityBundle))
        {
            subTitle.text = Language.Get(subTitleKey, new Dictionary<string, string>
            {
                {
                    "current_quantity",
                    GetCurrentProgress().ToString()
                },
                {
                    "end_quantity",
                    GetRequiredProgress().ToString()
                }
            });
            extraInfo.text = Language.Get(extraInfoKey, new Dictionary<string, string>
            {
                {
                    "multiplier",
                    GetRewardAmount().ToString()
                }
            });
        }
        else
        {
            subTitle.text = (extraInfo.text = string.Empty);
        }
    }

    private int GetCurrentProgress()
    {
        return dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).GetCurrentProgress();
    }

    private int GetRequiredProgress()
    {
        return dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).GetRequiredProgress();
    }

    private int GetRewardAmount()
    {
        return dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).GetRewardAmount();
    }
}
