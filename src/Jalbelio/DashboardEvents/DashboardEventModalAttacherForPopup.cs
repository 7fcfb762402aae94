/*
 * Adapts the modal attacher to the dashboard-event popup. It attaches the event prefab at once
 * instead of a loading prefab. It does not request a server refresh after opening. It picks popup
 * variants whose status slugs end in _popup. When no popup prefab applies, it force-closes the
 * owning DashboardEventPopupModal instead of leaving the slot empty.
 */
#pragma warning disable 618
using Jalbelio.DashboardEvents;

namespace Jalbelio.DashboardEvents
{
	public class DashboardEventModalAttacherForPopup : DashboardEventModalAttacher
	{
		public DashboardEventPopupModal popupModalView;

		protected override bool ShouldGetEventsFromServerWhenOpening()
		{
			return false;
		}

		protected override FeatureSkinElementSlugs GetPrefabSlugForEvent(DashboardEvent activeDashboardEvent)
		{
			var status = string.Empty;
			var bundle = string.Empty;
			// Unlike the base, a missing module or event gives null slugs instead of a no_event
			// panel. That leads to DoActionIfFailedToAttachPrefab and ForceFinish.
			if (dashboardEventModule == null || dashboardEventModule.enabled.AsBool == false || activeDashboardEvent == null ||
			    activeDashboardEvent.countdown == null)
			{
				bundle = status = string.Empty;
			}
			else
			{
				bundle = DashboardEventsBundles.GetPrefabId(activeDashboardEvent.functionalityBundle);
				int timestamp = dashboardEventsManager.GetTimestampManager().GetServerTimestamp();
				if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.PreEvent)
				{
					activeDashboardEvent.SetUserHasSeenPreEvent(true);

					status = "pre_" + bundle + "_popup";
				}
				else if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.Active)
				{
					activeDashboardEvent.SetUserHasSeenActive(true);

					if (activeDashboardEvent.hasEventCompleted == false)
					{
						status = "active_" + bundle + "_popup";
					}
					else if (activeDashboardEvent.IsEventCompletedByUser() && activeDashboardEvent.completeEventPopup)
					{
						activeDashboardEvent.SetUserHasSeenComplete(true);
						status = "completed_" + bundle + "_popup";
					}
					else
					{
						status = "active_" + bundle + "_popup";
					}
				}
				else if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.PostEvent)
				{
					activeDashboardEvent.SetUserHasSeenPostEvent(true);

					if (activeDashboardEvent.hasEventCompleted == false)
					{
						status = "post_" + bundle + "_popup";
					}
					else if (activeDashboardEvent.IsEventCompletedByUser() && activeDashboardEvent.completeEventPopup)
					{
						activeDashboardEvent.SetUserHasSeenComplete(true);
						status = "completed_" + bundle + "_popup";
					}
					else
					{
						status = "post_" + bundle + "_popup";
					}
				}
				else if (activeDashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.Finished)
				{
					status = "finished_" + bundle + "_popup";
				}
				else
				{
					bundle = status = string.Empty;
				}
			}

			if (string.IsNullOrEmpty(status) || string.IsNullOrEmpty(bundle))
			{
				return null;
			}

			return new FeatureSkinElementSlugs("DashboardEvents", status, bundle + "_" + ConfigManager.ConfigMain.projectCode);
		}

		protected override void DoActionIfFailedToAttachPrefab()
		{
			if (popupModalView != null)
			{
				popupModalView.ForceFinish();
			}
		}

		protected override void ShowLoading()
		{
			// Runs from AtModalAttach right after the provider listener is added, so it relies on
			// that listener having already stored the manager.
			AddEventPrefabIntoSlot(dashboardEventsManager.GetActiveEvent());
		}
	}
}
