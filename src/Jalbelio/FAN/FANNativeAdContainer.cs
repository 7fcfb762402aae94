/*
 * Wraps one Audience Network native ad for a UI object. Load creates the ad from the manager's
 * native ad unit ID and registers it for impressions on the given object and buttons. SDK
 * callbacks are moved to the main thread through Loom and raise public UnityEvents for
 * subscribers. A load counts as finished only after a coroutine has fetched the icon image, which
 * then sets nativeAdLoaded and raises OnNativeAdLoaded. Unload disposes the ad and clears all
 * listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AudienceNetwork;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio.Base;
using Frankfort.Threading;
using CrossPromo;

namespace Jalbelio.FAN
{
    public class FANNativeAdContainer : BelriLin
    {
        public NativeAd nativeAd { get; private set;}

        /// <summary>
        /// Set true only by LoadImages after the icon arrives; Load and Unload reset it.
        /// </summary>
        public bool nativeAdLoaded { get; private set; }
        /// <summary>
        /// Supplies the module that holds the ad unit ID and the shared test-device registration.
        /// </summary>
        protected FANManager manager;

        public UnityEvent OnNativeAdLoaded = new UnityEvent();
        public UnityEvent OnNativeAdFailedToLoad = new UnityEvent();
        public UnityEvent OnNativeAdOpening = new UnityEvent();
        public UnityEvent OnNativeAdClosed = new UnityEvent();
        public UnityEvent OnNativeAdLeavingApplication = new UnityEvent();

        public FANNativeAdContainer(FANManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The ad unit ID always comes from zen_new_game_native_ad_unit_and. placementZone only
        /// appears in the failure log.
        /// </summary>
        public void Load(GameObject adHandlerGO, Button[] buttons, RalraLio.PlacementZone placementZone)
        {
            try
            {
                string adId = string.Empty;

                nativeAdLoaded = false;

                adId = manager.module.zen_new_game_native_ad_unit_and.AsString;

                // With no ID configured it returns after logging, and nativeAdLoaded is already
                // false.
                if (adId.Length == 0)
                {
                    Debug.LogError("no adUnit for FAN native ad");
                    return;
                }

                nativeAd = new NativeAd(adId);

                nativeAd.NativeAdDidLoad = delegate()
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        this.Log("FAN Native ad loaded.");

                        // Loading is not reported here. The coroutine runs on the base class's
                        // mono and raises OnNativeAdLoaded only after the icon is fetched.
                        mono.StartCoroutine(LoadImages());
                    });
                };

                nativeAd.NativeAdDidFailWithError = delegate(string error)
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        // Each handler is wrapped so an exception from a subscriber is logged
                        // instead of propagating out of the dispatched action.
                        try
                        {
                            this.Log("FAN Native ad failed to load with error: " + error + " " + placementZone);
                            OnNativeAdFailedToLoad.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    });
                };

                nativeAd.NativeAdWillLogImpression = delegate()
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        try
                        {
                            this.Log("FAN Native ad logged impression.");
                            OnNativeAdOpening.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    });
                };

                nativeAd.NativeAdDidClick = delegate()
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        try
                        {
                            this.Log("FAN Native ad clicked.");
                            OnNativeAdLeavingApplication.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    });
                };

                nativeAd.NativeAdDidFinishHandlingClick = delegate()
                {
                    Loom.DispatchToMainThread(() =>
                    {
                        this.Log("FAN Native NativeAdDidFinishHandlingClick");
                    });
                };

                // Test devices and impression registration are set up before LoadAd, so they apply
                // to this request.
                manager.AddTestDevices();
                nativeAd.RegisterGameObjectForImpression(adHandlerGO, buttons);
                nativeAd.LoadAd();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // A failure anywhere during setup disposes the partly built ad and drops
                // listeners.
                Unload();
            }
        }

        /// <summary>
        /// Clears nativeAdLoaded even when there is no ad. Subscribers lose their listeners and
        /// must re-attach before the next Load.
        /// </summary>
        public void Unload()
        {
            nativeAdLoaded = false;
            if (nativeAd == null)
                return;

            OnNativeAdLoaded.RemoveAllListeners();
            OnNativeAdFailedToLoad.RemoveAllListeners();
            OnNativeAdOpening.RemoveAllListeners();
            OnNativeAdClosed.RemoveAllListeners();
            OnNativeAdLeavingApplication.RemoveAllListeners();

            nativeAd.Dispose();
            nativeAd = null;
        }

        /// <summary>
        /// Waits for whatever LoadIconImage yields before marking the ad loaded, so UI built from
        /// OnNativeAdLoaded can rely on the icon.
        /// </summary>
        IEnumerator LoadImages()
        {
            yield return nativeAd.LoadIconImage(nativeAd.IconImageURL);
            nativeAdLoaded = true;
            OnNativeAdLoaded.Invoke();
        }
    }
}
