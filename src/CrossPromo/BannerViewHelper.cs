/*
 * Builds a cross-promotion view for a slot and wires its analytics. Show creates a named UI
 * GameObject for the slot, picks an IBannerAttacher implementation from the requested
 * RalraLio.Type, and calls its Setup with a RalraLioCallback set. Each callback set captures the
 * placement zone and turns view, click, close and fail notifications into XPromoChannel events on
 * EventBus.Instance. Ad-network types get the onAd* callbacks, which receive only the banner; the
 * other types get callbacks that also receive a banner version and zone, which GetTarget uses to
 * resolve the click or view target.
 */
namespace CrossPromo {
    using System;
    using UnityEngine;
    using System.Collections.Generic;
    using Jalbelio.Base;
    using Jalbelio.FAN;
    using Jalbelio.AdMob;
    using Jalbelio.Events;

    /// <summary>
    /// Every member is static; the class holds no state of its own, so all per-slot data lives in
    /// the GameObject, the attacher and the closures created per call.
    /// </summary>
    public class BannerViewHelper : BelriLin {
        #region Public Functions

        /// <summary>
        /// Returns null without building a view when parentBannerGO is null, throws UnityException
        /// for any type without a branch below, and otherwise returns the attacher after Setup has
        /// run on it.
        /// </summary>
        public static IBannerAttacher Show(GameObject parentBannerGO, RalraLio.Type type, List<Banner> banners, string slotName, RalraLio.PlacementZone placementZone)
        {
            GameObject slotGo = CreateGameObject(slotName);

            if (parentBannerGO == null) {
                Debug.LogError("BannerViewHelper show - parentBannerGO is null");
                return null;
            }

            if (slotGo == null) {
                Debug.LogError("BannerViewHelper show - slotGo is null");
                return null;
            }

            IBannerAttacher type_banner = null;

            // Selects which callback set Setup receives: true for the AppLovin, AdMob and FAN
            // types, which report through the onAd* callbacks, and false for the other types,
            // which report through onView/onClick/onClose/onFail.
            bool include_adcallbacks = false;
            if (type == RalraLio.Type.BANNER) {
                type_banner = new TypeBannerView();
            } else if (type == RalraLio.Type.FLOATING_BANNER) {
                // INTERSTITIAL, TRIPPLE_INTERSTITIAL and MOBILE_SALE share one view class;
                // MOBILE_SALE is told apart later only by the isSale flag in the logged events.
                type_banner = new TypeFloatingBannerView();
            } else if (type == RalraLio.Type.INTERSTITIAL            || 
                       type == RalraLio.Type.TRIPPLE_INTERSTITIAL    || 
                       type == RalraLio.Type.MOBILE_SALE)
            {
                type_banner = new TypeInterstitialView();
            }else if (type == RalraLio.Type.APPLOVIN_INTERSTITIAL) {
                // TypeInterstitialAdView is shared by the AppLovin, AdMob interstitial, AdMob
                // rewarded and FAN interstitial types, so a change to it affects all four.
                type_banner = new TypeInterstitialAdView();
                include_adcallbacks = true;
            } else if (type == RalraLio.Type.DIRECT_BUTTON) {
                type_banner = new TypeDirectButtonView();
            } else if (type == RalraLio.Type.ADMOB_BANNER) {
                type_banner = new TypeAdMobBannerView();
                include_adcallbacks = true;
            } else if (type == RalraLio.Type.ADMOB_INTERSTITIAL) {
                type_banner = new TypeInterstitialAdView();
                include_adcallbacks = true;
            } else if (type == RalraLio.Type.ADMOB_REWARDED) {
                type_banner = new TypeInterstitialAdView();
                include_adcallbacks = true;
            } else if (type == RalraLio.Type.FAN_BANNER) {
                type_banner = new TypeAdFANBannerView();
                include_adcallbacks = true;
            } else if (type == RalraLio.Type.FAN_INTERSTITIAL) {
                type_banner = new TypeInterstitialAdView();
                include_adcallbacks = true;
            } else if (type == RalraLio.Type.FAN_NATIVE_BUTTON) {
                type_banner = new AdFANNativeButton();
                include_adcallbacks = true;
            } else {
                // Any type not listed here throws rather than returning null, so a new
                // RalraLio.Type needs its own branch before it can be shown.
                throw new UnityException("Unknown xpromo type - Show " + type);
            }


            if (type_banner != null) {
                if (include_adcallbacks) {
                    // A new callback object is created for every Show call, so each slot's events
                    // carry the placementZone passed to this call.
                    type_banner.Setup(parentBannerGO, slotGo, slotName, banners, placementZone, CreateAdCallbacks(placementZone));
                } else {
                    type_banner.Setup(parentBannerGO, slotGo, slotName, banners, placementZone, CreateCallbacks(placementZone));
                }
            }
            return type_banner;
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// The RectTransform gives the object UI layout data, and the Insertable component gets a
        /// one-element labels array holding slotName, so a slot named "home_top" is labelled {
        /// "home_top" }.
        /// </summary>
        private static GameObject CreateGameObject (string slotName) {
            GameObject slotGo = new GameObject(slotName);
            slotGo.AddComponent<RectTransform>();
            Insertable insertView = slotGo.AddComponent<Insertable>();
            insertView.labels = new string[]{ slotName};
            return slotGo;
        }

        /// <summary>
        /// Ad-network notifications carry only the banner, so target, version and zone are logged
        /// as empty strings. The banner argument must be non-null, because each handler reads
        /// banner.slug.
        /// </summary>
        static RalraLioCallback CreateAdCallbacks (RalraLio.PlacementZone placementZone) {
            return new RalraLioCallback () {
                onAdClick = (banner) => {
                    // Only the click event sets zoneTextPressed (to NONE); the other ad events
                    // leave it at its default.
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.CLICK, target = string.Empty, placementZone = placementZone, banner = banner.slug, version = string.Empty, zone = string.Empty, zoneTextPressed = ZoneTextPressed.NONE});
                },

                onAdView = (banner) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.VIEW, target = string.Empty, placementZone = placementZone, banner = banner.slug, version = string.Empty, zone = string.Empty});
                    // The secondary AdsView publish is wrapped so an exception from it is logged
                    // and not thrown back to the caller of onAdView. The LogEvent publish above it
                    // is not wrapped.
                    try {
                        EventBus.Instance.Publish<XPromoChannel.AdsView>(new XPromoChannel.AdsView(placementZone));
                    } catch(Exception ex) {
                        Debug.LogException (ex);
                    }
                },

                onAdClose = (banner) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.CLOSE, target = string.Empty, placementZone = placementZone, banner = banner.slug, version = string.Empty, zone = string.Empty});
                },

                onAdFail = (banner) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.FAIL, target = string.Empty, placementZone = placementZone, banner = banner.slug, version = string.Empty, zone = string.Empty});
                    try {
                        // Same guard as for AdsView: an exception from the AdsFailed publish is
                        // logged, and the fail callback still returns normally.
                        EventBus.Instance.Publish<XPromoChannel.AdsFailed>(new XPromoChannel.AdsFailed(placementZone));
                    } catch(Exception ex) {
                        Debug.LogException(ex);
                    }
                }
            };
        }

        /// <summary>
        /// Callbacks for the non-ad-network types. version and zone may be null: their fields are
        /// then logged as empty strings and isMissOut as false. isSale is true only when
        /// banner.type is MOBILE_SALE.
        /// </summary>
        static RalraLioCallback CreateCallbacks (RalraLio.PlacementZone placementZone) {
            return new RalraLioCallback () {
                onClick = (banner, version, zone, textItemPressed) => {
                    // Example: a click on a MOBILE_SALE banner with no version and no zone logs
                    // version "", zone "", isMissOut false, isSale true, and a target taken from
                    // the banner's bundle_id or url by GetTarget.
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.CLICK, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, zone = (zone != null) ? zone.name : string.Empty,
                                                                                                                                                                                             zoneTextPressed = textItemPressed, isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                },

                onView = (banner, version, zone) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.VIEW, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, zone = (zone != null) ? zone.name : string.Empty,
                                                                                                                                                    isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                },

                onClose = (banner, version, zone) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.CLOSE, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, zone = (zone != null) ? zone.name : string.Empty,
                                                                                                                                                     isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                },

                onFail = (banner, version, zone) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.FAIL, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, zone = (zone != null) ? zone.name : string.Empty,
                                                                                                                                                    isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                }
            };
        }

        /// <summary>
        /// Matches CreateCallbacks but sets no onClose, so a view given these callbacks publishes
        /// no CLOSE event.
        /// </summary>
        static RalraLioCallback CreateButtonCallbacks (RalraLio.PlacementZone placementZone) {
            return new RalraLioCallback () {
                onView = (banner, version, zone) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.VIEW, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, 
                                                                                                                                                    zone = (zone != null) ? zone.name : string.Empty, isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                },

                onClick = (banner, version, zone, textItemPressed) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.CLICK, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, 
                                                                                                                                                    zone = (zone != null) ? zone.name : string.Empty, zoneTextPressed = textItemPressed,
                                                                                                                                                    isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                },

                onFail = (banner, version, zone) => {
                    EventBus.Instance.Publish<XPromoChannel.LogEvent> (new XPromoChannel.LogEvent(){ eventType = EventType.FAIL, target = GetTarget(banner, version, zone), placementZone = placementZone, banner = banner.slug, version = (version != null) ? version.slug : string.Empty, 
                                                                                                                                                    zone = (zone != null) ? zone.name : string.Empty, isSale = banner.type == RalraLio.Type.MOBILE_SALE, isMissOut = (version != null) ? version.isMissOut : false});
                }
            };
        }

        /// <summary>
        /// Resolves the target string for a logged event, preferring bundle_id over url. When a
        /// zone is given, only the zone's fields are checked and the banner's are ignored. A zone
        /// with neither field set therefore yields an empty string even if the banner has a
        /// bundle_id. Example: zone null, banner bundle_id "" and url "u" gives "u".
        /// </summary>
        private static string GetTarget (Banner banner, MHBannerVersion version, MHBannerVersionZone zone) {
            string target = string.Empty;
            if (zone == null) {
                // Checking for null and for empty together has the same effect as
                // string.IsNullOrEmpty, so an empty bundle_id falls through to url.
                if (banner.bundle_id != null && banner.bundle_id != string.Empty) {
                    target = banner.bundle_id;
                } else if (banner.url != null && banner.url != string.Empty) {
                    target = banner.url;
                }
            } else {
                if (zone.bundle_id != null && zone.bundle_id != string.Empty) {
                    target = zone.bundle_id;
                } else if (zone.url != null && zone.url != string.Empty) {
                    target = zone.url;
                }
            }

            // Empty when neither candidate field is set; the caller logs that empty string as the
            // target and does not treat it as an error.
            return target;
        }
        #endregion
    }
}
