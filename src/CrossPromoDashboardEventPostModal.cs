/*
 * Post-event modal for a cross-promo dashboard event that shows how many wins are still missing.
 * Either button publishes a dashboard action event and then opens the promoted app, or its store
 * page, through the event's cross-promo manager. The subtitle is refreshed after the base content
 * is set and on every language change.
 */
using System.Collections.Generic;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using UnityEngine.UI;

public class CrossPromoDashboardEventPostModal : DashboardEventModal
{
    public Text subTitle;

    public string subTitleKey;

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
        if (DashboardEventsBundles.IsXpromoEvent(dashboardEvent.functionalityBundle))
        {
            // The remaining count is required minus current; with 10 required and 7 won, the
            // "floors" placeholder gets 3.
            int remainingFloors = GetRequiredProgress() - GetCurrentProgress();
            subTitle.text = Language.Get(subTitleKey, new Dictionary<string, string>
            {
                {
                    "floors",
                    remainingFloors.ToString()
                }
            });
        }
        else
        {
            subTitle.text = string.Empty;
        }
    }

    private int GetRequiredProgress()
    {
        return dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).GetRequiredProgress();
    }

    private int GetCurrentProgress()
    {
        return dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).GetCurrentProgress();
    }

    protected override void ExecutePopupActionButtonClick()
    {
        if (dashboardEvent != null)
        {
            // The popup button and the menu button differ only in the published event type and the
            // placement, which ends up as the campaign tag of the store referral.
            EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventPopupButtonAction(dashboardEvent, true));
            OpenApp(CrossPromoDashboardEventManagerBase.Placement.XPROMO_EVENT_POPUP_LOSE);
        }
    }

    protected override void ExecuteActionButtonClick()
    {
        if (dashboardEvent != null)
        {
            EventBus.Instance.Publish(new DashboardEventsChannel.DashboardActiveEventAction(dashboardEvent, true));
            OpenApp(CrossPromoDashboardEventManagerBase.Placement.XPROMO_EVENT_MENU_LOSE);
        }
    }

    protected void OpenApp(CrossPromoDashboardEventManagerBase.Placement placement)
    {
        dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).OpenApp(placement);
    }
}
