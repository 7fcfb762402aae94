/*
 * Holds the AdMob settings as named MHModuleProperty entries, each built from a key and a default
 * value. They cover banner and interstitial ad unit IDs for Android and iOS, banner size and
 * position, test-ad switches, and the delays before a failed interstitial is requested again.
 */
using System;
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.Events;

[Serializable]
public class AdMobMHModule : MHModule
{
    #region Configuration

    public MHModuleProperty android_banner_ad_unit_id = new MHModuleProperty(
        "android_banner_ad_unit_id", "YOUR_ANDROID_BANNER_AD_UNIT_ID");

    public MHModuleProperty android_interstitial_ad_unit_id = new MHModuleProperty(
        "android_interstitial_ad_unit_id", "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID");

    public MHModuleProperty ios_banner_ad_unit_id = new MHModuleProperty(
        "ios_banner_ad_unit_id", "YOUR_IOS_BANNER_AD_UNIT_ID");

    public MHModuleProperty ios_interstitial_ad_unit_id = new MHModuleProperty(
        "ios_interstitial_ad_unit_id", "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID");

    /// <summary>
    /// AdMobBannerData.ParseSize accepts these names in any letter case and falls back to
    /// SmartBanner for anything else.
    /// </summary>
    public MHModuleProperty banner_size = new MHModuleProperty(
        "banner_size", "SmartBanner"); //Banner, MediumRectangle, IABBanner, Leaderboard, SmartBanner

    /// <summary>
    /// AdMobBannerData.ParsePosition accepts these names in any letter case and falls back to Top
    /// for anything else.
    /// </summary>
    public MHModuleProperty banner_position = new MHModuleProperty(
        "banner_position", "Top"); //Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight

    public MHModuleProperty load_test_ads = new MHModuleProperty(
        "load_test_ads", false);

    /// <summary>
    /// A single comma-separated string rather than a list.
    /// </summary>
    public MHModuleProperty test_device_ids = new MHModuleProperty(
        "test_device_ids", "TEST_DEVICE_ID_1,TEST_DEVICE_ID_2,TEST_DEVICE_ID_3,TEST_DEVICE_ID_4,TEST_DEVICE_ID_5");

    /// <summary>
    /// Boolean switch; this default is true, unlike load_test_ads.
    /// </summary>
    public MHModuleProperty load_interstitial_at_start = new MHModuleProperty(
        "load_interstitial_at_start", true);

    public MHModuleProperty reload_interstitial_delay_at_fail = new MHModuleProperty(
        "reload_interstitial_delay_at_fail", 30); //seconds to try reload ad at fail

    /// <summary>
    /// Kept apart from the plain failure delay so the two cases can wait different times; by
    /// default this one is twice as long.
    /// </summary>
    public MHModuleProperty reload_interstitial_delay_at_network_error = new MHModuleProperty(
        "reload_interstitial_delay_at_network_error", 60); //seconds to try reload ad at network error

    #endregion
}
