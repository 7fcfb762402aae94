/*
 * Gives the game a single cross-promotion object that decides which promo or ad type to show for a
 * placement zone and opens it as a modal screen. The first GetInstance call builds the object.
 * Unless promotion is disabled, that call registers the interstitial screen with navigation, fills
 * in a session id and starts the BannerManager. After that, every query checks the enable flag and
 * the manager's initialized state before asking the manager about banners or weights. WaitForInit
 * is a coroutine that polls the manager's finishedLoading flag and reports to a callback once
 * loading ends or a time limit runs out.
 */
using System;
using Jalbelio.Base;
using UnityEngine;
using System.Collections;
using Jalbelio.Events;
using Jalbelio.Navigation;
using System.Collections.Generic;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Navigation.NavigationChannel;
using static Jalbelio.Navigation.Manager;

namespace CrossPromo
{
	public class MHCrossPromo : BelriLin {
		public static readonly string VERSION = "2.7";
		private static MHCrossPromo instance = null;

		private static string APP_TYPE = string.Empty;
		private static string SESSION_ID = string.Empty;

		public static bool isEnabled = true;
		public BannerManager bannerManager;

		/// <summary>
		/// The constructor reads isEnabled once, so SetIsEnabled(false) must come before the first
		/// GetInstance to skip registration and manager setup. When disabled, finishedLoading is
		/// set so that WaitForInit calls back at once instead of polling.
		/// </summary>
		private MHCrossPromo() {
			bannerManager = new BannerManager();

			// check if XPromo is enabled
			if(!isEnabled) {
				bannerManager.finishedLoading = true;
				return;
			}

			RegisterInNavigation();

			// check session id
			if (SESSION_ID == string.Empty) {
				SetSessionId(MHSessionID.Get());
			}

			bannerManager.Init();
		}

		public static void SetIsEnabled(bool value)
		{
			isEnabled = value;
		}

		public static void SetParam(RalraLio.Param name, object value)
		{
			ValidatorData.GetInstance ().Set(name, value);
		}

		public static void SetSessionId(string value)
		{
			SESSION_ID = value;
		}

		/// <summary>
		/// Throws rather than returning an empty value, so SetSessionId or construction of the
		/// instance must happen before this is called.
		/// </summary>
		public static string GetSessionId()
		{
			if (SESSION_ID == string.Empty)
				throw new XPromoException("Session identifier was not set!");
			return SESSION_ID;
		}

		public static void SetIdentifier(string value)
		{
			APP_TYPE = value;
		}

		public static string GetIdentifier()
		{
			if (APP_TYPE == string.Empty)
				throw new XPromoException("App identifier was not set!");
			return APP_TYPE;
		}

		/// <summary>
		/// Lazily creates the single instance with no locking, so the first call must come from one
		/// thread.
		/// </summary>
		public static MHCrossPromo GetInstance()
		{
			if (instance == null)
			{
				instance = new MHCrossPromo();
			}

			return instance;
		}

		private void RegisterInNavigation(){
			EventBus.Instance.Publish(new RegisterNode(typeof(XPromoInterstitialScreen).Name, new XPromoInterstitialNode()));
		}

		public bool HasBanner(RalraLio.Type type)
		{
			if(!isEnabled || !bannerManager.initialized)
				return false;

			return bannerManager.HasBanner(type);
		}
		
		public bool HasValidBanners(RalraLio.Type type, RalraLio.PlacementZone placementZone)
		{			
			if(!isEnabled || !bannerManager.initialized)
				return false;
			
			return bannerManager.HasValidBanner(type, placementZone);
		}

		/// <summary>
		/// Throws when disabled or uninitialized, which is why ShowAnyInterstitialType checks the
		/// same condition before calling this.
		/// </summary>
		public RalraLio.Type GetRandomInterstitialTypeForPlacement(RalraLio.PlacementZone placementZone){
			if(!isEnabled || !bannerManager.initialized)
				throw new UnityException("GetRandomInterstitialTypeForPlacement banner manager not initialized");

			List<RalraLio.Type> interstitialTypes = new List<RalraLio.Type>() { RalraLio.Type.INTERSTITIAL, RalraLio.Type.TRIPPLE_INTERSTITIAL, RalraLio.Type.APPLOVIN_INTERSTITIAL, RalraLio.Type.MOBILE_SALE, RalraLio.Type.ADMOB_INTERSTITIAL, RalraLio.Type.ADMOB_REWARDED, RalraLio.Type.FAN_INTERSTITIAL, RalraLio.Type.EMPTY_SLOT };
			BannerManager.BannerWeights groupWeights = bannerManager.GetGroupWeights(placementZone, interstitialTypes);
			return GetRandomTypeByWeight(groupWeights);
		}

		/// <summary>
		/// Unlike the interstitial variant, this logs and returns null instead of throwing when the
		/// manager is not ready.
		/// </summary>
		public RalraLio.Type GetRandomBannerTypeForPlacement(RalraLio.PlacementZone placementZone) {
			if (!isEnabled || !bannerManager.initialized) {
				Debug.LogError("GetRandomBannerTypeForPlacement banner manager not initialized");
				return null;
			}

			List<RalraLio.Type> bannerTypes = new List<RalraLio.Type>() { RalraLio.Type.ADMOB_BANNER, RalraLio.Type.BANNER, RalraLio.Type.FAN_BANNER, RalraLio.Type.FLOATING_BANNER };
			BannerManager.BannerWeights groupWeights = bannerManager.GetGroupWeights(placementZone, bannerTypes);
			return GetRandomTypeByWeight(groupWeights);
		}

		/// <summary>
		/// Draws a number from 0 to weightsSum inclusive and picks the first index whose weight is
		/// at least that number. For example, with weights [3, 10] and a sum of 10, draws 0–3 pick
		/// index 0 and draws 4–10 pick index 1. If no weight reaches the draw, index 0 is used. A
		/// zero or negative sum logs a warning and returns null.
		/// </summary>
		protected static RalraLio.Type GetRandomTypeByWeight(BannerManager.BannerWeights groupWeights) {
			int chosenIndex = 0;
			if (groupWeights.weightsSum > 0) {
				// A new Random is created on each call, so picks are not reproducible across
				// calls.
				System.Random rnd = new System.Random();
				int targetWeight = rnd.Next(0, groupWeights.weightsSum + 1);
				for(int i = 0; i < groupWeights.weights.Count; i++) {
					if(targetWeight <= groupWeights.weights[i]) {
						chosenIndex = i;
						break;
					}
				}

				return groupWeights.banners[chosenIndex].type;
			} else {
				Logger.Warn("GetRandomInterstitialTypeForPlacement could not chose banner type based on weights");
				return null;
			}
		}

		public bool ShowAnyInterstitialType(RalraLio.PlacementZone placementZone) {
			if (!isEnabled || !bannerManager.initialized)
				return false;
			
			// find selected type
			RalraLio.Type screenType = GetRandomInterstitialTypeForPlacement(placementZone);
			return ShowScreen(screenType, placementZone);
		}

		/// <summary>
		/// Only whether the list ends up non-empty matters; the collected types themselves are not
		/// returned.
		/// </summary>
		public bool HasAnyValidInterstitials(RalraLio.PlacementZone placementZone) {
			if(!isEnabled || !bannerManager.initialized)
				return false;
			
			// check if any valid banners exists
			List<RalraLio.Type> types = new List<RalraLio.Type>();
			bool hasValid = false;
			
			hasValid = HasValidBanners(RalraLio.Type.INTERSTITIAL, placementZone);
			if(hasValid)
				types.Add(RalraLio.Type.INTERSTITIAL);
			
			hasValid = HasValidBanners(RalraLio.Type.TRIPPLE_INTERSTITIAL, placementZone);
			if(hasValid)
				types.Add(RalraLio.Type.TRIPPLE_INTERSTITIAL);
			
			hasValid = HasValidBanners(RalraLio.Type.APPLOVIN_INTERSTITIAL, placementZone);
			if(hasValid)
				types.Add(RalraLio.Type.APPLOVIN_INTERSTITIAL);

			hasValid = HasValidBanners(RalraLio.Type.MOBILE_SALE, placementZone);
			if(hasValid)
				types.Add(RalraLio.Type.MOBILE_SALE);

			hasValid = HasValidBanners(RalraLio.Type.DIRECT_BUTTON, placementZone);
			if(hasValid)
				types.Add(RalraLio.Type.DIRECT_BUTTON);

			hasValid = HasValidBanners(RalraLio.Type.ADMOB_BANNER, placementZone);
			if (hasValid)
				types.Add(RalraLio.Type.ADMOB_BANNER);
			
			hasValid = HasValidBanners(RalraLio.Type.ADMOB_INTERSTITIAL, placementZone);
			if (hasValid)
				types.Add(RalraLio.Type.ADMOB_INTERSTITIAL);
			
			hasValid = HasValidBanners(RalraLio.Type.ADMOB_REWARDED, placementZone);
			if (hasValid)
				types.Add(RalraLio.Type.ADMOB_REWARDED);
			
			hasValid = HasValidBanners(RalraLio.Type.FAN_INTERSTITIAL, placementZone);
			if (hasValid)
				types.Add(RalraLio.Type.FAN_INTERSTITIAL);
			
			hasValid = HasValidBanners(RalraLio.Type.FAN_NATIVE_BUTTON, placementZone);
			if (hasValid)
				types.Add(RalraLio.Type.FAN_NATIVE_BUTTON);

			hasValid = HasValidBanners(RalraLio.Type.EMPTY_SLOT, placementZone);
			if (hasValid)
				types.Add(RalraLio.Type.EMPTY_SLOT);
			
			return (types.Count > 0) ? true : false;
		}

		/// <summary>
		/// The result is whatever the Open callback has set by the time Publish returns. If the
		/// callback runs later, this returns false.
		/// </summary>
		private bool ShowScreen(RalraLio.Type screenType, RalraLio.PlacementZone screenPlacementZone) {
			bool opened = false;
			
			EventBus.Instance.Publish(
				new Open(new XPromoInterstitialScreen(ScreenType.Modal), new XPromoArgs{
					type = screenType, placementZone = screenPlacementZone, fromFlow = false
				}, (result) => {
					opened = result;
			}));

			return opened;
		}

		public delegate void InitDone(bool isAvailable, XPromoSlot slot, GameObject slotParentGO);

		/// <summary>
		/// If loading has already finished, the callback fires immediately with the manager's
		/// initialized state.
		/// </summary>
		public IEnumerator WaitForInit(InitDone initDone, int maxSecondsToWait, XPromoSlot slot, GameObject slotParentGO)
		{
			if(bannerManager.finishedLoading) {
				initDone.Invoke(bannerManager.initialized, slot, slotParentGO);
				yield break;
			}

			// Each retry waits 0.1 seconds, so maxSecondsToWait of 3 gives 30 retries. The loop
			// runs 31 times, up to about 3.1 seconds, before reporting unavailable.
			int max_retries = maxSecondsToWait * 10;
			int retry = 0;
			
			while(retry != max_retries + 1)
			{
				retry++;
				if(!bannerManager.finishedLoading) {
					yield return new WaitForSeconds (0.1f);
				}
				else {
					Logger.Info("MHXP Done loading...");
					// Only this callback is wrapped, so an exception thrown by the callback after
					// loading completes is logged instead of ending the coroutine.
					try {
						initDone.Invoke(bannerManager.initialized, slot, slotParentGO);
					}
					catch (Exception e) {
						Logger.Error("MHXP Ad Display failed.. " + e.Message);
						Logger.Exception(e);
					}
					
					yield break;
				}
			}
			
			// Reached only when loading never finished within the retry budget.
			initDone.Invoke(false, slot, slotParentGO);
		}
	}
}
