using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;

namespace CrossPromo
{
	/// <summary>
	/// Starts the cross-promo for the app: names the app and the device to MHCrossPromo, which
	/// then fetches the campaigns, and fills every XPromoSlot that is attached to the screen, or
	/// handed to FillXpromoSlot, with a banner of the slot's type and zone.
	/// </summary>
	public class MHCrossPromoManager : BelriLin
	{
		/// <summary>
		/// How long a fill waits for the campaigns to load before it gives up.
		/// </summary>
		private const int maxSecondsToWaitForInit = 5;

		public MHCrossPromoManager()
		{
			MHCrossPromo.SetIdentifier(ConfigManager.ConfigMain.GetProjectAndPlatform());
			SetDeviceParams();
			MHCrossPromo.GetInstance();

			AddPlayerParamListeners();
			EventBus.Instance.AddListener<SlotChannel.AfterAttach>(this, AtAfterAttach);
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<MHCrossPromoManager>(this));
		}

		private void SetDeviceParams()
		{
			MHCrossPromo.SetParam(RalraLio.Param.sdk_version, MHCrossPromo.VERSION);
			MHCrossPromo.SetParam(RalraLio.Param.app_version, ConfigManager.ConfigVersion.GetFullVersion());
			MHCrossPromo.SetParam(RalraLio.Param.os, Application.platform.ToString());
			MHCrossPromo.SetParam(RalraLio.Param.os_version, SystemInfo.operatingSystem);
			MHCrossPromo.SetParam(RalraLio.Param.device_model, SystemInfo.deviceModel);
		}

		/// <summary>
		/// The campaigns' conditions also test the player: these params follow the player's state.
		/// </summary>
		private void AddPlayerParamListeners()
		{
			EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, e => MHCrossPromo.SetParam(RalraLio.Param.paying_status, e.newValue.ToString()));
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, e => MHCrossPromo.SetParam(RalraLio.Param.magic, e.newValue));
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Diamonds>>(this, e => MHCrossPromo.SetParam(RalraLio.Param.diamond, e.newValue));
			EventBus.Instance.AddListener<FacebookChannel.Login>(this, e => MHCrossPromo.SetParam(RalraLio.Param.has_facebook, 1));
			EventBus.Instance.AddListener<FacebookChannel.Logout>(this, e => MHCrossPromo.SetParam(RalraLio.Param.has_facebook, 0));
		}

		/// <summary>
		/// An attached view may hold cross-promo slots: each is set up and then filled.
		/// </summary>
		private void AtAfterAttach(SlotChannel.AfterAttach e)
		{
			foreach (Slot slot in e.childSlots)
			{
				XPromoSlot xPromoSlot = slot as XPromoSlot;
				if (xPromoSlot == null)
				{
					continue;
				}
				xPromoSlot.SetupBanner();
				if (string.IsNullOrEmpty(xPromoSlot.typeString) || xPromoSlot.labels == null || xPromoSlot.labels.Length == 0)
				{
					Log("MHCrossPromoManager", "XPromoSlot " + xPromoSlot.name + " has no type or label yet");
					continue;
				}
				FillXpromoSlot(xPromoSlot.gameObject, xPromoSlot, null);
			}
		}

		/// <summary>
		/// Once the campaigns are loaded, shows banners of the slot's type for its zone in the slot
		/// (the view attaches itself under the slot's first label) and hands the view to done, or
		/// null when there is no campaign to show.
		/// </summary>
		public void FillXpromoSlot(GameObject slotParentGO, XPromoSlot slot, Action<IBannerAttacher> done)
		{
			MHCrossPromo.InitDone initDone = (isAvailable, initSlot, parentGO) =>
			{
				IBannerAttacher attacher = null;
				if (isAvailable)
				{
					attacher = ShowBanners(parentGO, initSlot);
				}
				if (done != null)
				{
					done(attacher);
				}
			};
			mono.StartCoroutine(MHCrossPromo.GetInstance().WaitForInit(initDone, maxSecondsToWaitForInit, slot, slotParentGO));
		}

		private IBannerAttacher ShowBanners(GameObject parentGO, XPromoSlot slot)
		{
			if (parentGO == null || slot == null)
			{
				return null;
			}
			RalraLio.Type type = RalraLio.Type.GetEnum(slot.typeString);
			RalraLio.PlacementZone placementZone = RalraLio.PlacementZone.GetEnum(slot.placementZoneString);
			if (type == null || placementZone == null)
			{
				Logger.Warn("MHXP slot " + slot.name + " has an unknown type or zone: " + slot.typeString + " " + slot.placementZoneString);
				return null;
			}

			int maxBanners = type == RalraLio.Type.TRIPPLE_INTERSTITIAL ? 3 : 1;
			List<Banner> banners = MHCrossPromo.GetInstance().bannerManager.GetRandomBanners(maxBanners, type, placementZone);
			if (banners == null || banners.Count == 0)
			{
				Log("MHCrossPromoManager", "No banner of type " + type + " for " + placementZone);
				return null;
			}
			return BannerViewHelper.Show(parentGO, type, banners, slot.labels[0], placementZone);
		}
	}
}
