/*
 * A promotional banner with several downloadable visual versions. CanShow checks the date window,
 * then the sale-layer flag for sale banners, then whether some version is ready for the
 * orientation, and only then the banner's condition. GetRandomVersion picks among ready versions
 * using the same readiness rules, so the two methods agree on which versions are usable.
 */
using System;
using Jalbelio.Base;
using System.Collections.Generic;
using System.Linq;

namespace CrossPromo
{
    public class MHBanner : Banner
    {
        /// <summary>
        /// Private, so AddVersion is the only way versions enter.
        /// </summary>
        private List<MHBannerVersion> bannerVersions = new List<MHBannerVersion>();

        public MHBanner() : base ()
        {}

        // returns a random downloaded banner version matching the orientation
        public MHBannerVersion GetRandomVersion(MHBannerVersion.Orientation orientation)
        {
            // A version is ready when it is downloaded, its orientation is ANY or the requested
            // one, and either it has no zones or one of its zones has both images downloaded.
            List<MHBannerVersion> samples = new List<MHBannerVersion>();
            foreach (MHBannerVersion v in bannerVersions){
                if (v.downloaded)
                {
                    if (v.orientation == MHBannerVersion.Orientation.ANY || v.orientation == orientation)
                    {
                        if (v.zones.Count == 0)
                        {
                            samples.Add(v);
                        }
                        // A version is added once for each fully downloaded zone, which weights it
                        // by that count. Example: one version with three ready zones plus one
                        // version with no zones gives four samples, so the first version is picked
                        // three times in four.
                        foreach( MHBannerVersionZone vz in v.zones)
                        {
                            if (vz.downloaded_normal && vz.downloaded_pressed)
                            {
                                samples.Add(v);
                            }
                        }
                    }
                }
            }
            if (samples.Count > 0){
                // This is System.Random, since this file does not import UnityEngine. Next
                // excludes its upper bound, so the index stays inside samples.
                Random random = new Random();
                MHBannerVersion version = samples[random.Next (0, samples.Count)];
                return version;
            } else {
                // Returns null when nothing is ready, so callers must handle a null version.
                Logger.Info("MHXP: No valid version found! (getRandomVersion)");
            }
            return null;
        }

        public void AddVersion(MHBannerVersion version)
        {
            bannerVersions.Add(version);
        }

        // returns true if at least one version is valid and all conditions valid	
        public override bool CanShow(MHBannerVersion.Orientation orientation)
        {
            try
            {
                bool versionFound = false;
                if (IsExpired()){
                    return false;
                }
                // Sale banners stay hidden until BannerManager.iapLayerLoaded is true.
                if (type == RalraLio.Type.MOBILE_SALE && !BannerManager.iapLayerLoaded){
                    return false;
                }
                foreach (MHBannerVersion v in bannerVersions){
                    if (v.downloaded)
                    {
                        if (v.orientation == MHBannerVersion.Orientation.ANY || v.orientation == orientation)
                        {
                            if (v.zones.Count == 0)
                            {
                                versionFound = true;
                                break;
                            }

                            foreach( MHBannerVersionZone vz in v.zones)
                            {
                                if (vz.downloaded_normal && vz.downloaded_pressed)
                                {
                                    versionFound = true;
                                    // This break leaves only the zone loop; the check below is
                                    // what stops the version loop.
                                    break;
                                }
                            }
                            if( versionFound ){
                                break;
                            }
                        }
                    }
                }
                // The condition runs only once a ready version exists, so a banner with nothing
                // ready never evaluates its condition.
                if (versionFound){
                    return this.condition.IsValid();
                }
                return false;
            }
            catch (Exception e) {
                Logger.Info("MHXP: " + e.Message);
            }
            return false;
        }
    }
}
