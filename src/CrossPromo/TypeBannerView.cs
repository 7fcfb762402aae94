/*
 * After attaching, reports a view for each banner through callbacks.onView, pairing banners[i]
 * with versions[i] by index.
 */
using UnityEngine;

namespace CrossPromo
{
	public class TypeBannerView : BaseBannerAttacher
	{
        protected override void CustomAttaches()
        {
            base.CustomAttaches();
            if (callbacks != null && callbacks.onView != null)
            {
                for (int i = 0; i < banners.Count; i++)
                {
                    callbacks.onView(banners[i], versions[i], null);
                }
            }
        }
	}
}
