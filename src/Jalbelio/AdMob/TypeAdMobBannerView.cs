/*
 * Drives a Google Mobile Ads banner inside the slot attacher flow. Attaching registers an event
 * bus listener, and when the AdMobManager provider arrives, its banner data is used to build the
 * BannerView, load it and hide it at first. Show and Hide switch the native view only after a load
 * has succeeded, and isShowing makes repeated calls do nothing. SDK callbacks go to the main
 * thread through Loom and are passed on for the first banner. Release destroys the native view and
 * removes every bus listener this object holds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using CrossPromo;
using Frankfort.Threading;

namespace Jalbelio.AdMob
{
    public class TypeAdMobBannerView : AdsBannerAttacher
    {
        /// <summary>
        /// Native ad view; null until provider data arrives, and null again after Release.
        /// </summary>
        BannerView adMobBannerView;

        /// <summary>
        /// Set on the main thread once the SDK reports a load; Show does nothing until then.
        /// </summary>
        bool bannerLoaded;
        bool isShowing;

        protected override void CustomAttaches()
        {
            base.CustomAttaches();

            // Init reads the fields that Setup has already stored, so the reassignment inside it
            // keeps the same values.
            Init(callbacks, banners);
        }

        protected void Init(RalraLioCallback callbacks, List<Banner> banners)
        {
            this.callbacks = callbacks;
            this.banners = banners;

            // Banner creation waits for the AdMobManager provider; each delivery builds the view
            // again from that manager's current banner data.
            Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<AdMobManager>>(this, (e) =>
            {
                CreateBanner(e.instance.GetBannerData());
            });
        }

        void CreateBanner(AdMobBannerData bannerData)
        {
            if(bannerData == null)
            {
                Log("No banner data when creating banner");
                return;
            }

            // An existing view is replaced through Release, so the old native banner is hidden,
            // unsubscribed and destroyed first; Release also removes this object's bus listeners.
            if(adMobBannerView != null)
            {
                Release();
            }

            adMobBannerView = new BannerView(bannerData.adUnitID, bannerData.adSize, bannerData.adPosition);

            adMobBannerView.OnAdLoaded += this.OnBannerLoaded;
            adMobBannerView.OnAdFailedToLoad += this.OnBannerFailedToLoad;
            adMobBannerView.OnAdOpening += this.OnBannerOpening;
            adMobBannerView.OnAdClosed += this.OnBannerClosed;
            adMobBannerView.OnAdLeavingApplication += this.OnBannerLeavingApp;
            adMobBannerView.LoadAd(bannerData.request);
            // The view is hidden right after the load request, so nothing appears until Show is
            // called after OnBannerLoaded.
            adMobBannerView.Hide();
        }

        public override void Show()
        {
            // All three checks must pass. For example, a Show that comes before the load completes
            // is dropped and is not tried again later.
            if (adMobBannerView != null && bannerLoaded && !isShowing)
            {
                isShowing = true;
                adMobBannerView.Show();
            }
        }

        public override void Hide()
        {
            if (adMobBannerView != null && isShowing)
            {
                isShowing = false;
                adMobBannerView.Hide();
            }
        }

        public override void Release()
        {
            if(adMobBannerView != null)
            {
                // Hide and the teardown sit in separate try blocks, so if Hide throws, the
                // handlers are still removed and Destroy still runs.
                try
                {
                    adMobBannerView.Hide();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                try
                {
                    adMobBannerView.OnAdLoaded -= this.OnBannerLoaded;
                    adMobBannerView.OnAdFailedToLoad -= this.OnBannerFailedToLoad;
                    adMobBannerView.OnAdOpening -= this.OnBannerOpening;
                    adMobBannerView.OnAdClosed -= this.OnBannerClosed;
                    adMobBannerView.OnAdLeavingApplication -= this.OnBannerLeavingApp;
                    adMobBannerView.Destroy();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // Cleared even if Destroy threw, so a later CreateBanner builds a new view instead
                // of releasing this one again.
                adMobBannerView = null;
            }
            
            isShowing = false;

            Events.EventBus.Instance.RemoveAllListeners(this);
        }

        void OnBannerLoaded(object sender, EventArgs args)
        {
            // The flag is set on the main thread, where Show reads it.
            Loom.DispatchToMainThread(() => {
                Log("Banner loaded.");
                bannerLoaded = true;
            });
        }

        void OnBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                Log("Banner failed to load.");
                try
                {
                    // Only banners[0] is reported; the checks skip the callback when the callbacks
                    // object or the delegate is missing, or when the banner list is null or empty.
                    if (callbacks != null && callbacks.onAdFail != null && banners != null && banners.Count > 0)
                    {
                        callbacks.onAdFail.Invoke(banners[0]);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
            // Handle the ad failed to load event.
        }

        void OnBannerOpening(object sender, EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                try
                {
                    Log("Banner opening.");

                    if (callbacks != null && callbacks.onAdView != null && banners != null && banners.Count > 0)
                    {
                        callbacks.onAdView.Invoke(banners[0]);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
            // Handle the ad opened event.
        }

        void OnBannerClosed(object sender, EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                Log("Banner closed.");
                try
                {
                    if (callbacks != null && callbacks.onAdClose != null && banners != null && banners.Count > 0)
                    {
                        callbacks.onAdClose.Invoke(banners[0]);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
            // Handle the ad closed event.
        }

        void OnBannerLeavingApp(object sender, EventArgs args)
        {
            Loom.DispatchToMainThread(() => {
                Log("Banner leaving app.");
                try
                {
                    if (callbacks != null && callbacks.onAdClick != null && banners != null && banners.Count > 0)
                    {
                        // Leaving the app is reported through onAdClick, as a click on the first
                        // banner.
                        callbacks.onAdClick.Invoke(banners[0]);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }
    }
}
