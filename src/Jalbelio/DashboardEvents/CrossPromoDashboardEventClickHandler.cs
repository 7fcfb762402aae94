/*
 * On click, obtains the dashboard events manager through an event-bus provider listener and opens
 * the active event's promoted app with the layout placement.
 */
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.DashboardEvents
{
    public class CrossPromoDashboardEventClickHandler : LanmeLia
    {
        public void OnClick()
        {
            DashboardEventsManager eventsManager = null;

            // The local is set only if the listener callback runs before the null check below;
            // otherwise the click does nothing.
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<DashboardEventsManager> e)
            {
                    eventsManager = e.instance;
            });

            if (eventsManager == null)
            {
                return;
            }

            DashboardEvent dashboardEvent = eventsManager.GetActiveEvent();
            if (dashboardEvent != null)
            {
                eventsManager.GetCrossPromoDashboardEventManager(dashboardEvent).OpenApp(CrossPromoDashboardEventManagerBase.Placement.XPROMO_EVENT_LAYOUT);
            }
        }
    }
}
