/*
 * Chooses the alternate skin for tower items and keeps a player-pref chance for that skin to
 * appear. The constructor fetches the module holding the default, maximum and increment values,
 * waits for the dashboard events manager by event, and hooks game-stop and event-status events.
 * Each win while the winter_holidays event is active raises the stored chance by the increment,
 * clamped to the default–max range. An event entering Active, PostEvent or Finished resets it to
 * -1, so the next read restarts at the default.
 */
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Tower
{
	public class TowerItemSkinManager : BelriLin
	{
		private DashboardEventsManager eventsManager;
		private DashboardEventsManagerMHModule module;

		private const string alternateSkinChancePPKey = "towerAlternateSkinChance";

		public bool overrideSkin;
		public TowerItem.SkinType overrideSkinType;
		public int overrideSkinChance = 100;

		public TowerItemSkinManager()
		{
			module = GetMHModule<DashboardEventsManagerMHModule>();
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this,
						   delegate (StickyChannel.ProviderRequestAsync<DashboardEventsManager> e)
			{
				this.eventsManager = e.instance;
			});
			AddListeners();
		}

		/// <summary>
		/// Get the corresponding alternate skin for TowerItems.
		/// </summary>
		public TowerItem.SkinType GetAlternateTowerItemsSkin()
		{
			// Returns Default while the events manager has not arrived yet.
			if (eventsManager != null && eventsManager.IsEventActive("winter_holidays"))
			{
				return TowerItem.SkinType.WinterHoliday;
			}

			return TowerItem.SkinType.Default;
		}

		/// <summary>
		/// Gets the chance for a TowerItem to spawn as an alternate skin.
		/// </summary>
		public int GetAlternateTowerItemsSkinChance()
		{
			// -1 is the not-set marker. Example with a default of 10: the first read stores 10
			// through the clamping setter and returns 10.
			int chance = MHPlayerPrefs.GetPref(alternateSkinChancePPKey, -1);

			if (chance == -1)		//Initialize the value
			{
				chance = module.winter_holidays_chance_default.AsInt;
				SetAlternateTowerItemsSkinChance(chance);
			}

			return chance;
		}

		/// <summary>
		/// Sets the chance for an alternate skin.
		/// </summary>
		private void SetAlternateTowerItemsSkinChance(int chance)
		{
			// Clamping also lifts any value below the default up to it. Example: with default 10
			// and max 50, a current 48 plus an increment of 5 is stored as 50.
			chance = Mathf.Clamp(chance, module.winter_holidays_chance_default.AsInt, module.winter_holidays_chance_max.AsInt);
			Logger.Info("Setting skin chance to " + chance);
			MHPlayerPrefs.SetPref(alternateSkinChancePPKey, chance);
		}

		private void AddListeners()
		{
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, AtEventStatusChanged);
		}

		private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			if(eventsManager != null)
			{
				DashboardEvent activeEvent = eventsManager.GetActiveEvent();
				if(activeEvent != null && activeEvent.functionalityBundle == "winter_holidays")
				{
					if(e.gameResult != null && e.gameResult.IsAnyWin())
					{ 
						int currentChance = GetAlternateTowerItemsSkinChance();
						currentChance += module.winter_holidays_chance_increment.AsInt;
						SetAlternateTowerItemsSkinChance(currentChance);
					}
				}
			}
		}

		private void AtEventStatusChanged(DashboardEventsChannel.EventStatusChanged e)
		{
			DashboardEvent.Status newStatus = eventsManager.GetEventStatus(e.dashboardEvent);
			if (newStatus == DashboardEvent.Status.Active || newStatus == DashboardEvent.Status.PostEvent || newStatus == DashboardEvent.Status.Finished)
			{
				// The marker is written directly instead of through the clamping setter, which
				// would otherwise raise -1 to the default; that keeps the next read
				// re-initializing the value.
				MHPlayerPrefs.SetPref(alternateSkinChancePPKey, -1);
			}
		}
	}
}
