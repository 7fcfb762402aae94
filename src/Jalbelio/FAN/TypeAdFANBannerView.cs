/*
 * Attaches an Audience Network banner to a cross-promo slot. It waits for a FANManager to appear
 * on the EventBus, asks it for an AdView sized from the first banner's slug, wires SDK callbacks
 * to the inherited callbacks for that banner, and then loads it. Show creates the view on demand
 * and displays it. Hide disposes it only if it was showing, and Release disposes it in any case
 * and drops the event listener.
 */
using UnityEngine;
using System.Collections.Generic;
using AudienceNetwork;
using CrossPromo;
using Jalbelio.Base;
using Jalbelio.Events;
using Frankfort.Threading;

namespace Jalbelio.FAN
{
    public class TypeAdFANBannerView : AdsBannerAttacher 
    { 
        /// <summary>
        /// Current AdView, or null before the first load and after Hide or Release.
        /// </summary>
        AdView bannerData;
        FANManager boss;
        /// <summary>
        /// True from Show until Hide, so Hide leaves a loaded but never-shown view in place.
        /// </summary>
        bool showing;
        static FBAdViewBridgeCallback aff;

        public TypeAdFANBannerView()
            : base()
        { 
        }

        protected override void CustomAttaches()
        {
            base.CustomAttaches();
            // Hands the inherited callbacks and banners to Init after the base attach step has
            // run.
            Init(callbacks, banners);
        }

        protected void Init(RalraLioCallback callbacks, List<Banner> banners)
        {
            this.callbacks = callbacks;
            this.banners = banners;

            // A FANManager publishes itself on this channel when constructed with an enabled
            // module; receiving it stores the manager and starts loading.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FANManager>>(this, (e) =>
            {
                boss = e.instance;
                Load();
            });
        }


        protected void Load()
        {
            // Skipped when a view already exists, no manager has arrived yet, or there is no
            // parent slot.
            if (bannerData != null || boss == null || parentBannerGO == null)
                return;

            string placementZone = parentBannerGO.GetComponent<XPromoSlot>().placementZoneString;
            AdSize size = AdSize.BANNER_HEIGHT_50;
            // The match ignores case, so a slug like "Top_BigSize" gets the 90-pixel banner and
            // any other slug gets 50.
            if (banners[0].slug.ToLower().Contains("bigsize"))
            {
			    size = AdSize.BANNER_HEIGHT_90;
            }
            // Requested with autoLoad false so the callbacks below are set before LoadAd. A null
            // result, such as for an unmapped placement zone, leaves bannerData null so a later
            // Show retries.
            bannerData = boss.GetIngameBanner(slotGO.transform.gameObject, placementZone, false, size);
            if (bannerData == null)
                return;
            bannerData.AdViewDidLoad = delegate()
            {
            };
            bannerData.AdViewDidFailWithError = delegate (string error)
            {
                Loom.DispatchToMainThread(() =>
                {
                    this.Log("Banner failed to load.");

                    int code = FANManager.ParseError(error);
                    
                    switch (code)
                    {
                        case FANManager.ERROR_CODE_SDK_NOT_SUPPORTED:
                            this.Log("FAN SDK not supported. Disabling!");
                            // Sets the manager's shared flag, so HasBanner and HasInterstitial
                            // report false afterwards and no further interstitial loads start.
                            boss.sdkValid = false;
                            break;
                    }

                    // The fail callback is still reported for banner 0 after 606.
                    if (this.callbacks != null && this.callbacks.onAdFail != null && banners != null && banners.Count > 0)
                    {
                        this.callbacks.onAdFail(banners[0]);
                    }
                });
            };
            bannerData.AdViewWillLogImpression = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    this.Log("Banner opening.");
                    if (this.callbacks != null && this.callbacks.onAdView != null && banners != null && banners.Count > 0)
                    {
                        this.callbacks.onAdView(banners[0]);
                    }
                });
            };
            bannerData.AdViewDidFinishClick = delegate()
            {
                Loom.DispatchToMainThread(() =>
                {
                    this.Log("Banner leaving app.");
                    if (this.callbacks != null && this.callbacks.onAdClick != null && banners != null && banners.Count > 0)
                    {
                        this.callbacks.onAdClick(banners[0]);
                    }
                });
            };

            bannerData.LoadAd();
            // A fresh view starts hidden until Show sets this.
            showing = false;
        }

        /// <summary>
        /// Loads on demand when there is no view. If the manager has not arrived or has no ad unit
        /// ID, bannerData stays null and nothing is shown.
        /// </summary>
        public override void Show()
        {
            if (bannerData == null)
            {
                Load();
            }

            if (bannerData != null)
            {
                showing = true;
                bannerData.Show(0);
            }
        }

        public override void Hide()
        {
            this.Log("Banner hide.");
            if (bannerData != null && showing)
            {
                showing = false;
                // Hiding destroys the view rather than hiding it, so the next Show builds and
                // loads a new AdView.
                bannerData.Dispose();
                bannerData = null;
            }
        }
        public override void Release()
        {
            this.Log("Banner release.");
            Hide();
            // Covers a view that was loaded but never shown, which Hide leaves alone.
            if (bannerData != null)
            {
                bannerData.Dispose();
                bannerData = null;
            }
            // Removes the listeners registered with this object as owner, including the FANManager
            // listener from Init.
            EventBus.Instance.RemoveAllListeners(this);
        }

    }
}
