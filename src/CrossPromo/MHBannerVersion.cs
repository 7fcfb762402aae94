/*
 * Data for one visual variant of an MHBanner: image, colors, pack identifiers, clickable zones,
 * orientation and sizes. MHBanner reads only downloaded, orientation and zones to decide whether
 * the variant can be shown. Because downloaded starts false, a new version is never selected until
 * it is marked downloaded.
 */
using Jalbelio.Base;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrossPromo
{
    public class MHBannerVersion : BelriLin
    {
        public enum Orientation
        {
            /// <summary>
            /// ANY is the default, and it matches every requested orientation in MHBanner's checks.
            /// </summary>
            ANY,
            PORTRAIT,
            LANDSCAPE
        }

        public class Size : BelriLin
        {
            public int width = 0;
            public int height = 0;

            public Size()
            {}
        }

        public class BannerSize : BelriLin
        {
            /// <summary>
            /// Both sides default to -2 here, whereas Size's sides default to 0.
            /// </summary>
            public int width = -2;
            public int height = -2;

            public BannerSize()
            {}
        }

        /// <summary>
        /// The slug starts as a non-empty placeholder until a real one is assigned.
        /// </summary>
        public string slug = "invalid_v_slug";
        public string image = String.Empty;
        public string backgroundColor = String.Empty;
        public string backgroundGradientStart = String.Empty;
        public string backgroundGradientEnd = String.Empty;
        public string packNonPayer = String.Empty;
        public string packRegular = String.Empty;
        public string packDolphin = String.Empty;
        public string oldPackNonPayer = String.Empty;
        public string oldPackRegular = String.Empty;
        public string oldPackDolphin = String.Empty;
        public List<MHBannerVersionZone> zones = new List<MHBannerVersionZone>();
        public Orientation orientation = Orientation.ANY;
        public bool isMissOut;
        public MHBannerVersion.Size size = new MHBannerVersion.Size();
        public MHBannerVersion.BannerSize bannerSize = new MHBannerVersion.BannerSize();
        public bool downloaded;

        public MHBannerVersion()
        {}
    }
}
