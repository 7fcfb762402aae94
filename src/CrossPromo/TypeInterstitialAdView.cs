/*
 * Hands its banners and callbacks to the XPromoInterstitialModal found on the slot or one of its
 * ancestors, and logs an error when there is no such modal.
 */
using UnityEngine;

namespace CrossPromo
{
	public class TypeInterstitialAdView : AdsBannerAttacher
	{

		protected override void CustomAttaches()
		{
			base.CustomAttaches();

            XPromoInterstitialModal modal = slotGO.transform.GetComponentInParent<XPromoInterstitialModal>();
            if (modal != null)
            {
                modal.banners = banners;

                modal.callbacks = callbacks;
            }
            else
            {
                Debug.LogError("TypeInterstitialAdView cannot find XPromoInterstitialModal component to set banners");
            }
		}

	}
}
