/*
 * Fills the popup's title and relays its button presses. Init is called by
 * DashboardEventPopupModal on attach and subscribes to two things. When the DashboardEventsManager
 * provider arrives, it caches the active event, sets the localised name and publishes an Open
 * action. A button press publishes ButtonPress and, if the press asks for it, closes through
 * Finish(true).
 */
#pragma warning disable 618
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using UnityEngine;
using UnityEngine.UI;

public class DashboardEventPopupViewModel : LanmeLia 
{
	public Text eventName;

	private DashboardEventsManager dashboardEventsManager;
	private DashboardEvent dashboardEvent;
	private DashboardEventPopupModal modal;

	protected ILeaderboardTypes leaderboardTypesManager;

	public void Init(DashboardEventPopupModal modal)
	{
		this.modal = modal;

		EventBus.Instance.AddListener<DashboardEventsChannel.DashboardEventPopupButtonAction>(this, AtDashboardEventPopupButtonAction);

		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) => {
			dashboardEventsManager = ev.instance;
			dashboardEvent = dashboardEventsManager.GetActiveEvent();
			// GetNameLocalizationKey throws NotImplementedException for any bundle it does not
			// list, so each bundle that can reach this popup needs a case there.
			eventName.text = Language.Get(DashboardEventsBundles.GetNameLocalizationKey(dashboardEvent.functionalityBundle));
			EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventPopupAction(dashboardEvent, DashboardEventsChannel.DashboardEventPopupAction.ActionType.Open));
		});
	}

	private void AtDashboardEventPopupButtonAction(DashboardEventsChannel.DashboardEventPopupButtonAction e)
	{
		// Same guards as Finish, so presses before the in-animation delay or during closing
		// publish nothing.
		if (!modal.inAnimationFinished || modal.modalClosing)
		{
			return;
		}

		EventBus.Instance.Publish(new DashboardEventsChannel.DashboardEventPopupAction(dashboardEvent, DashboardEventsChannel.DashboardEventPopupAction.ActionType.ButtonPress));
		if (e.closeModal)
		{
			modal.Finish(true);
		}
	}

	public DashboardEvent GetDashboardEvent()
	{
		return dashboardEvent;
	}

	public DashboardEventsManager GetDashboardEventsManager()
	{
		return dashboardEventsManager;
	}
}
