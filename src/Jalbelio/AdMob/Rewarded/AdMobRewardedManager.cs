/*
 * Wraps the Google Mobile Ads rewarded video singleton. The constructor reads timings and the ad
 * unit id from a module config, announces this instance as a provider, hooks the native callbacks
 * and can start a first load while holding the splash screen. Native events are passed to the main
 * thread through Loom, where the adRequestRunning, adClosed and adRewardGiven flags change, and a
 * failed load retries after a delay. Close and reward events are paired, with a short wait for a
 * reward after a close, and the result goes to the caller's close callback. The caller callbacks
 * are then cleared and the next load is scheduled, so callers register again before each show.
 */
using System;
using DG.Tweening;
using GoogleMobileAds.Api;
using Jalbelio.AdsFree;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using Frankfort.Threading;

namespace Jalbelio.AdMob.Rewarded
{
    public class AdMobRewardedManager : BelriLin
    {
        /// <summary>
        /// Matched exactly against the failure message to choose the no-network retry delay; any
        /// other message uses the load-error delay.
        /// </summary>
        private const string rewardedAdError_NO_NETWORK_CONNECTION =
           "Failed to receive ad with error: No network connection.";
        private const string NO_FILL = "No fill";

        AdMobRewardedMHModule module;
        private RewardBasedVideoAd rewardBasedVideo;
        private string adUnitId;
        private float timeToWaitAfterLoadFail;
        private float timeToWaitAfterNoNetwork;
        private float timeToWaitAfterAdClosed;
        private bool adRequestRunning = false;

        /// <summary>
        /// True while the splash screen waits on this manager. TellSplashFinished reports once and
        /// then clears it.
        /// </summary>
        private bool splashScreenLoad = true;
        private float waitForSecondsAtStart = 1;

        private bool adClosed = false;
        private bool adRewardGiven = false;
        /// <summary>
        /// Seconds to wait after a close for a late reward event before reporting the view as
        /// unrewarded.
        /// </summary>
        private float adRewardTimeoutDuration = 0.15f;
        private Sequence adRewardTimeout;

        private EventHandler<EventArgs> InternalAdLoaded;
        private EventHandler<AdFailedToLoadEventArgs> InternalAdFailedToLoad;

        private EventHandler<EventArgs> InternalAdOpening;

        private EventHandler<RewardedAdResultEventArgs> InternalAdClosed;

        private EventHandler<EventArgs> InternalAdLeavingApplication;

        //--------------------------------------------------------------
        //cons
        public AdMobRewardedManager()
        {
            // If the module is missing or disabled, the constructor returns here and
            // rewardBasedVideo stays null. HasRewardedVideo and AddRewardedVideoCallbacks then
            // return false, and ShowRewardedVideo does nothing.
            module = GetMHModule<AdMobRewardedMHModule>();

            if (module == null || !module.enabled.AsBool)
            {
                this.Log("Module not available or disabled. Shutting down");
                return;
            }

            timeToWaitAfterLoadFail = module.time_to_wait_after_load_error.AsFloat;
            timeToWaitAfterNoNetwork = module.time_to_wait_after_no_network_error.AsFloat;
            timeToWaitAfterAdClosed = module.time_to_wait_after_ad_closed.AsFloat;

            // Listeners such as DebugAdMobRewarded receive this instance through the sticky
            // provider event.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<AdMobRewardedManager>(this));

            adUnitId = module.android_rewarded_ad_unit_id.AsString;

            rewardBasedVideo = RewardBasedVideoAd.Instance;

            AddDefaultCallbacks();

            if (module.load_rewared_video_at_start.AsBool)
            {
                // Registers a splash wait keyed by the class name. TellSplashFinished releases it
                // on the first load result or when the timer below fires, whichever comes first.
                EventBus.Instance.Publish(new StickyChannel.SplashWaitForLoad(GetType().Name));
                LoadRewardedVideo();
            }
            else
            {
                splashScreenLoad = false;
            }
           

            // Fallback timer that releases the splash after waitForSecondsAtStart seconds even if
            // the load has not answered.
            Sequence testSequence = DOTween.Sequence();
            testSequence.AppendInterval(waitForSecondsAtStart);
            testSequence.AppendCallback(() => TellSplashFinished());
            testSequence.Play();
        }



        //--------------------------------------------------------------
        //public queries
        public bool HasRewardedVideo()
        {
            if (rewardBasedVideo != null && rewardBasedVideo.IsLoaded())
                return true;

            return false;
        }

        public void LoadRewardedVideo()
        {
            // Allows only one request in flight; the main-thread handlers clear the flag when a
            // load succeeds or fails.
            if (adRequestRunning)
                return;

            // Resets the pairing flags so that close and reward events from the previous ad cannot
            // combine with the next one.
            adClosed = false;
            adRewardGiven = false;

            AdRequest adRequest = new AdRequest.Builder().Build();
            // Load the rewarded ad with the request.
            rewardBasedVideo.LoadAd(adRequest, adUnitId);

            adRequestRunning = true;
        }


        //--------------------------------------------------------------
        //public commands
        public void ShowRewardedVideo()
        {
            if (HasRewardedVideo())
                rewardBasedVideo.Show();
        }

        /// <summary>
        /// Replaces any earlier caller callbacks, because they are cleared first. The failure
        /// handler is wrapped so the caller receives a plain EventArgs in place of
        /// AdFailedToLoadEventArgs. Returns false when the ad object was never created.
        /// </summary>
        public bool AddRewardedVideoCallbacks(EventHandler<EventArgs> OnAdLoaded,
            EventHandler<EventArgs> OnAdFailedToLoad,
            EventHandler<EventArgs> OnAdOpening,
            EventHandler<RewardedAdResultEventArgs> OnAdClosed,
            EventHandler<EventArgs> OnAdLeavingApplication)
        {
            if (rewardBasedVideo == null)
                return false;

            //first clear yourself
            ClearInternalCallbacks();

            if (OnAdLoaded != null)
                InternalAdLoaded = OnAdLoaded;

            if (OnAdFailedToLoad != null)
                InternalAdFailedToLoad += (sender, e) => { OnAdFailedToLoad(sender, new EventArgs()); };

            if (OnAdOpening != null)
                InternalAdOpening += OnAdOpening;

            if (OnAdClosed != null)
                InternalAdClosed += OnAdClosed;

            if (OnAdLeavingApplication != null)
                InternalAdLeavingApplication += OnAdLeavingApplication;

            return true;
        }

        private void ClearInternalCallbacks()
        {
            if (rewardBasedVideo == null)
                return;

            InternalAdLoaded = null;
            InternalAdFailedToLoad = null;
            InternalAdOpening = null;
            InternalAdClosed = null;
            InternalAdLeavingApplication = null;
        }

        //--------------------------------------------------------------
        //internal methods
        private void AddDefaultCallbacks()
        {
            if (rewardBasedVideo == null)
                return;

            // Removing each handler before adding it keeps it subscribed once on the shared
            // singleton, even if this runs again.
            rewardBasedVideo.OnAdLoaded -= OnNativeAdLoaded;
            rewardBasedVideo.OnAdLoaded += OnNativeAdLoaded;

            rewardBasedVideo.OnAdFailedToLoad -= OnNativeAdFailedToLoad;
            rewardBasedVideo.OnAdFailedToLoad += OnNativeAdFailedToLoad;

            rewardBasedVideo.OnAdOpening -= OnNativeAdOpening;
            rewardBasedVideo.OnAdOpening += OnNativeAdOpening;

            rewardBasedVideo.OnAdStarted -= OnNativeAdStarted;
            rewardBasedVideo.OnAdStarted += OnNativeAdStarted;

            rewardBasedVideo.OnAdClosed -= OnNativeAdClosed;
            rewardBasedVideo.OnAdClosed += OnNativeAdClosed;

            rewardBasedVideo.OnAdRewarded -= OnNativeAdRewarded;
            rewardBasedVideo.OnAdRewarded += OnNativeAdRewarded;

            rewardBasedVideo.OnAdLeavingApplication -= OnNativeAdLeavingApplication;
            rewardBasedVideo.OnAdLeavingApplication += OnNativeAdLeavingApplication;
        }

        //--------------------------------------------------------------
        // event callbacks

        private void TellSplashFinished()
        {
            if (splashScreenLoad)
            {
                EventBus.Instance.Publish(new StickyChannel.SplashFinishedLoading(this.GetType().Name));
                splashScreenLoad = false;
            }
        }

        private void OnNativeAdLoaded(object sender, EventArgs e)
        {
            Loom.DispatchToMainThread(() =>
            {
                adRequestRunning = false;
                TellSplashFinished();
                this.Log("rewarded ad loaded");
            });

            // The caller callback runs directly on the thread that raised the native event,
            // outside the main-thread dispatch above.
            if (InternalAdLoaded != null)
                InternalAdLoaded(sender, e);
        }

        private void OnNativeAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            Loom.DispatchToMainThread(() =>
            {
                adRequestRunning = false;
                TellSplashFinished();
                //try reload after n seconds
                float timeToWait = timeToWaitAfterLoadFail;
                if (e.Message == rewardedAdError_NO_NETWORK_CONNECTION)
                    timeToWait = timeToWaitAfterNoNetwork;

                // Schedules the retry on a tween timer. For example, with a load-error wait of 5
                // seconds, LoadRewardedVideo runs again 5 seconds after the failure is handled.
                Sequence testSequence = DOTween.Sequence();
                testSequence.AppendInterval(timeToWait);
                testSequence.AppendCallback(LoadRewardedVideo);
                testSequence.Play();

                this.Log("rewarded ad failed to load " + e.Message);
            });

            if (InternalAdFailedToLoad != null)
                InternalAdFailedToLoad(sender, e);
        }

        private void OnNativeAdOpening(object sender, EventArgs e)
        {
            Loom.DispatchToMainThread(() => { this.Log("rewarded ad opening"); });

            if (InternalAdOpening != null)
                InternalAdOpening(sender, e);
        }

        private void OnNativeAdStarted(object sender, EventArgs e)
        {
        }

        private void OnNativeAdClosed(object sender, EventArgs e)
        {
            // A close is not passed straight to the caller; it goes through the close/reward
            // pairing below.
            Loom.DispatchToMainThread(() =>
            {
                this.Log("rewarded ad closed");
                adClosed = true;
                NativeAdClosedOrFinished(sender);
            });
        }

        private void OnNativeAdRewarded(object sender, Reward e)
        {
            Loom.DispatchToMainThread(() =>
            {
                this.Log("rewarded ad finished " + e.Type + " " + e.Amount);
                adRewardGiven = true;
                NativeAdClosedOrFinished(sender);
            });
        }

        private void OnNativeAdLeavingApplication(object sender, EventArgs e)
        {
            Loom.DispatchToMainThread(() => { this.Log("rewarded ad leaving application"); });

            if (InternalAdLeavingApplication != null)
                InternalAdLeavingApplication(sender, e);
        }


        /// <summary>
        /// Pairs close and reward. With both flags set, it kills any pending timeout and reports
        /// success. With only a close, it starts a timer of adRewardTimeoutDuration (0.15 s) that
        /// calls back with timedOut true and reports failure. With only a reward, it waits for the
        /// close, which will then find both flags. For example, a close followed 0.1 s later by a
        /// reward reports success and kills the timer.
        /// </summary>
        private void NativeAdClosedOrFinished(object sender, bool timedOut = false)
        {
            if (timedOut)
            {
                this.Log("Timed out waiting for reward event");
                AdFinishedAndRewardChecked(sender, false);
                return;
            }

            if (adClosed && adRewardGiven)
            {
                this.Log("Received both events");
                if (adRewardTimeout != null)
                    adRewardTimeout.Kill(false);

                AdFinishedAndRewardChecked(sender, true);
            }
            else if (adRewardGiven)
            {
                //something probably wrong, nothing to do here
            }
            else if (adClosed)
            {
                this.Log("Starting timeout for reward event");
                //wait briefly for reward event
                adRewardTimeout = DOTween.Sequence();
                adRewardTimeout.AppendInterval(adRewardTimeoutDuration);
                adRewardTimeout.AppendCallback(() => { NativeAdClosedOrFinished(sender, true); });
                adRewardTimeout.Play();
            }
        }

        private void AdFinishedAndRewardChecked(object sender, bool rewardSuccess)
        {
            // The caller receives the result before its callbacks are cleared in
            // ClearCallbacksAndReload.
            if (InternalAdClosed != null)
                InternalAdClosed(sender, new RewardedAdResultEventArgs(rewardSuccess));

            ClearCallbacksAndReload();
        }

        private void ClearCallbacksAndReload()
        {
            // Clears the caller callbacks at once, then waits timeToWaitAfterAdClosed before
            // loading the next ad.
            Sequence reloadSequence = DOTween.Sequence();
            reloadSequence.AppendCallback(ClearInternalCallbacks);
            reloadSequence.AppendInterval(timeToWaitAfterAdClosed);
            reloadSequence.AppendCallback(LoadRewardedVideo);
            reloadSequence.Play();
        }
    }
}
