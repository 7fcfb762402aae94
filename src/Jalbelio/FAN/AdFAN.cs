using System;
using CrossPromo;
using Facebook.Unity;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalbelio.FAN
{
	/// <summary>
	/// A cross-promo banner that is showable only if it has not expired, its condition holds, and
	/// the FAN provider reports a banner.
	/// </summary>
	public class AdFANBanner : Banner {

		/// <summary>
		/// Verify if this banner is valid
		/// </summary>
		public override bool CanShow(MHBannerVersion.Orientation orientation) {
			//validate if it has exceeded  expiration date
			if (IsExpired())
				return false;

			//Verify in here the condition for example if user have internet or if have sdks for the ads
			bool valid = condition.IsValid();

			//Verify if the provider has assets to use fan.HasBanner
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FANManager>>(this, (StickyChannel.ProviderRequestAsync<FANManager> e) => {
				valid = valid && e.instance.HasBanner();
			});

			return valid;
		}
	}

	/// <summary>
	/// This works the same as AdFANBanner but checks HasInterstitial.
	/// </summary>
	public class AdFANInterstitial : Banner {

		/// <summary>
		/// Verify if this banner is valid
		/// </summary>
		public override bool CanShow(MHBannerVersion.Orientation orientation) {
			//validate if it has exceeded  expiration date
			if (IsExpired())
				return false;

			//Verify in here the condition for example if user have internet or if have sdks for the ads
			bool valid = condition.IsValid();

			//Verify if the provider has assets to use fan.HasInterstitial
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FANManager>>(this, (StickyChannel.ProviderRequestAsync<FANManager> e) => {
				valid = valid && e.instance.HasInterstitial();
			});

			return valid;
		}
	}

	/// <summary>
	/// Native ads skip the provider check. Any exception is logged and treated as not showable.
	/// </summary>
	public class AdFANNativeAd : Banner {

		/// <summary>
		/// Verify if this banner is valid
		/// </summary>
		public override bool CanShow(MHBannerVersion.Orientation orientation) {
		    try {
		        //validate if it has exceeded  expiration date
		        if (IsExpired())
		            return false;

		        //Verify in here the condition for example if user have internet or if have sdks for the ads
		        bool valid = condition.IsValid();

		        return valid;
		    } catch (Exception ex) {
		        Logger.Info("MHXP: " + ex.Message);
		    }
		    return false;
		}
	}

    public class AdFANNativeButton : CrossPromo.AdsBannerAttacher
    {
        protected override void CustomAttaches()
        {
            base.CustomAttaches();
            // The slot label takes the form "content__<type>__<zone>". It uses banners[0], so the
            // banner list must not be empty.
            string skin = "content__" + banners[0].type + "__" + placementZone;

            //Try to find the label `skin`
            Slot slot = slotGO.AddComponent<Slot>();
            slot.labels = new string[] { skin };

            try
            {
                //Load the skin prefab from the FAN key AdFANSkin 
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("AdFANSkin", placementZone.ToString(), skin, (go) => {
                    //Set banner position and scale
                    GameObjectHelper.ResetLocalPositionScaleRotation(go, true);

                    //Do this after adding the prefab
                    EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FANManager>>(this, (StickyChannel.ProviderRequestAsync<FANManager> e) => {
                        //Get the component to initialise and try to load the native ad on it
                        AdFanSmallNativeButton fanButton = go.GetComponentInChildren<AdFanSmallNativeButton>();
                        if (fanButton == null)
                        {
                            Debug.LogError("Cannot find AdFanSmallNativeButton");
                            return;
                        }
                        // Init must run before AttachListeners and Load, because it sets
                        // adContainer, which both of them use.
                        fanButton.Init(e.instance, placementZone);
                        AttachListeners(fanButton.adContainer);
                        fanButton.Load();
                    });
                }, parentBannerGO, false));
            } catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Forwards native ad events to the cross-promo callbacks, always reporting banners[0].
        /// Leaving the application counts as a click.
        /// </summary>
        protected void AttachListeners(FANNativeAdContainer fanBanner)
        {
            this.Log("Works attachListeners");

            //CloseListener
            fanBanner.OnNativeAdClosed.AddListener(() => {
                callbacks.onAdClose.Invoke(this.banners[0]);
            });

            //Failed to load
            fanBanner.OnNativeAdFailedToLoad.AddListener(() => {
                callbacks.onAdFail.Invoke(this.banners[0]);
            });

            //ClickListener
            fanBanner.OnNativeAdLeavingApplication.AddListener(() => {
                callbacks.onAdClick.Invoke(this.banners[0]);
            });

            fanBanner.OnNativeAdOpening.AddListener(() => {
                this.Log("OnNativeAdOpening");
                callbacks.onAdView.Invoke(this.banners[0]);
            });
        }
    }

    /// <summary>
    /// Fills the prefab's UI from a loaded FAN native ad and shows bannerGO once the ad is ready.
    /// </summary>
    public class AdFanSmallNativeButton : LanmeLia
    {
        private RalraLio.PlacementZone placementZone;
        private FANManager fan;

        public GameObject bannerGO;

        public Text title;
        public Text socialContext;
        public Text callToAction;
        public Image iconImage;
        public Button[] callToActionButton;

        public FANNativeAdContainer adContainer { get; private set; }
        
        /// <summary>
        /// Errors are only logged, so a failed Init leaves adContainer null and the later Load logs
        /// another exception.
        /// </summary>
        public void Init(FANManager boss, RalraLio.PlacementZone placementZone)
        {
            try
            {
                this.placementZone = placementZone;
                this.fan = boss;
                this.Log("Found FAN loading nativeAD");
                adContainer = this.fan.GetNativeAd();
                // The UI is filled in only after the ad reports it has loaded.
                adContainer.OnNativeAdLoaded.AddListener(AtNativeAdReady);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void Load()
        {
            try
            {
                adContainer.Load(this.bannerGO, callToActionButton, placementZone);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void AtNativeAdReady()
        {
            try
            {
                this.Log("AtNativeAdReady");
                // Every text and image field is optional, and unassigned ones are skipped.
                if (title != null)
                {
                    title.text = adContainer.nativeAd.Title;
                }
                if (socialContext != null)
                {
                    socialContext.text = adContainer.nativeAd.SocialContext;
                }
                
                if (callToAction != null)
                {
                    callToAction.text = adContainer.nativeAd.CallToAction;
                }

                if (iconImage != null)
                {
                    if (adContainer.nativeAd.IconImage == null)
                    {
                        Debug.LogError("Icon Image is not loaded " + adContainer.nativeAd.PlacementId);
                    }
                    else
                    {
                        iconImage.sprite = adContainer.nativeAd.IconImage;
                    }
                }
                // The banner object is activated only after the fields are filled.
                bannerGO.SetActive(true);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Clears references to the manager, the ad container and the UI objects when this
        /// component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            this.fan = null;
            adContainer = null;
            bannerGO = null;
            callToActionButton = null;
            placementZone = null;
        }
    }
}
