// Stand-in for the Facebook Audience Network SDK (namespace AudienceNetwork): AdView,
// InterstitialAd, NativeAd and AdSettingsBridge. The rest of the library (AdHandler, AdSettings,
// AdSize, the bridge delegates, SdkVersion) is in src/AudienceNetwork. An ad service is not
// rebuilt: ads load on the next frame with no content, show nothing, and call back in the SDK's
// order through the AdHandler that Register puts on the game object (main thread, next Update).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace AudienceNetwork
{
    internal class AdSettingsBridge : IAdSettingsBridge
    {
        public static readonly IAdSettingsBridge Instance = new AdSettingsBridge();

        internal static readonly List<string> testDevices = new List<string>();
        internal static string urlPrefix;

        public void addTestDevice(string deviceID)
        {
            testDevices.Add(deviceID);
        }

        public void setUrlPrefix(string urlPrefix)
        {
            AdSettingsBridge.urlPrefix = urlPrefix;
        }
    }

    /// <summary>Shared by the three ad kinds: registration and callbacks on the main thread.</summary>
    public abstract class StandInFANAd
    {
        public string PlacementId { get; private set; }
        protected AdHandler handler;
        protected bool loaded;
        protected bool disposed;

        protected StandInFANAd(string placementId)
        {
            PlacementId = placementId;
        }

        public void Register(GameObject gameObject)
        {
            handler = gameObject.AddComponent<AdHandler>();
        }

        protected void Later(System.Action callback)
        {
            System.Action guarded = () => { if (!disposed) callback(); };
            if (handler != null)
            {
                AdHandler target = handler;
                ServiceCallbacks.NextFrame(() => { if (target != null) target.executeOnMainThread(guarded); });
            }
            else
            {
                ServiceCallbacks.NextFrame(guarded);
            }
        }

        protected void Loaded(System.Action didLoad)
        {
            Later(() =>
            {
                loaded = true;
                Debug.Log("[Audience Network stand-in] " + GetType().Name + " " + PlacementId + " loaded (no content)");
                didLoad?.Invoke();
            });
        }

        public bool IsValid()
        {
            return loaded && !disposed;
        }

        public void Dispose()
        {
            disposed = true;
            loaded = false;
            if (handler != null)
            {
                handler.removeFromParent();
                handler = null;
            }
        }
    }

    public class AdView : StandInFANAd
    {
        public FBAdViewBridgeCallback AdViewDidLoad;
        public FBAdViewBridgeErrorCallback AdViewDidFailWithError;
        public FBAdViewBridgeCallback AdViewWillLogImpression;
        public FBAdViewBridgeCallback AdViewDidClick;
        public FBAdViewBridgeCallback AdViewDidFinishClick;

        public AdSize Size { get; private set; }
        public bool Showing { get; private set; }

        public AdView(string placementId, AdSize size) : base(placementId)
        {
            Size = size;
        }

        public void LoadAd()
        {
            Loaded(() => AdViewDidLoad?.Invoke());
        }

        /// <summary>Shows the empty banner at that height from the top; its impression is logged.</summary>
        public bool Show(double y)
        {
            if (!IsValid()) return false;
            Showing = true;
            Debug.Log("[Audience Network stand-in] AdView " + PlacementId + " shown (no content)");
            Later(() => AdViewWillLogImpression?.Invoke());
            return true;
        }
    }

    public class InterstitialAd : StandInFANAd
    {
        public FBInterstitialAdBridgeCallback InterstitialAdDidLoad;
        public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError;
        public FBInterstitialAdBridgeCallback InterstitialAdWillLogImpression;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClick;
        public FBInterstitialAdBridgeCallback InterstitialAdWillClose;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClose;

        public InterstitialAd(string placementId) : base(placementId) { }

        public void LoadAd()
        {
            Loaded(() => InterstitialAdDidLoad?.Invoke());
        }

        /// <summary>The empty interstitial logs its impression, then is closed.</summary>
        public bool Show()
        {
            if (!IsValid()) return false;
            loaded = false;
            Later(() =>
            {
                InterstitialAdWillLogImpression?.Invoke();
                Later(() =>
                {
                    InterstitialAdWillClose?.Invoke();
                    InterstitialAdDidClose?.Invoke();
                });
            });
            return true;
        }
    }

    public class NativeAd : StandInFANAd
    {
        public FBNativeAdBridgeCallback NativeAdDidLoad;
        public FBNativeAdBridgeErrorCallback NativeAdDidFailWithError;
        public FBNativeAdBridgeCallback NativeAdWillLogImpression;
        public FBNativeAdBridgeCallback NativeAdDidClick;
        public FBNativeAdBridgeCallback NativeAdDidFinishHandlingClick;

        // No content: the texts are empty and the icon is a blank placeholder.
        public string Title { get; private set; } = string.Empty;
        public string SocialContext { get; private set; } = string.Empty;
        public string CallToAction { get; private set; } = string.Empty;
        public string IconImageURL { get; private set; } = string.Empty;
        public Sprite IconImage { get; private set; }

        public NativeAd(string placementId) : base(placementId) { }

        /// <summary>The buttons (UnityEngine.UI.Button) are where a click would be taken.</summary>
        public void RegisterGameObjectForImpression(GameObject gameObject, Component[] clickableButtons)
        {
            Register(gameObject);
        }

        public void LoadAd()
        {
            Loaded(() =>
            {
                NativeAdDidLoad?.Invoke();
                NativeAdWillLogImpression?.Invoke();
            });
        }

        public IEnumerator LoadIconImage(string url)
        {
            yield return null;
            IconImage = Sprite.Create(new Texture2D(1, 1) { name = "native_ad_icon" }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        }
    }
}
