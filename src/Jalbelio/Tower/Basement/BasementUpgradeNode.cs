/*
 * Navigation node for the basement upgrade modal. It is valid only while the basement storage is
 * active and holds an upgrade token and the active dashboard event is an active basement event;
 * attaching it opens the feature's modal.
 */
using UnityEngine;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace Jalbelio.Tower.Basement
{
    public class BasementUpgradeNode : Node
    {
        public override bool IsValid(object args)
        {
            DashboardEventsManager dashboardEventsManager = null;
            // The manager comes from a listener on the provider request channel. If it has not
            // been set by the time of the check below, the node is not valid.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) =>
            {
                dashboardEventsManager = ev.instance;
                return;
            });

            if (BasementPlayerStorage.Instance != null
                && BasementPlayerStorage.Instance.IsActive() && BasementPlayerStorage.Instance.upgradeToken
                && dashboardEventsManager != null && dashboardEventsManager.GetActiveEvent() != null && dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active
                && DashboardEventsBundles.IsBasementEvent(dashboardEventsManager.GetActiveEvent().functionalityBundle))
            {
                return true;
            }
            return false;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("Modal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "BasementUpgrade";
        }
    }
}
