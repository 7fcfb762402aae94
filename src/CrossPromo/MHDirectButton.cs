/*
 * Banner that can show when it is not expired and its condition holds, regardless of orientation;
 * exceptions are logged and mean false.
 */
using System;
using UnityEngine;

namespace CrossPromo
{
    public class MHDirectButton : Banner
    {
        public MHDirectButton() : base()
        {}

        public override bool CanShow(MHBannerVersion.Orientation orientation)
        {
            try
            {
                return !this.IsExpired() && condition.IsValid();
            }
            catch(Exception e) {
                Logger.Info("MHXP: " + e.Message);
            }
            return false;
        }
    }
}
