/*
 * Collects the banners for one placement zone; Add appends in call order and accepts duplicates or
 * null without checks.
 */
using System.Collections.Generic;
using Jalbelio.Base;

namespace CrossPromo
{
    public class BannerGroup : BelriLin
    {

        public RalraLio.PlacementZone placementZone;
        public List<Banner> banners = new List<Banner>();

        public BannerGroup(RalraLio.PlacementZone value)
        {
            placementZone = value;
        }

        public void Add(Banner banner)
        {
            banners.Add(banner);
        }
    }
}
