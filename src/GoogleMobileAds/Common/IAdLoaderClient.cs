using GoogleMobileAds.Api;
using System;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// LoadAd returns nothing. A load success or failure is reported through the two events.
    /// </summary>
    public interface IAdLoaderClient
    {
        // Create an ad request.
        void LoadAd(AdRequest request);

        // Raised when an ad fails to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Raised when a NativeCustomTemplate ad is loaded.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;
    }
}
