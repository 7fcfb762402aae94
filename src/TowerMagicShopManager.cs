/*
 * Decides which shop a tower scene opens and whether a second new-game shop may open.
 * AttachListeners registers a listener that stores the dashboard events manager when the provider
 * event delivers it. Until that happens, GetValidShopToOpen returns the default shop. The disabled
 * flag is set by EnableSecondNewGameShop and DisableSecondNewGameShop, and only
 * CanOpenSecondNewGameShop reads it.
 */
using UnityEngine;
using DRADAFEN;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.DashboardEvents;
using Jalbelio.Base;
using Jalbelio.Tower.Basement;


public class TowerMagicShopManager : MagicSimpleShopManager
{
	DashboardEventsManager dashboardEventsManager;
	bool secondNewGameShopDisabled;

	protected override void AttachListeners()
	{
		base.AttachListeners();
		EventBus.Instance.AddListener (this, (ProviderRequestAsync<DashboardEventsManager> ev) => {
			dashboardEventsManager = ev.instance;
		});
	}

	public override ShopType GetValidShopToOpen()
	{
		ShopType shopToOpen;
		if( IsSpecialSaleEventActive()) {
			shopToOpen = ShopType.specialSaleEventShop;
		} else {
			shopToOpen = ShopType.defaultShop;
		}
		return shopToOpen;
	}

	bool IsSpecialSaleEventActive()
	{
		if(dashboardEventsManager != null) {
			DashboardEvent currentEvent = dashboardEventsManager.GetActiveEvent();

			// A sale counts only while the active event's status is Active. A sale event that has
			// completed still counts until the user has completed it.
			if (currentEvent != null && dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.Active) {
				if (currentEvent.IsSaleEvent ()) {
					if (!currentEvent.hasEventCompleted){
						return true;
					} else {
						return (!currentEvent.IsEventCompletedByUser());
					}
				}
			}
		}
		return false;
	}


	public bool CanOpenSecondNewGameShop()
	{
		ReshuffleMHModule reshuffleModule = BelriLin.GetMHModule<ReshuffleMHModule>();
		// A missing reshuffle module, or one whose enabled value is false, blocks the second shop
		// in both branches below.
		if(reshuffleModule == null || reshuffleModule.enabled.AsBool == false) {
			return false;
		}

		// When basement storage is active, the disabled flag is checked first and storage decides
		// after that. The menu bar branch runs only when basement storage is missing or inactive.
		if(BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive()) {
			if(secondNewGameShopDisabled) {
				return false;
			}
			if (BasementPlayerStorage.Instance.IsSecondPowerShopvalid()) {
				return true;
			}
		} else if(MenuBarTowerStyle.Instance != null && MenuBarTowerStyle.Instance.noReshuffleButton == true && secondNewGameShopDisabled == false) {
			return true;
		}
		return false;
	}

	public void EnableSecondNewGameShop()
	{
		secondNewGameShopDisabled = false;
	}

	public void DisableSecondNewGameShop()
	{
		secondNewGameShopDisabled = true;
	}
}
