/*
 * Sets a leaderboard info label from localised text chosen by leaderboard type and dashboard event
 * state, and hides the object in one case. UpdateInfoText first calls Init, which subscribes for
 * the dashboard events manager while it is still unset. Until the listener has supplied one, both
 * event checks report false.
 */
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using UnityEngine.UI;

namespace Jalbelio.Leaderboard
{
	public class TowerLeaderboardInfo : LanmeLia
	{
		public string leaderboardInfoMakeYourFameKey;
		public string leaderboardInfoDailytKey;
		public string leaderboardInfoHofKey;

		public Text leaderboardInfo;
		protected DashboardEventsManager dashboardEventsManager;

		void Init()
		{
			if (dashboardEventsManager == null)
			{
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, new EventBus.EventDelegate<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>((e) => { dashboardEventsManager = e.instance; }));
			}
		}

		bool IsMakeYourFameEventActive()
		{
			if (dashboardEventsManager == null)
			{
				return false;
			}
			return dashboardEventsManager.IsEventActive("make_your_fame");
		}

		bool IsBasementEventActive()
		{
			if (dashboardEventsManager == null)
			{
				return false;
			}

			var activeEvent = dashboardEventsManager.GetActiveEvent();

			// All three must hold: an active event exists, its bundle is a basement bundle, and
			// its status is Active.
			if (activeEvent != null && 
			    DashboardEventsBundles.IsBasementEvent(activeEvent.functionalityBundle) && 
			    dashboardEventsManager.GetEventStatus(activeEvent) == DashboardEvent.Status.Active)
			{
				return true;
			}
			
			return false;
		}

		public void UpdateInfoText(ILeaderboardTypes leaderboardTypes)
		{
			Init();

			var dashboardEventsManagerMHModule = GetMHModule<DashboardEventsManagerMHModule>();

			// Non-HOF leaderboards show the make-your-fame text only when that event is active and
			// the module is available, and show the daily text otherwise.
			if (LeaderboardTypes.IsHOFType(leaderboardTypes.GetCurrentLeaderboardType()) == false)
			{
				if (IsMakeYourFameEventActive() && dashboardEventsManagerMHModule != null)
				{
					leaderboardInfo.text = Language.Get(
						leaderboardInfoMakeYourFameKey,
						new System.Collections.Generic.Dictionary<string, string>()
						{
							{"number", dashboardEventsManagerMHModule.make_your_fame_top_players.AsString}
						});

				}
				else
				{
					leaderboardInfo.text = Language.Get(leaderboardInfoDailytKey);
				}
			}
			else
			{
				if (IsBasementEventActive() == false)
				{
					leaderboardInfo.text = Language.Get(leaderboardInfoHofKey);
				}
				else
				{
					// In HOF mode with a basement event running, the label is hidden instead of
					// given text.
					gameObject.SetActive(false);
				}
			}
		}
	}
}
