/*
 * Builds cross-promotion banner views inside a UI slot and wires their clicks to callbacks.
 * Android package checks decide whether an app is installed, which picks a zone's text and click
 * behaviour. Setup stores the inputs, picks one version per banner, then starts AttachView.
 * AttachView lays a background, one image per banner, and the zones over each image. Sizing state
 * (referenceWidth, referenceHeight, magicRatio) is written by AttachBackgroundImage and read right
 * after by AttachZones for the same banner. Pooled objects are tagged with their banner so Release
 * can return everything under the slot, and subclasses add work in CustomAttaches or replace
 * AttachView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;
using UnityEngine.UI;

namespace CrossPromo
{
    public static class BannerNativeHelper
    {
        /// <summary>
        /// Asks Android's PackageManager for a launch intent for bundleId, and reports true only
        /// when one comes back; a null intent means the package is not installed or has nothing to
        /// launch.
        /// </summary>
        public static bool CheckApplicationOnDevice(string bundleId, string iOSAppId)
        {
            bool found = false;

            // An empty or null bundle id returns false without making any JNI calls.
            if (string.IsNullOrEmpty(bundleId))
            {
                return false;
            }

                AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
                AndroidJavaObject intent = null;

                try
                {
                    intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId);

                    if (intent != null)
                    {
                        found = true;
                    }
                }
                catch (Exception)
                {
                    // Any Java-side exception during the lookup counts as "not installed" instead
                    // of propagating.
                    found = false;
                }

            return found;
        }

        /// <summary>
        /// Uses the same launch-intent lookup as CheckApplicationOnDevice and starts that activity.
        /// If there is no intent, or the call throws, it only logs a warning, so the caller gets no
        /// signal of failure.
        /// </summary>
        public static void OpenApplicationOnDevice(string bundleId)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject intent = null;

            try
            {
                intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId);

                if (intent != null)
                {
                    activity.Call("startActivity", intent);
                }
                else 
                {
                    Logger.Warn("Could not open app " + bundleId + " on device!");
                }
            }
            catch (Exception)
            {
                Logger.Warn("Could not open app " + bundleId + " on device!");
            }
        }

        /// <summary>
        /// The store link built from the bundle id wins over the fallback url, and nothing is
        /// opened when both are empty.
        /// </summary>
        public static void OpenApplicationStorePage(string bundleId, string iosAppId, string url, string refferal)
        {
            if (!string.IsNullOrEmpty(bundleId))
            {
                // Joins the configured base, the bundle id and a referrer parameter as plain
                // strings, so Store_url_base must end exactly where the bundle id belongs in the
                // query.
                Application.OpenURL(ConfigManager.ConfigStore.Store_url_base + bundleId + "&referrer=" + refferal);
            }
            else if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }
        }
    }
    
    /// <summary>
    /// Holds the delegates that click handlers and view classes invoke, one set per zone-level
    /// event and one per whole-ad event. Every field is public and may stay null, so each call site
    /// checks for null before invoking.
    /// </summary>
    public class RalraLioCallback : BelriLin
    {
        /// <summary>
        /// The zone-level delegates pass the chosen version and zone. Some callers pass null for
        /// both, as the direct-button and floating-banner views do.
        /// </summary>
        public delegate void OnView(Banner banner, MHBannerVersion version, MHBannerVersionZone zone);
        public delegate void OnFail(Banner banner, MHBannerVersion version, MHBannerVersionZone zone);
        public delegate void OnClick(Banner banner, MHBannerVersion version, MHBannerVersionZone zone, ZoneTextPressed textItemPressed);
        public delegate void OnClose(Banner banner, MHBannerVersion version, MHBannerVersionZone zone);

        /// <summary>
        /// The ad-level delegates carry only the banner.
        /// </summary>
        public delegate void OnAdView(Banner banner);
        public delegate void OnAdFail(Banner banner);
        public delegate void OnAdClick(Banner banner);
        public delegate void OnAdClose(Banner banner);

        public OnView onView;
        public OnFail onFail;
        public OnClick onClick;
        public OnClose onClose;

        public OnAdView onAdView;
        public OnAdFail onAdFail;
        public OnAdClick onAdClick;
        public OnAdClose onAdClose;
    }

    /// <summary>
    /// Contract every banner view follows: Setup builds the view, then Show and Hide toggle it, and
    /// Release returns its pooled pieces.
    /// </summary>
    public interface IBannerAttacher
    {
        /// <summary>
        /// Setup the implementation, with all params needed.
        /// Initialize View in constructors if needed, and call creation if needed.
        /// </summary>
        void Setup(GameObject parentBannerGO, GameObject slotGO, string slotName, List<Banner> banners, RalraLio.PlacementZone placementZone,
            RalraLioCallback callbacks);

        /// <summary>
        /// Display the Banner.
        /// </summary>
        void Show();

        /// <summary>
        /// Hide the Banner.
        /// </summary>
        void Hide();

        /// <summary>
        /// Release the Banner
        /// </summary>
        void Release();
    }

    /// <summary>
    /// Base Banner attaching view for all banners.
    /// </summary>
    public abstract class BaseBannerAttacher : IBannerAttacher
    {
        /// <summary>
        /// Banners to render, in order. Index 0 also decides the background colour and gradient and
        /// the MOBILE_SALE checks.
        /// </summary>
        protected List<Banner> banners;
        /// <summary>
        /// One randomly picked version per MHBanner, in the same order as banners. It is filled in
        /// Setup and left null by TypeDirectButtonView.
        /// </summary>
        protected List<MHBannerVersion> versions;
        protected RalraLio.PlacementZone placementZone;
        protected RalraLioCallback callbacks;
        protected GameObject parentBannerGO;
        protected GameObject slotGO;
        protected string slotName;
        /// <summary>
        /// Pixel size of the current banner's image after fitting. Zone bounds, zone text size and
        /// close-button sizes are all scaled against it. It is overwritten for every banner, so
        /// AttachZones must run right after AttachBackgroundImage for the same banner.
        /// </summary>
        protected float referenceWidth;
        protected float referenceHeight;
        /// <summary>
        /// Becomes 0.8 once an interstitial image needs shrinking, and is never reset. Later zone
        /// buttons in the same attacher are then scaled by it too.
        /// </summary>
        protected float magicRatio = 1f;   //some random number based on experimenting with test banners

        /// <summary>
        /// Resets position, scale and rotation, then stretches the object to fill its parent.
        /// </summary>
        protected void SetStretched(GameObject gameObject)
        {
            GameObjectHelper.ResetLocalPositionScaleRotation(gameObject, true);
            GameObjectHelper.SetStretched(gameObject);
        }

        /// <summary>
        /// Pins the element's anchors and pivot to one point, given in percent of the parent from
        /// the top-left corner. Example: left 150 and top 25 clamp to 1.0 and 0.25, and the flipped
        /// y gives the point (1, 0.75).
        /// </summary>
        protected void SetAnchor(GameObject gameObject, float zoneLeft, float zoneTop)
        {
            RectTransform go_t = gameObject.GetComponent<RectTransform>();
            zoneLeft = Mathf.Clamp(zoneLeft, 0, 100) / 100;

            zoneTop = Mathf.Clamp(zoneTop, 0, 100) / 100;
            // Flipped because Unity UI anchors count y upward from the bottom, while zone bounds
            // count from the top.
            zoneTop = 1 - zoneTop;

            go_t.anchorMin = new Vector2(zoneLeft, zoneTop);
            go_t.anchorMax = new Vector2(zoneLeft, zoneTop);
            go_t.pivot = new Vector2(zoneLeft, zoneTop);
        }

        /// <summary>
        /// Builds the whole view in one pass, because it never yields before yield break. When
        /// started from Setup it runs to the end inside that call, and the same holds for each
        /// AttachZones it starts. With no banners or no versions it still announces the slot, runs
        /// CustomAttaches and stretches the slot.
        /// </summary>
        protected virtual IEnumerator AttachView()
        {
            if (banners.Count > 0 && versions.Count > 0)
            {
                // Only the first version supplies the solid colour and gradient behind every
                // banner in the slot.
                AttachBackgroundColor(versions[0], banners[0]);
                AttachBackgroundGradient(versions[0], banners[0]);

                // One stretched group holds every banner image, so several banners share the same
                // slot area.
                GameObject backgroundImageGroup = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerGroup", "Common"));
                MarkPooledObjectAsUsed(backgroundImageGroup, banners[0]);
                
                backgroundImageGroup.transform.SetParent(slotGO.transform, false);
                this.SetStretched(backgroundImageGroup);
                
                for (int i = 0; i < banners.Count; i++)
                {
                    Banner banner = banners[i];
                    MHBannerVersion version = versions[i];
                    GameObject zoneContainer = AttachBackgroundImage(banner, version, backgroundImageGroup);
                    // Runs before the next banner's AttachBackgroundImage. That way, AttachZones
                    // reads the referenceWidth and referenceHeight just computed for this banner.
                    BelriLin.mono.StartCoroutine(AttachZones(banner, version, zoneContainer));
                }
            }

            // The slot is announced only after all zone content has been built.
            EventBus.Instance.Publish(new SlotChannel.AttachGameObject(slotGO.GetComponent<Insertable>(), slotName));
            
            // The subclass hook runs after the content exists but before the slot is stretched.
            this.CustomAttaches();
            this.SetStretched(slotGO);

            yield break;
        }

        /// <summary>
        /// Stores the inputs, picks one version per banner and starts building the view. Coroutines
        /// run on the shared BelriLin.mono behaviour.
        /// </summary>
        public virtual void Setup(GameObject parentBannerGO, GameObject slotGO, string slotName, List<Banner> banners, RalraLio.PlacementZone placementZone,
            RalraLioCallback callbacks)
        {
            // The device orientation is read once and used for every banner's version pick.
            MHBannerVersion.Orientation orientation = BannerManager.GetOrientation();

            this.parentBannerGO = parentBannerGO;
            this.slotGO = slotGO;
            this.banners = banners;
            this.placementZone = placementZone;
            this.callbacks = callbacks;


            // Banners that are not MHBanner add no version, so this list can be shorter than
            // banners.
            this.versions = new List<MHBannerVersion>();

            foreach (Banner banner in banners)
            {
                if (banner is MHBanner)
                {
                    this.versions.Add(((MHBanner) banner).GetRandomVersion(orientation));
                }
            }

            this.slotName = slotName;

            // Started last, because AttachView reads every field set above as soon as it begins.
            BelriLin.mono.StartCoroutine(AttachView());
        }

        /// <summary>
        /// Adds a full solid-colour layer only when the version names a colour, and uses black if
        /// the string does not parse as an HTML colour such as "#RRGGBB". A null slotGO throws
        /// before anything is spawned.
        /// </summary>
        protected void AttachBackgroundColor(MHBannerVersion version, Banner banner)
        {
            if (slotGO == null)
            {
                throw new UnityException("BBA: go parent must not be NULL");
            }

            if (version.backgroundColor != string.Empty)
            {
                GameObject backgroundImage = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerColor", "Common"));
                MarkPooledObjectAsUsed(backgroundImage, banner);
                backgroundImage.transform.SetParent(slotGO.transform, false);
                Color color;
                if (ColorUtility.TryParseHtmlString(version.backgroundColor, out color))
                {
                    backgroundImage.GetComponent<Image>().color = color;
                }
                else
                {
                    backgroundImage.GetComponent<Image>().color = Color.black;
                }
            }
        }

        /// <summary>
        /// Adds a gradient layer only when both ends are set, with each unparsable end becoming
        /// black. It spawns the same prefab as the solid colour and is attached after it, so the
        /// gradient draws over the colour when both exist.
        /// </summary>
        protected void AttachBackgroundGradient(MHBannerVersion version, Banner banner)
        {
            if (slotGO == null)
            {
                throw new UnityException("BBA: go parent must not be NULL");
            }

            if (version.backgroundGradientStart != string.Empty && version.backgroundGradientEnd != string.Empty)
            {
                GameObject backgroundImage = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerColor", "Common"));
                MarkPooledObjectAsUsed(backgroundImage, banner);
                backgroundImage.transform.SetParent(slotGO.transform, false);
                Color colorUp, colorDown;
                Color color;
                if (ColorUtility.TryParseHtmlString(version.backgroundGradientStart, out color))
                {
                    colorUp = color;
                }
                else
                {
                    colorUp = Color.black;
                }
                if (ColorUtility.TryParseHtmlString(version.backgroundGradientEnd, out color))
                {
                    colorDown = color;
                }
                else
                {
                    colorDown = Color.black;
                }

                GenerateGradient gradientGenerator = new GenerateGradient(colorUp, colorDown, 4);
                backgroundImage.GetComponent<Image>().sprite = gradientGenerator.GenerateHorizontalGradient();
            }
        }

        /// <summary>
        /// Spawns the background matching the banner type, loads the version's image into it, and
        /// works out the fitted reference size. It also attaches the banner-wide click and returns
        /// the object that zones should be placed in.
        /// </summary>
        protected GameObject AttachBackgroundImage(Banner banner, MHBannerVersion version, GameObject parentGroup)
        {
            if (parentGroup == null)
            {
                throw new UnityException("BBA: parentGroup must not be NULL");
            }

            GameObject container = null;
            GameObject backgroundImage = null;

            // Interstitial and mobile-sale banners share one background prefab, and floating and
            // triple-interstitial banners share another.
            bool isInterstitial = banner.type == RalraLio.Type.INTERSTITIAL || banner.type == RalraLio.Type.MOBILE_SALE;
            bool isFloatingBanner = banner.type == RalraLio.Type.FLOATING_BANNER || banner.type == RalraLio.Type.TRIPPLE_INTERSTITIAL;
            if (isInterstitial)
            {
                backgroundImage = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoInterstitialBackground", "Common"));
            }
            else if (isFloatingBanner)
            {
                backgroundImage = PoolManager.SpawnObject(
                    ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoFloatingBannerBackground", "Common"));
            }
            else if (banner.type == RalraLio.Type.BANNER)
            {
                backgroundImage = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerBackground", null));
            }
            
            // Any type other than the five handled above ends here with an exception.
            if (backgroundImage == null)
            {
                throw new UnityException("BBA: backgroundImage must not be NULL");
            }

            MarkPooledObjectAsUsed(backgroundImage, banner);
            
            // Only the interstitial layout wraps the image in an extra container whose
            // LayoutElement is sized below. Zones go into that container, while for other types
            // they go straight onto the image.
            if (isInterstitial)
            {
                container = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoInterstitialBackgroundContainer", "Common"));
                container.transform.SetParent(parentGroup.transform, false);
                backgroundImage.transform.SetParent(container.transform, false);
                MarkPooledObjectAsUsed(container, banner);
            }
            else {
                container = backgroundImage;
                backgroundImage.transform.SetParent(parentGroup.transform, false);
            }

            Image backgroundImageComponent = backgroundImage.GetComponent<Image>();
            backgroundImageComponent.sprite = ImageUtil.LoadSpriteFromFile(version.image);

            float backgroundParentWidth = 0;
            float backgroundParentHeight = 0;

            // With no parent banner or no enclosing canvas, both parent sizes stay 0, so any image
            // with width counts as too large in the checks below.
            if (parentBannerGO != null)
            {
                Canvas parentCanvas = parentBannerGO.transform.GetComponentInParent<Canvas>();
                if (parentCanvas != null)
                {
                    backgroundParentWidth = parentCanvas.GetComponent<RectTransform>().rect.width;
                    backgroundParentHeight = parentCanvas.GetComponent<RectTransform>().rect.height;
                }
            }
            referenceWidth = backgroundImageComponent.sprite.texture.width;
            referenceHeight = backgroundImageComponent.sprite.texture.height;

            bool aspectFit = false; // check if the image should match aspect ratio or fill in the whole element - true means
                                                // that it will be fit one of dimensions
            if (isInterstitial)
            {
                // Shrinks when the image is wider than 90% or taller than 70% of the canvas.
                // Example: a 1080x1920 canvas with a 1000x800 image gives 1000 > 972, so the
                // reference becomes 800x640 and the image is scaled to 0.8.
                aspectFit = backgroundImageComponent.sprite.texture.width > backgroundParentWidth * 0.9f ||
                            backgroundImageComponent.sprite.texture.height > backgroundParentHeight * 0.7f;
                
                if (aspectFit)
                {
                    magicRatio = 0.8f;
                    referenceWidth = backgroundImageComponent.sprite.texture.width * magicRatio;
                    referenceHeight = backgroundImageComponent.sprite.texture.height * magicRatio;

                    backgroundImage.transform.localScale = new Vector3(magicRatio, magicRatio, magicRatio);
                }
                
                // The layout reads these preferred sizes, so the container matches the shrunk or
                // original image size.
                container.GetComponent<LayoutElement>().preferredWidth = referenceWidth;
                container.GetComponent<LayoutElement>().preferredHeight = referenceHeight;
            }
            else
            {
                // Non-interstitial banners fit to the canvas width, keeping the aspect ratio.
                // Example: a 2160x400 image on a 1080-wide canvas gives a reference of 1080x200,
                // and the image itself is not rescaled.
                aspectFit = backgroundImageComponent.sprite.texture.width > backgroundParentWidth;
                if (aspectFit)
                {
                    referenceWidth = backgroundParentWidth;
                    referenceHeight = backgroundParentWidth /
                        (float) backgroundImageComponent.sprite.texture.width *
                        (float) backgroundImageComponent.sprite.texture.height;
                }
            }

            // Mobile-sale banners never count as installed. The check uses this banner's own
            // bundle id, but the mobile-sale test looks at the first banner.
            bool hasAppInstalled = banners[0].type != RalraLio.Type.MOBILE_SALE &&
                BannerNativeHelper.CheckApplicationOnDevice(banner.bundle_id, banner.ios_app_id);

            AttachClicks(banner, version, backgroundImage, hasAppInstalled);

            return container;
        }

        /// <summary>
        /// Fills a positioned zone object according to the zone's type. Each branch except the
        /// ribbon gets its own click handler, and the install check is made against the zone's own
        /// bundle id.
        /// </summary>
        private void AttachZoneObjects(Banner banner, MHBannerVersion version, MHBannerVersionZone zone, GameObject zoneObject)
        {
            bool hasAppInstalled = HasAppInstalled(zone);

            if (zone.type == MHBannerVersionZone.Type.RIBBON)
            {
                RibbonViewModel.Backgrounds backgroundType = RibbonViewModel.Backgrounds.CrossPromo;
                // The ribbon is instantiated directly rather than spawned from the pool, so no
                // banner is marked on it.
                GameObject ribbonPrefab = UnityEngine.Object.Instantiate(ResourceLoader.LoadPrefab("TopRibbon", "Ribbon"));
                ribbonPrefab.transform.SetParent(zoneObject.transform, false);
                GameObjectHelper.ResetLocalPositionScaleRotation(ribbonPrefab, false);
                ribbonPrefab.GetComponent<RibbonViewModel>().Init(zone.text, backgroundType);
            }
            else if (zone.type == MHBannerVersionZone.Type.BUTTON)
            {
                GameObject clickAreaGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerButton"));
                MarkPooledObjectAsUsed(clickAreaGO, banner);
                
                clickAreaGO.transform.SetParent(zoneObject.transform, false);
                SetStretched(clickAreaGO);

                AttachZoneText(zone, clickAreaGO, hasAppInstalled, banner);
                AttachClicks(banner, version, clickAreaGO, hasAppInstalled, zone);
            }
            else if (zone.type == MHBannerVersionZone.Type.CLOSE_BUTTON)
            {
                GameObject clickAreaGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerCloseButton"));
                MarkPooledObjectAsUsed(clickAreaGO, banner);
                
                // The close button is parented to the slot, not to the zone, and is pinned by its
                // percent anchor. This puts it relative to the whole slot instead of the banner
                // image.
                clickAreaGO.transform.SetParent(slotGO.transform, false);

                SetAnchor(clickAreaGO, zone.bounds.left, zone.bounds.top);
                AttachClicks(banner, version, clickAreaGO, hasAppInstalled, zone);
            }
            else if (zone.type == MHBannerVersionZone.Type.NORMAL || zone.type == MHBannerVersionZone.Type.NEW_PACKAGE)
            {
                // Needs both a downloaded flag and a non-empty path for the normal image.
                // Otherwise the zone object itself becomes the text and click area.
                bool previewImageExists = zone.downloaded_normal && zone.image_normal != string.Empty;
                if (previewImageExists)
                {
                    GameObject clickAreaGO = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerButton"));
                    MarkPooledObjectAsUsed(clickAreaGO, banner);
                    clickAreaGO.transform.SetParent(zoneObject.transform, false);
                    Button button = clickAreaGO.GetComponent<Button>();

                    Image img = clickAreaGO.GetComponent<Image>();
                    img.sprite = ImageUtil.LoadSpriteFromFile(zone.image_normal);
                    // Native size comes first, then SetStretched refits the button to the zone.
                    // Images without a border drop to Simple so they are not drawn as sliced.
                    img.SetNativeSize();
                    if (!img.hasBorder)
                    {
                        img.type = Image.Type.Simple;
                    }
                    button.targetGraphic = img;
                    this.SetStretched(clickAreaGO);

                    // A pressed sprite is set only when one was downloaded. Otherwise the sprite
                    // state is cleared, so pooled buttons hold no earlier sprites.
                    if (zone.downloaded_pressed && zone.image_pressed != string.Empty)
                    {
                        SpriteState spriteState = new SpriteState();
                        spriteState.pressedSprite = ImageUtil.LoadSpriteFromFile(zone.image_pressed);
                        button.spriteState = spriteState;
                    }
                    else
                    {
                        button.spriteState = new SpriteState();
                    }

                    // Uses the ratio left by the latest AttachBackgroundImage, which is 1 unless
                    // an interstitial image was shrunk.
                    clickAreaGO.transform.localScale = new Vector3(magicRatio, magicRatio, magicRatio);

                    AttachZoneText(zone, clickAreaGO, hasAppInstalled, banner);
                    AttachClicks(banner, version, clickAreaGO, hasAppInstalled, zone);
                }
                else
                {
                    AttachZoneText(zone, zoneObject, hasAppInstalled, banner);
                    AttachClicks(banner, version, zoneObject, hasAppInstalled, zone);
                }
            }
        }

        /// <summary>
        /// Adds a click handler and hands it everything needed to report the click: callbacks,
        /// banner, version, zone, placement and install state. With no zone it is a background
        /// click and is always attached, while zones get one only when marked clickable.
        /// </summary>
        protected void AttachClicks(Banner banner, MHBannerVersion version, GameObject zoneObject, bool hasAppInstalled, MHBannerVersionZone zone = null)
        {
            if (zone == null || (zone != null && zone.clickable))
            {
                XPromoClickHandler clickHandler;
                // The mobile-sale check comes first, so even a close-button zone on a mobile-sale
                // banner gets the sale handler.
                if (banner.type == RalraLio.Type.MOBILE_SALE)
                {
                    clickHandler = zoneObject.AddComponent<SaleClickHandler>();
                }
                else if (zone != null && zone.type == MHBannerVersionZone.Type.CLOSE_BUTTON)
                {
                    clickHandler = zoneObject.AddComponent<XPromoCloseButtonClickHandler>();
                }
                else
                {
                    clickHandler = zoneObject.AddComponent<XPromoClickHandler>();
                }
                
                clickHandler.callbacks = this.callbacks;
                clickHandler.banner = banner;
                clickHandler.version = version;
                clickHandler.zone = zone;
                clickHandler.placementZone = placementZone;
                if (zone == null)
                {
                    clickHandler.zoneTextPressed = ZoneTextPressed.NONE;
                }
                else
                {
                    // Records which text the user saw: FIRST_TEXT when the chosen text equals
                    // zone.text, including when other_text is identical, and SECOND_TEXT
                    // otherwise.
                    clickHandler.zoneTextPressed = GetTextToUse(zone, hasAppInstalled) == zone.text ? ZoneTextPressed.FIRST_TEXT : ZoneTextPressed.SECOND_TEXT;
                }
                clickHandler.hasAppInstalled = hasAppInstalled;
            }
        }

        //VIEW HIERARCHY: background image -> zone object -> zone text object
        private void AttachZoneText(MHBannerVersionZone zone, GameObject zoneObject, bool useFirstText = false,
            Banner banner = null)
        {
            // The flag passed in acts as the install state for GetTextToUse. Nothing is spawned
            // when both zone texts are empty.
            string textMessage = GetTextToUse(zone, useFirstText);

            if (textMessage != null && textMessage != string.Empty)
            {
                GameObject textObject = ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerText");
                // The fallback colour is read from the prefab asset, not from the spawned copy.
                Color textObjectDefaultColor = textObject.GetComponent<Text>().color;
                GameObject zoneTextObject = PoolManager.SpawnObject(textObject);
                MarkPooledObjectAsUsed(zoneTextObject, banner);
                zoneTextObject.transform.SetParent(zoneObject.transform, false);
                SetStretched(zoneTextObject);

                Text textComponent = zoneTextObject.GetComponent<Text>();
                textComponent.text = textMessage;
                Color color;
                if (ColorUtility.TryParseHtmlString(zone.color, out color))
                {
                    textComponent.color = color;
                }
                else
                {
                    textComponent.color = textObjectDefaultColor;
                }
                // Font size scales the zone's fontSize against the current referenceHeight.
                // Best-fit may then shrink it to 80%, but never below 20. Example: 40 gives a
                // range of 32 to 40, and 22 gives a floor of 20.
                textComponent.fontSize = (int) XPromoUtils.ConvertPercentToValue(zone.fontSize, referenceHeight);
                textComponent.resizeTextForBestFit = true;
                textComponent.resizeTextMinSize = Mathf.Max(20, Mathf.RoundToInt(textComponent.fontSize * 0.8f));
                textComponent.resizeTextMaxSize = textComponent.fontSize;
            }
        }
        
        /// <summary>
        /// Creates one zone object per zone of the version inside parentObject, sizes and places it
        /// from the zone bounds, then fills it through AttachZoneObjects. A null parent throws on
        /// the first MoveNext, which happens inside StartCoroutine.
        /// </summary>
        protected IEnumerator AttachZones(Banner banner, MHBannerVersion version, GameObject parentObject)
        {
            if (parentObject == null)
            {
                throw new UnityException("BBA: parentObject must not be NULL");
            }

            List<MHBannerVersionZone> zones = version.zones;

            for (int i = 0; i < zones.Count; i++)
            {
                MHBannerVersionZone zone = zones[i];
                GameObject zoneObject = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("XpromoModalsAndBanners", "XPromoBannerZone", "Common"));
                MarkPooledObjectAsUsed(zoneObject, banner);
                // The world position kept here is replaced by the anchoredPosition or SetAnchor
                // call below.
                zoneObject.transform.SetParent(parentObject.transform, true);

                RectTransform rt = zoneObject.GetComponent<RectTransform>();

                if (zone.type != MHBannerVersionZone.Type.CLOSE_BUTTON)
                {
                    float width = XPromoUtils.ConvertPercentToValue(zone.bounds.width, referenceWidth);
                    float height = XPromoUtils.ConvertPercentToValue(zone.bounds.height, referenceHeight);
                    float left = XPromoUtils.ConvertPercentToValue(zone.bounds.left, referenceWidth);
                    float top = XPromoUtils.ConvertPercentToValue(zone.bounds.top, referenceHeight);

                    rt.sizeDelta = new Vector2(width, height);
                    // Negated because zones are measured downward from the top edge, while
                    // anchoredPosition y grows upward.
                    rt.anchoredPosition = new Vector2(left, -top);
                }
                else
                {
                    // Close buttons keep their scaled size but take their position from a percent
                    // anchor, not from a pixel offset.
                    float width = XPromoUtils.ConvertPercentToValue(zone.bounds.width, referenceWidth);
                    float height = XPromoUtils.ConvertPercentToValue(zone.bounds.height, referenceHeight);
                    rt.sizeDelta = new Vector2(width, height);

                    SetAnchor(zoneObject, zone.bounds.left, zone.bounds.top);
                }

                AttachZoneObjects(banner, version, zone, zoneObject);
            }

            yield break;
        }

        /// <summary>
        /// IMPLEMENT THIS Method to make custom actions after the completion of AttachView(), returns non values.
        /// </summary>
        protected virtual void CustomAttaches()
        {
            // To use this method for custom attaching, override this class and implement this method.
        }

        /// <summary>
        /// Shows zone.text when the app is installed and other_text when it is not. If the
        /// preferred text is null or empty, it falls back to the other one. Example: installed with
        /// an empty text gives other_text.
        /// </summary>
        private string GetTextToUse(MHBannerVersionZone zone, bool hasAppInstalled)
        {
            string textMessage = hasAppInstalled ? zone.text : zone.other_text;
            if (textMessage == null || textMessage == string.Empty)
            {
                textMessage = !hasAppInstalled ? zone.text : zone.other_text;
            }
            
            return textMessage;
        }
        
        /// <summary>
        /// Has banner's app id or the given zone's app id installed.
        /// </summary>
        /// <returns></returns>
        protected bool HasAppInstalled(MHBannerVersionZone zone = null)
        {
            bool appExists = false;
            
            // Mobile-sale placements always report not installed, without any native call.
            if (banners[0].type == RalraLio.Type.MOBILE_SALE)
            {
                return false;
            }
            
            if (zone == null)
            {
                appExists = BannerNativeHelper.CheckApplicationOnDevice(banners[0].bundle_id, banners[0].ios_app_id);
            }
            else
            {
                appExists = BannerNativeHelper.CheckApplicationOnDevice(zone.bundle_id, zone.ios_app_id);
            }
            
            return appExists;
        }

        /// <summary>
        /// Activates a spawned object and, when it carries the pooled-resource component, marks it
        /// as used by this banner so Release can find it later.
        /// </summary>
        private void MarkPooledObjectAsUsed(GameObject go, Banner banner)
        {
            go.SetActive(true);
            XpromoModalPooledResource poolComponent = go.GetComponent<XpromoModalPooledResource>();
            if (poolComponent != null)
            {
                poolComponent.SetUsed(banner);
            }
        }

        public void Show()
        {
            this.slotGO.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.slotGO.gameObject.SetActive(false);
        }

        public void Release()
        {
            // Finds the pooled pieces under the slot and hands each back through ReleaseObject.
            // Objects without the component, such as the ribbon, are left as they are.
            XpromoModalPooledResource[] poolComponents = this.slotGO.GetComponentsInChildren<XpromoModalPooledResource>();
            if (poolComponents != null)
            {
                foreach (var poolComponent in poolComponents)
                {
                    poolComponent.ReleaseObject();
                }
            }
        }
    }

    /// <summary>
    /// Hands the built banners, versions and callbacks to the nearest XPromoInterstitialModal above
    /// the slot.
    /// </summary>
    public class TypeInterstitialView : BaseBannerAttacher
    {
        protected override void CustomAttaches()
        {
            base.CustomAttaches();

            // The walk starts at the slot's parent, not the slot itself, and stops at the first
            // modal found. If there is none, nothing is handed over.
            Transform t = slotGO.transform;
            while (t != null)
            {
                t = t.parent;
                if (t == null)
                {
                    break;
                }
                XPromoInterstitialModal component = t.GetComponent<XPromoInterstitialModal>();
                if (component != null)
                {
                    component.banners = this.banners;
                    component.versions = this.versions;
                    component.callbacks = this.callbacks;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reports a view for every banner once the floating layout is built, passing each banner's
    /// version and no zone.
    /// </summary>
    public class TypeFloatingBannerView : BaseBannerAttacher
    {
        protected override void CustomAttaches()
        {
            base.CustomAttaches();
            if (callbacks != null && callbacks.onView != null)
            {
                for (int i = 0; i < this.banners.Count; i++)
                {
                    callbacks.onView(banners[i], versions[i], null);
                }
            }
        }
    }

    /// <summary>
    /// Attaches a click to an existing button under the parent banner instead of building a
    /// background and zones.
    /// </summary>
    public class TypeDirectButtonView : BaseBannerAttacher
    {
        /// <summary>
        /// Uses only the first banner, and with no banners it does nothing at all, not even
        /// announcing the slot. It does not run CustomAttaches or stretch the slot.
        /// </summary>
        protected override IEnumerator AttachView()
        {
            if (banners.Count > 0)
            {
                EventBus.Instance.Publish(new SlotChannel.AttachGameObject(slotGO.GetComponent<Insertable>(), slotName));

                Banner banner = banners[0];

                if (callbacks != null && callbacks.onView != null)
                {
                    callbacks.onView(banners[0], null, null);
                }

                // The first Button found under the parent banner gets the handler. The version is
                // null, and the install state comes from the first banner's bundle id.
                AttachClicks(banner, null, parentBannerGO.transform.GetComponentInChildren<Button>().gameObject,
                    HasAppInstalled());
            }

            yield break;
        }

        /// <summary>
        /// Unlike the base Setup, this reads no orientation and picks no versions, so versions
        /// stays null.
        /// </summary>
        public override void Setup(GameObject parentBannerGO, GameObject slotGO, string slotName, List<Banner> banners, RalraLio.PlacementZone placementZone,
            RalraLioCallback callbacks)
        {
            this.parentBannerGO = parentBannerGO;
            this.slotGO = slotGO;
            this.banners = banners;
            this.placementZone = placementZone;
            this.callbacks = callbacks;

            this.slotName = slotName;

            BelriLin.mono.StartCoroutine(AttachView());
        }
    }
}
