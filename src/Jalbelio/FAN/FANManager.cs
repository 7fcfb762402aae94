/*
 * Runs the Audience Network ads. It owns one round interstitial that it creates, loads and
 * replaces itself, and it hands out in-game banner views and native-ad containers on request. The
 * constructor publishes the manager on the EventBus and holds the splash screen until the first
 * interstitial result or a one-second timeout. SDK callbacks are moved to the main thread through
 * Loom before they change state or raise the UnityEvents that AddInterstitialCallbacks subscribes
 * to. A closed interstitial is replaced after 0.2 s and a failed one after 15 or 60 s. Error 606,
 * from this class or from a banner view, clears sdkValid, and that stops later interstitial loads
 * and makes HasBanner and HasInterstitial report false.
 */
using AudienceNetwork;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CrossPromo;
using Jalbelio.Base;
using Jalbelio.Events;
using Frankfort.Threading;

namespace Jalbelio.FAN
{
    public class FANManager : BelriLin
    {
        /// <summary>
        /// ParseError extracts this code from a "(#606)" suffix. On a failed interstitial or banner
        /// it clears sdkValid.
        /// </summary>
        public const int ERROR_CODE_SDK_NOT_SUPPORTED = 606;

        /// <summary>
        /// Set even when the constructor bails out on a null or disabled module.
        /// FANNativeAdContainer also reads its ad unit IDs from here.
        /// </summary>
        public FANMHModule module { get; private set; }

        protected InterstitialAd interstitialAd;
        /// <summary>
        /// True only between the DidLoad callback and the next LoadRoundInterstitial, which resets
        /// it before creating a new ad.
        /// </summary>
        protected bool interstitialIsLoaded;
        /// <summary>
        /// Cleared on unload so that each new interstitial raises OnInterAdOpening at most once.
        /// </summary>
        protected bool interstitialImpressionSent;
        /// <summary>
        /// Pending reload timer for the interstitial, used after both failures and closes. It is
        /// killed before a new one is scheduled, so only one reload waits at a time.
        /// </summary>
        protected Tween failedBannerReload;

        /// <summary>
        /// Seconds before retrying a failed interstitial when MHCrossPromo has a FAN_INTERSTITIAL
        /// banner; otherwise 60 s is used.
        /// </summary>
        protected float waitAfterFailInterstitial = 15f;
        /// <summary>
        /// Upper bound in seconds on how long the splash waits for the first interstitial result.
        /// </summary>
        protected float waitForSecondsAtStart = 1f;

        /// <summary>
        /// Raised on the main thread from the SDK callbacks. UnloadRoundInterstitial empties every
        /// one of them.
        /// </summary>
        protected UnityEvent OnInterAdLoaded = new UnityEvent();
        protected UnityEvent OnInterAdFailedToLoad = new UnityEvent();
        protected UnityEvent OnInterAdOpening = new UnityEvent();
        protected UnityEvent OnInterAdClosed = new UnityEvent();
        protected UnityEvent OnInterAdLeavingApplication = new UnityEvent();

        /// <summary>
        /// One-shot flag so SplashFinishedLoading is published once, whichever of load, failure,
        /// error or timeout comes first.
        /// </summary>
        protected bool needSendSplashFinished = true;
        /// <summary>
        /// Public so TypeAdFANBannerView can clear it when a banner reports error 606.
        /// </summary>
        public bool sdkValid = true;

        public FANManager(FANMHModule module)
        {
            this.module = module;
            // With a null or disabled module nothing is published and no ad is loaded, so
            // listeners never receive this instance.
            if (module == null || !module.enabled.AsBool)
            {
                this.Log("No FANMHModule, shutting down!");
                return;
            }

            // TypeAdFANBannerView listens on this channel to obtain the manager and start its
            // banner.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<FANManager>(this));
            // Keyed by the type name; the matching SplashFinishedLoading from TellSplashFinished
            // uses the same name.
            EventBus.Instance.Publish(new StickyChannel.SplashWaitForLoad(this.GetType().Name));

            EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, (e) =>
				{
					// Only a real exit disposes the interstitial; closing the quit menu without
					// exiting leaves it loaded.
					if(e.exitingApp)
						UnloadRoundInterstitial();
				});

            LoadRoundInterstitial();
        }

        /// <summary>
        /// Depends only on sdkValid; it does not check that a banner ad unit ID is configured.
        /// </summary>
        public bool HasBanner()
        {
            if (!sdkValid)
                return false;

            return true;
        }

        /// <summary>
        /// Builds an AdView for a placement and registers it on AdHandlerGO. It returns null for
        /// any zone other than MOBILE_BANNER_IN_GAME_ROUND_SP, or when that zone's ID is empty.
        /// Passing autoLoad false lets the caller attach callbacks before calling LoadAd.
        /// </summary>
        public AdView GetIngameBanner(GameObject AdHandlerGO, string placementZone, bool autoLoad = true, AdSize adSize = AdSize.BANNER_HEIGHT_50)
        {
            string adId = string.Empty;
            switch (placementZone)
            {
                case "MOBILE_BANNER_IN_GAME_ROUND_SP":
                    adId = module.board_banner_ad_unit_and.AsString;
                    break;
            }

            if (String.IsNullOrEmpty(adId))
            {
                Logger.Warn("FAN no ad unit ID GetIngameBanner " + placementZone);
                return null;
            }

            var adView = new AdView(adId, adSize);

            // An AdHandler left on the object from an earlier view is destroyed before the new
            // view registers with it.
            AdHandler ah = AdHandlerGO.GetComponent<AdHandler>();
            if (ah != null)
                UnityEngine.Object.Destroy(ah);
            adView.Register(AdHandlerGO);

            // Test devices are registered before any load is issued on this view.
            AddTestDevices();

            if (autoLoad)
                adView.LoadAd();

            return adView;
        }

        /// <summary>
        /// Does nothing when no interstitial exists, so impression state and listeners survive only
        /// in that case.
        /// </summary>
        private void UnloadRoundInterstitial()
        {
            if (interstitialAd != null)
            {
                interstitialAd.Dispose();
                interstitialAd = null;
                // Removing every listener means handlers added through AddInterstitialCallbacks
                // last only until the next reload, which follows every close and failure.
                OnInterAdLoaded.RemoveAllListeners();
                OnInterAdFailedToLoad.RemoveAllListeners();
                OnInterAdOpening.RemoveAllListeners();
                OnInterAdClosed.RemoveAllListeners();
                OnInterAdLeavingApplication.RemoveAllListeners();
                interstitialImpressionSent = false;
            }
        }

        /// <summary>
        /// Replaces the current interstitial with a fresh one and starts loading it. Every exit
        /// path that cannot load, whether an empty ID or an exception, still releases the splash.
        /// No retry is scheduled on those paths.
        /// </summary>
        protected void LoadRoundInterstitial()
        {
            if (sdkValid == false)
                return;
            
            try
            {
                // Disposes the previous ad and its listeners first, so only one interstitial is
                // ever registered.
                UnloadRoundInterstitial();

                string adId = string.Empty;
                adId = module.inters_rounds_ad_unit_and.AsString;

                if (adId.Length == 0)
                {
                    Debug.LogError("No adUnit for FAN round interstitial");
                    TellSplashFinished();
                    return;
                }

                interstitialIsLoaded = false;
                interstitialAd = new InterstitialAd(adId);
                // Registered on the base class's mono GameObject.
                interstitialAd.Register(mono.gameObject);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // The ad is nulled after an exception, so HasInterstitial reports false until a
                // later load succeeds.
                interstitialAd = null;
                TellSplashFinished();
                return;
            }

            interstitialAd.InterstitialAdDidLoad = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    OnInterAdLoaded.Invoke();
                    TellSplashFinished();
                    // The flag is set after listeners run, so a handler that calls HasInterstitial
                    // from OnInterAdLoaded still sees false.
                    interstitialIsLoaded = true;
                });
            };

            interstitialAd.InterstitialAdDidFailWithError = delegate(string error)
            {
                Loom.DispatchToMainThread(() =>
                {
                    this.Log("Interstitial ad failed to load with error: " + error);
                    OnInterAdFailedToLoad.Invoke();
                    TellSplashFinished();

                    // timerAux exists only as a tween target. Tweening it to 100 over delay
                    // seconds acts as a timer whose completion reloads the ad.
                    float timerAux = 0.0f;
                    if (failedBannerReload != null)
                        failedBannerReload.Kill();
                    
                    int code = ParseError(error);
                    
					switch (code)
					{
						case ERROR_CODE_SDK_NOT_SUPPORTED:
							this.Log("FAN SDK not supported. Disabling!");
							sdkValid = false;
							// Returns before a retry is scheduled, so after 606 no further
							// interstitial is requested.
							return;
					}

                    // For example, the retry comes after 15 s when MHCrossPromo has a
                    // FAN_INTERSTITIAL banner and after 60 s when it has none.
                    float delay = waitAfterFailInterstitial;
					if (!MHCrossPromo.GetInstance().HasBanner(RalraLio.Type.FAN_INTERSTITIAL))
					{
						delay = 60f;
					}
                    failedBannerReload = DOTween.To(() => timerAux, x => timerAux = x, 100, delay).OnComplete(() =>
                        {
                            LoadRoundInterstitial();
                        });
                });
            };

            interstitialAd.InterstitialAdWillLogImpression = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    // The SDK can report an impression more than once; only the first per ad
                    // raises OnInterAdOpening.
                    if (interstitialImpressionSent)
                    {
                        this.Log("Ignoring multiple impression logs");
                    }
                    else
                    {
                        interstitialImpressionSent = true;
                        this.Log("Interstitial ad logged impression.");
                        OnInterAdOpening.Invoke();
                    }
                });
            };

            interstitialAd.InterstitialAdDidClick = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    this.Log("Interstitial ad clicked.");
                    OnInterAdLeavingApplication.Invoke();
                });
            };

            interstitialAd.InterstitialAdWillClose = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    // Only logged. Listeners are notified on DidClose.
                    this.Log("Interstitial ad WILL closed.");
                });
            };
            
            interstitialAd.InterstitialAdDidClose = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    this.Log("Interstitial ad closed.");
                    // Listeners run before the reload is scheduled, and that reload will clear
                    // them.
                    OnInterAdClosed.Invoke();

                    float timerAux = 0.0f;
                    if (failedBannerReload != null)
                        failedBannerReload.Kill();
                    // After 0.2 s a fresh interstitial is requested, so the next one is ready soon
                    // after this one closes.
                    failedBannerReload = DOTween.To(() => timerAux, x => timerAux = x, 100, 0.2f).OnComplete(() =>
                        {
                            LoadRoundInterstitial();
                        });
                });
            };

            AddTestDevices();
            interstitialAd.LoadAd();

            // Fallback that releases the splash after waitForSecondsAtStart even if no callback
            // has arrived. It is started on every load, but after the first time
            // needSendSplashFinished is false and it does nothing.
            Sequence jackSequence = DOTween.Sequence();
            jackSequence.AppendInterval(waitForSecondsAtStart);
            jackSequence.AppendCallback(() =>
                {
                    TellSplashFinished();
                });
            jackSequence.Play();
        }

        private void TellSplashFinished()
        {
            if (needSendSplashFinished)
            {
                EventBus.Instance.Publish(new StickyChannel.SplashFinishedLoading(GetType().Name));
                needSendSplashFinished = false;
            }
        }

        /// <summary>
        /// True only when an ad exists and its DidLoad callback has run. Any exception is logged
        /// and counted as false.
        /// </summary>
        public bool HasInterstitial()
        {
            if (!sdkValid)
                return false;
            
            try
            {
                var valid = interstitialAd != null && interstitialIsLoaded;
                if (!valid)
                {
                    if (interstitialAd == null)
                    {
                        this.Log("FAN interstitialAd is null");
                    }
                    else
                    {
                        this.Log("FAN interstitialAd is NOT valid");
                    }
                }
                return valid;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Shows the interstitial only if it is loaded. When none exists it starts a load, but that
        /// load completes later through DidLoad, so nothing is shown on this call.
        /// </summary>
        public void ShowInterstitial(GameObject adHandlerGO)
        {
            if (!sdkValid)
                return;
            
            try
            {
                if (interstitialAd == null)
                {
                    Debug.LogError("FAN called ShowInterstitial but no interstitialAd");
                    LoadRoundInterstitial();
                }

                if (HasInterstitial())
                {
                    interstitialAd.Show();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Wraps each non-null handler in a listener that dispatches it to the main thread with
        /// this manager as sender. It returns false, attaching nothing, when no interstitial
        /// exists. Calling it twice attaches duplicates, and all of them are dropped on the next
        /// unload.
        /// </summary>
        public bool AddInterstitialCallbacks(EventHandler<EventArgs> OnAdLoaded,
            EventHandler<EventArgs> OnAdFailedToLoad,
            EventHandler<EventArgs> OnAdOpening,
            EventHandler<EventArgs> OnAdClosed,
            EventHandler<EventArgs> OnAdLeavingApplication)
        {
            if (interstitialAd == null)
                return false;

            if (OnAdLoaded != null)
                OnInterAdLoaded.AddListener(() =>
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        OnAdLoaded(this, new EventArgs());
                    });
                });
            
            if (OnAdFailedToLoad != null)
                OnInterAdFailedToLoad.AddListener(() =>
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        OnAdFailedToLoad(this, new EventArgs());
                    });
                });
            
            if (OnAdOpening != null)
                OnInterAdOpening.AddListener(() =>
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        OnAdOpening(this, new EventArgs());
                    });
                });
            
            if (OnAdClosed != null)
                OnInterAdClosed.AddListener(() =>
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        OnAdClosed(this, new EventArgs());
                    });
                });
            
            if (OnAdLeavingApplication != null)
                OnInterAdLeavingApplication.AddListener(() =>
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        OnAdLeavingApplication(this, new EventArgs());
                    });
                });

            return true;
        }

        /// <summary>
        /// Returns a new, unloaded container each call; the caller must call Load on it.
        /// </summary>
        public FANNativeAdContainer GetNativeAd()
        {
            return new FANNativeAdContainer(this);
        }

        /// <summary>
        /// Entries are not trimmed. For example, "a, b" registers "a" and " b". This runs on every
        /// banner, interstitial and native load.
        /// </summary>
        public void AddTestDevices()
        {
            var testDeviceIds = module.test_device_ids.AsString.Split(new[]{','});
            if (testDeviceIds == null || testDeviceIds.Length == 0)
            {
                this.Log("FAN no test ids!!");
                return;
            }

            foreach (var testDeviceId in testDeviceIds)
            {
                AdSettings.AddTestDevice(testDeviceId);
            }
        }

        /// <summary>
        /// Example: "No fill. Please refer to https://developers.facebook.com/docs/audience-network/errors for more information. (#1001)" => 1001 
        /// </summary>
        /// <param name="errorMessage">Error message.</param>
        public static int ParseError(string errorMessage)
        {
            // Returns -1 when there is no "(#digits)" group, when the digits overflow an int, or
            // when anything throws.
            try
            {
                int errorCode = -1;
                // Group 1 captures only the digits, so "(#606)" yields "606".
                Regex regex = new Regex(@"\(#(\d+)\)");
                Match match = regex.Match(errorMessage);
                if (match.Success)
                {
                    // A digit run too long for Int32, such as "(#99999999999)", fails TryParse and
                    // gives -1.
                    if(!Int32.TryParse(match.Groups[1].Value, out errorCode))
                        errorCode = -1;
                    return errorCode;
                }
                else
                {
                    errorCode = -1;
                    return errorCode;
                }
            }
            catch(Exception e)
            {
                // A null message makes Regex.Match throw; the exception is logged here and -1 is
                // returned.
                Logger.Info("Could not parse code from Error message. "+e.Message);
                return -1;
            }
        }
    }
}
