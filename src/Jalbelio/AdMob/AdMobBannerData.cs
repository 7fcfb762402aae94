/*
 * Bundles what is needed to request one AdMob banner: the ad unit ID, the size and position parsed
 * from config strings, the request, and whether test ads are wanted. The constructor chosen
 * decides test mode. The static parsers turn case-insensitive names into AdSize and AdPosition
 * values and fall back to a default with a warning rather than failing.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using System;
using Frankfort.Threading;
using Jalbelio.Base;

namespace Jalbelio.AdMob
{
    public class AdMobBannerData
    {
        public string adUnitID;
        public AdSize adSize;
        public AdPosition adPosition;
        public AdRequest request;
        public bool loadTestData;
        /// <summary>
        /// Stays empty unless the test-mode constructor supplies a value.
        /// </summary>
        public string testDeviceIDs = string.Empty;

        /// <summary>
        /// The non-test constructor, so loadTestData ends up false and testDeviceIDs stays empty.
        /// </summary>
        public AdMobBannerData(string adUnitId, string adSize, string adPosition, AdRequest request)
        {
            this.adUnitID = adUnitId;
            this.adSize = ParseSize(adSize);
            this.adPosition = ParsePosition(adPosition);
            this.request = request;
            this.loadTestData = false;
        }

        /// <summary>
        /// Passing testDeviceIDs is what switches on test data; there is no separate flag argument.
        /// </summary>
        public AdMobBannerData(string adUnitId, string adSize, string adPosition, AdRequest request,
            string testDeviceIDs)
        {
            this.adUnitID = adUnitId;
            this.adSize = ParseSize(adSize);
            this.adPosition = ParsePosition(adPosition);
            this.request = request;
            this.loadTestData = true;
            this.testDeviceIDs = testDeviceIDs;
        }

        /// <summary>
        /// The input is lowercased before matching. For example, "MediumRectangle" becomes
        /// "mediumrectangle" and maps to AdSize.MediumRectangle. A null string throws at ToLower
        /// before any match is tried.
        /// </summary>
        public static AdSize ParseSize(string adSize)
        {
            adSize = adSize.ToLower();
            switch (adSize)
            {
                case "banner":
                    return AdSize.Banner;
                case "mediumrectangle":
                    return AdSize.MediumRectangle;
                case "iabbanner":
                    return AdSize.IABBanner;
                case "leaderboard":
                    return AdSize.Leaderboard;
                case "smartbanner":
                    return AdSize.SmartBanner;
            }

            // Reached for any unknown name, such as "Large". The lowercased text is logged and
            // SmartBanner is returned, so a typo in config never stops the banner.
            Logger.Warn("AdMobManager Failed to parse AdSize " + adSize + " defaulting to SmartBanner!");
            return AdSize.SmartBanner;
        }

        /// <summary>
        /// Same scheme as ParseSize. For example, "BottomRight" becomes "bottomright" and maps to
        /// AdPosition.BottomRight; null throws at ToLower.
        /// </summary>
        public static AdPosition ParsePosition(string adPosition)
        {
            adPosition = adPosition.ToLower();
            switch (adPosition)
            {
                case "top":
                    return AdPosition.Top;
                case "bottom":
                    return AdPosition.Bottom;
                case "topleft":
                    return AdPosition.TopLeft;
                case "topright":
                    return AdPosition.TopRight;
                case "bottomleft":
                    return AdPosition.BottomLeft;
                case "bottomright":
                    return AdPosition.BottomRight;
            }

            // Any unrecognised position, such as "center", logs a warning and falls back to Top.
            Logger.Warn("AdMobManager Failed to parse AdPosition " + adPosition + " defaulting to Top!");
            return AdPosition.Top;
        }
    }
}
