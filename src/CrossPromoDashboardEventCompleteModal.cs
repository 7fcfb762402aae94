/*
 * Completion modal for a cross-promotion event. The subtitle shows the reward multiplier taken
 * from the event's cross-promo manager. Both the popup button and the menu button publish an
 * event-bus notice and then open the promoted app, with a placement that tells the two apart.
 */
using Jalbelio.DashboardEvents;

using System.Collections.Generic;

using UnityEngine.UI;

public class CrossPromoDashboardEventCompleteModal : DashboardEventModal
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
        // Events whose bundle is not a cross-promo bundle get an empty subtitle instead of a
        // multiplier.
        if (DashboardEventsBundles.IsXpromoEvent(dashboardEvent.functionalityBundle))
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("multiplier", GetRewardAmount().ToString());

            subTitle.text = Language.Get(subTitleKey, parameters);
        }
        else
        {
            subTitle.text = string.Empty;
        }
    }

    private int GetRewardAmount()
    {
        return dashboardEventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).GetRewardAmount();
    }

    protected override void ExecutePopupActionButtonClick()
    {
        if (dashboardEvent != null)
        {
            // Popup clicks report DashboardEventPopupButtonAction and the popup placement; menu
            // clicks below report DashboardActiveEventAction and the menu placement, in each case
            // publishing before opening the app.
            Jalbelio.Events.EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventPopupButtonAction(dashboardEvent, true));
            OpenApp(CrossPromoDashboardEventManagerBase.Placement.XPROMO_EVENT_POPUP_WIN);
        }
    }

    protected override void ExecuteActionButtonClick()
    {
        if (dashboardEvent != null)
        {
            Jalbelio.Events.EventBus.Instance.Publish(new DashboardEventsChannel.DashboardActiveEventAction(dashboardEvent, true));
            OpenApp(CrossPromoDashboardEventManagerBase.Placement.XPROMO_EVENT_MENU_WIN);
        }
    }

    protected void OpenApp(CrossPromoDashboardEventManagerBase.Placement placement)
    {
        // Looks up the per-event cross-promo manager again on every call.
        DashboardEventsManager eventsManager = dashboardEventsManager;
        eventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).OpenApp(placement);
    }
}
