// Stand-in for the Google Mobile Ads (AdMob) SDK, GoogleMobileAds.Api; the rest of the library
// (AdEnums, the client interfaces) is in src/GoogleMobileAds. An ad service is not rebuilt: every
// ad loads on the next frame with no content, shows nothing, and calls back in the SDK's order
// (opening, then closed; a rewarded video that is shown plays to its end and calls OnAdRewarded
// before OnAdClosed).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public List<string> TestDevices { get; private set; }

        private AdRequest(List<string> testDevices)
        {
            TestDevices = testDevices;
        }

        public class Builder
        {
            private readonly List<string> testDevices = new List<string>();

            public Builder AddTestDevice(string deviceId)
            {
                testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(new List<string>(testDevices));
            }
        }
    }

    public class AdSize
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize MediumRectangle = new AdSize(300, 250);
        public static readonly AdSize IABBanner = new AdSize(468, 60);
        public static readonly AdSize Leaderboard = new AdSize(728, 90);
        public static readonly AdSize SmartBanner = new AdSize(-1, -2);
    }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs { }

    /// <summary>What the three ad kinds share: a load that answers on the next frame.</summary>
    public abstract class StandInAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        protected bool loaded;
        protected bool destroyed;
        protected string adUnitId;

        /// <summary>
        /// The request is ignored and every load succeeds, so OnAdFailedToLoad is never raised
        /// here, unlike the SDK, which reports failed loads such as no fill.
        /// </summary>
        protected void Load(AdRequest request)
        {
            loaded = false;
            ServiceCallbacks.NextFrame(() =>
            {
                if (destroyed) return;
                loaded = true;
                Debug.Log("[AdMob stand-in] " + GetType().Name + " " + adUnitId + " loaded (no content)");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        protected void RaiseOpening() => OnAdOpening?.Invoke(this, EventArgs.Empty);
        protected void RaiseClosed() => OnAdClosed?.Invoke(this, EventArgs.Empty);

        public bool IsLoaded()
        {
            return loaded && !destroyed;
        }
    }

    public class InterstitialAd : StandInAd
    {
        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request) => Load(request);

        /// <summary>An interstitial is shown once; the empty ad is closed on the frame after it opens.</summary>
        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            ServiceCallbacks.NextFrame(() =>
            {
                if (destroyed) return;
                RaiseOpening();
                ServiceCallbacks.NextFrame(() => { if (!destroyed) RaiseClosed(); });
            });
        }

        public void Destroy()
        {
            destroyed = true;
        }
    }

    public class BannerView : StandInAd
    {
        /// <summary>
        /// Size and position are ignored, unlike the SDK, which lays out the banner by them.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
        }

        public bool Visible { get; private set; }

        public void LoadAd(AdRequest request) => Load(request);
        public void Show()
        {
            Visible = true;
            Debug.Log("[AdMob stand-in] BannerView " + adUnitId + " shown (no content)");
        }

        public void Hide() => Visible = false;

        public void Destroy()
        {
            destroyed = true;
            Visible = false;
        }
    }

    public class RewardBasedVideoAd : StandInAd
    {
        private static RewardBasedVideoAd instance;
        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (instance == null) instance = new RewardBasedVideoAd();
                return instance;
            }
        }

        static RewardBasedVideoAd()
        {
            Engine.ResetHooks += () => instance = null;
        }

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        private RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            Load(request);
        }

        /// <summary>The empty video plays to its end: opening, started, rewarded, then closed.</summary>
        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            ServiceCallbacks.NextFrame(() =>
            {
                RaiseOpening();
                OnAdStarted?.Invoke(this, EventArgs.Empty);
                ServiceCallbacks.NextFrame(() =>
                {
                    // The reward is fixed, unlike the SDK, where its type and amount come from the
                    // ad unit's settings.
                    OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                    RaiseClosed();
                });
            });
        }
    }
}
