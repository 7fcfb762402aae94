/*
 * Decides whether the dashboard-event popup should open, and attaches its modal resource when it
 * does. IsValid reads the manager through a provider listener, then tests four cases for the
 * active event: active, pre-event, post-event and completed. Each case is gated by the event's
 * popup flag and the matching seen flag. A true bool argument bypasses the seen checks for the
 * active, post-event and completed cases.
 */
#pragma warning disable 618
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Tower.Basement;
using UnityEngine;

namespace Jalbelio.Navigation
{
	public class DashboardEventPopupNode : Node
	{
		public override bool IsValid(object args)
		{
			var _true = true;

			// Reused as the result: true if args print as "debug" or any popup case holds, then
			// cleared by the session check below.
			var debug = false;
			var forceDisplayWithoutSeenCheck = false;
			if (args != null && args.ToString() == "debug") debug = true;
			if (args != null && args is bool) forceDisplayWithoutSeenCheck = ((bool)args);

			DashboardEventsManager dashboardEventsManager = null;
			// The manager is non-null below only if the provider delivers during AddListener
			// itself; otherwise every popup case is skipped.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) =>
			{
				dashboardEventsManager = ev.instance;
			});
			if (dashboardEventsManager != null)
			{
				var dashboardEvent = dashboardEventsManager.GetActiveEvent();
				if (dashboardEvent != null)
				{
					// For example, an Active event with activeEventPopup true, not yet seen active
					// and not completed by the user qualifies. Once the user completes it, only
					// the completed case can apply.
					bool isValidActivePopup = dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active &&
						(forceDisplayWithoutSeenCheck || !dashboardEvent.GetUserHasSeenActive()) && dashboardEvent.activeEventPopup && !dashboardEvent.IsEventCompletedByUser();

					bool isValidPreEventPopup = dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.PreEvent && !dashboardEvent.UserHasSeenPreEvent() && dashboardEvent.preEventPopup == _true;

					// Post-event also requires that the user saw the event while active, matching
					// the base attacher's PostEvent rule.
					bool isValidPostEventPopup = dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.PostEvent &&
					                             (IgnoreUserHasSeenPostPopup(forceDisplayWithoutSeenCheck) || !dashboardEvent.UserHasSeenPostEvent()) && dashboardEvent.postEventPopup &&
					                             dashboardEvent.GetUserHasSeenActive() == _true;
					
					// Only show when event has been completed and user hasn't seen it yet
					bool isValidCompletedEventPopup = (dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active || dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.PostEvent) &&
					                                  (forceDisplayWithoutSeenCheck || !dashboardEvent.GetUserHasSeenComplete()) && dashboardEvent.completeEventPopup &&
					                                  dashboardEvent.IsEventCompletedByUser() == _true;

					if (isValidActivePopup || isValidPreEventPopup || isValidPostEventPopup || isValidCompletedEventPopup)
					{
						debug = true;
					}
				}
			}

			FacebookMHModule facebookMHModule = BelriLin.GetMHModule<FacebookMHModule>();
			// Overrides every case above, including the "debug" argument.
			if (facebookMHModule != null && FacebookSessionExpiredManager.Instance.UserLoggedInFromSessionExpired())
			{
				debug = false;
			}
			return debug;
		}

		private bool IgnoreUserHasSeenPostPopup(bool ignoreUserHasSeenPopup)
		{
			// Even when not forced, the post-event seen flag is ignored if the basement module is
			// enabled and the basement transition has completed.
			if (ignoreUserHasSeenPopup == false)
			{
				var basementMHModule = BelriLin.GetMHModule<BasementMHModule>();
				if (basementMHModule != null && basementMHModule.enabled.AsBool && BasementTransitionManager.Instance != null &&
				    BasementTransitionManager.Instance.IsTransitionToBasementComplete())
				{
					ignoreUserHasSeenPopup = true;
				}
			}
			return ignoreUserHasSeenPopup;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("DashboardEventPopupModal"), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{ }

		public override string GetFeatureSlug()
		{
			return "DashboardEventPopup";
		}

		public override NodeResources GetResourcePaths()
		{
			return new NodeResources(new List<ResourceOptions>()
			{
				new ResourceOptions(GetResourceSlug("DashboardEventPopupModal"), ResourceType.Required, 1, true)
			});
		}
	}
}
