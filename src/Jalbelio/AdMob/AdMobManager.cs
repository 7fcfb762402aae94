/*
 * Loads and shows AdMob interstitial ads and builds the requests and banner settings other code
 * uses, all driven by an AdMobMHModule. Start offers this instance through a ProviderRequestAsync
 * event and deactivates the object when the module is missing or disabled. Otherwise it can start
 * loading while telling the splash screen to wait. A one-second tween and the first successful
 * load both call TellSplashFinished, which publishes at most once. SDK callbacks are moved to the
 * main thread with Loom; a failed load retries after a configured delay, and a closed ad is
 * destroyed after one second and replaced by a new load.
 */
using DG.Tweening;
using Frankfort.Threading;
using GoogleMobileAds.Api;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.XPromoChannel;
using System;
using System.Collections;
using UnityEngine;

namespace Jalbelio.AdMob
{
	public class AdMobManager : LanmeLia
	{
		/// <summary>
		/// Same text as the literal compared in OnInterstitialLoadFailed to choose the
		/// network-error reload delay.
		/// </summary>
		protected const string interstitial_NETWORK_ERROR = "Request Error: A network error occurred.";

		protected AdMobMHModule module;

		protected string TAG = "AdMobManager";

		protected InterstitialAd interstitialAd;

		/// <summary>
		/// Cleared at start when nothing is preloaded, so no splash-finished event is sent in that
		/// case.
		/// </summary>
		private bool needSendSplashFinished = true;

		private float waitForSecondsAtStart = 1f;

		private bool firstInterstitialLoaded;

		/// <summary>
		/// Reset on each load attempt until the first success, so the logged time counts from the
		/// latest retry.
		/// </summary>
		private float firstInterstitialLoadStartTime;

		private void Start()
		{
			base.Start();
			EventBus.Instance.Publish<ProviderRequestAsync<AdMobManager>>(new ProviderRequestAsync<AdMobManager>(this));
			module = GetMHModule<AdMobMHModule>();
			// A missing or disabled module deactivates the object and skips all loading.
			if (module == null || !module.enabled.AsBool)
			{
				base.gameObject.SetActive(false);
				this.Log(TAG, "No MhModule, shutting down!");
				return;
			}
			if (module.load_interstitial_at_start.AsBool)
			{
				LoadInterstitial();
				EventBus.Instance.Publish(new SplashWaitForLoad(base.GetType().Name));
			}
			else
			{
				needSendSplashFinished = false;
			}
			// Fires after one second even if the ad is still loading, so the splash is never held
			// longer than that.
			Sequence s = DOTween.Sequence();
			TweenSettingsExtensions.AppendInterval(s, waitForSecondsAtStart);
			TweenSettingsExtensions.AppendCallback(s, delegate
			{
				TellSplashFinished();
			});
			TweenExtensions.Play(s);
		}

		private void TellSplashFinished()
		{
			if (needSendSplashFinished)
			{
				EventBus.Instance.Publish(new SplashFinishedLoading(base.GetType().Name));
				needSendSplashFinished = false;
			}
		}

		private AdRequest GetRequest()
		{
			AdRequest.Builder builder = new AdRequest.Builder();
			// Test devices are added only in debug builds with load_test_ads on; the ids are split
			// on commas without trimming spaces.
			if (Debug.isDebugBuild && module.load_test_ads.AsBool)
			{
				builder.AddTestDevice("SIMULATOR");
				string[] array = module.test_device_ids.AsString.Split(',');
				foreach (string testDeviceID in array)
				{
					builder.AddTestDevice(testDeviceID);
				}
			}
			return builder.Build();
		}

		public AdMobBannerData GetBannerData()
		{
			string empty = string.Empty;
			// The Android unit id is used whatever the platform.
			empty = module.android_banner_ad_unit_id.AsString;
			if (Debug.isDebugBuild && module.load_test_ads.AsBool)
			{
				return new AdMobBannerData(empty, module.banner_size.AsString, module.banner_position.AsString, GetRequest(), module.test_device_ids.AsString);
			}
			return new AdMobBannerData(empty, module.banner_size.AsString, module.banner_position.AsString, GetRequest());
		}

		protected void LoadInterstitial()
		{
			string empty = string.Empty;
			empty = module.android_interstitial_ad_unit_id.AsString;
			// The old ad is destroyed before replacement; handlers are attached to each new
			// instance.
			if (interstitialAd != null)
			{
				interstitialAd.Destroy();
			}
			interstitialAd = new InterstitialAd(empty);
			interstitialAd.OnAdClosed += OnInterstitialClosed;
			interstitialAd.OnAdLoaded += OnInterstitialLoad;
			interstitialAd.OnAdFailedToLoad += OnInterstitialLoadFailed;
			interstitialAd.LoadAd(GetRequest());
			empty.ToString();
			if (!firstInterstitialLoaded)
			{
				firstInterstitialLoadStartTime = Time.realtimeSinceStartup;
			}
		}

		public bool HasInterstitial()
		{
			if (interstitialAd == null)
			{
				return false;
			}
			return interstitialAd.IsLoaded();
		}

		public void ShowInterstitial()
		{
			if (interstitialAd != null && interstitialAd.IsLoaded())
			{
				interstitialAd.Show();
			}
		}

		/// <summary>
		/// Returns false when no ad exists. Callbacks bind to the current instance only and are
		/// lost when LoadInterstitial or a close replaces it.
		/// </summary>
		public bool AddInterstitialCallbacks(EventHandler<EventArgs> OnAdLoaded, EventHandler<EventArgs> OnAdFailedToLoad, EventHandler<EventArgs> OnAdOpening, EventHandler<EventArgs> OnAdClosed, EventHandler<EventArgs> OnAdLeavingApplication)
		{
			if (interstitialAd == null)
			{
				return false;
			}
			if (OnAdLoaded != null)
			{
				interstitialAd.OnAdLoaded += OnAdLoaded;
			}
			if (OnAdFailedToLoad != null)
			{
				// Wrapped because this event passes AdFailedToLoadEventArgs, while the callback
				// takes EventArgs.
				interstitialAd.OnAdFailedToLoad += delegate(object sender, AdFailedToLoadEventArgs e)
				{
					OnAdFailedToLoad(sender, e);
				};
			}
			if (OnAdOpening != null)
			{
				interstitialAd.OnAdOpening += OnAdOpening;
			}
			if (OnAdClosed != null)
			{
				interstitialAd.OnAdClosed += OnAdClosed;
			}
			if (OnAdLeavingApplication != null)
			{
				interstitialAd.OnAdLeavingApplication += OnAdLeavingApplication;
			}
			return true;
		}

		private void OnInterstitialClosed(object sender, EventArgs args)
		{
			// Dispatched so StartCoroutine and logging run on Unity's main thread.
			Loom.DispatchToMainThread(delegate
			{
				this.Log(TAG, "interstitial closed!");
				StartCoroutine(DestroyInterstitialWithDelay());
			}, false, true);
		}

		private void OnInterstitialLoad(object sender, EventArgs args)
		{
			Loom.DispatchToMainThread(delegate
			{
				this.Log(TAG, "OnInterstitialLoad");
				if (!firstInterstitialLoaded)
				{
					// Seconds since the latest load attempt started, e.g. a start at 2.0 and a
					// load at 5.5 logs 3.5.
					float num = Time.realtimeSinceStartup - firstInterstitialLoadStartTime;
					this.Log(TAG, "OnInterstitialLoad finished preloading in " + num);
					TellSplashFinished();
					firstInterstitialLoaded = true;
				}
			}, false, true);
		}

		private void OnInterstitialLoadFailed(object sender, EventArgs args)
		{
			Loom.DispatchToMainThread(delegate
			{
				// The module's fail delay is the default; the network-error message switches to
				// the network-error delay.
				float delay = module.reload_interstitial_delay_at_fail.AsFloat;
				try
				{
					AdFailedToLoadEventArgs ex = args as AdFailedToLoadEventArgs;
					if (args != null)
					{
						if (ex.Message == "Request Error: A network error occurred.")
						{
							delay = module.reload_interstitial_delay_at_network_error.AsFloat;
						}
						Logger.Warn("AdMobManager failed to load interstitial. Error : " + ex.Message);
					}
				}
				catch (Exception ex2)
				{
					Debug.LogError("AdMobManager failed to load interstitial and failed to parse error. " + ex2.Message);
				}
				StartCoroutine(LoadInterstitialWithDelay(delay));
			}, false, true);
		}

		private IEnumerator LoadInterstitialWithDelay(float delay = 0.1f)
		{
			yield return new WaitForSeconds(delay);
			this.Log(TAG, "Requesting new interstitial ad!");
			LoadInterstitial();
		}

		/// <summary>
		/// Waits one second after closing, destroys the ad, then loads a fresh one on the next
		/// frame.
		/// </summary>
		private IEnumerator DestroyInterstitialWithDelay()
		{
			yield return new WaitForSeconds(1f);
			interstitialAd.Destroy();
			interstitialAd = null;
			yield return null;
			LoadInterstitial();
		}

		/// <summary>
		/// Unregisters listeners and releases the native ad when this object goes away.
		/// </summary>
		private void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
			if (interstitialAd != null)
			{
				interstitialAd.Destroy();
			}
			interstitialAd = null;
		}
	}
}
