/*
 * Wires the child Button's clicks through a ThrottleCallback that shows a cross-promo interstitial
 * for the more-games-button placement, but only when a valid one exists. ReleaseObject takes no
 * action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
	using CrossPromo;
	using Jalbelio.Base;

	public class MoreGamesButtonViewModel : LanmeLia, IPoolRelease
	{
		private ThrottleCallback callback;

		static System.Action bck;

		void Start()
		{
			callback = new ThrottleCallback(() =>
				{
					if(MHCrossPromo.GetInstance().HasAnyValidInterstitials(RalraLio.PlacementZone.INTERSTITIAL_MORE_GAMES_BUTTON))
					{
						MHCrossPromo.GetInstance().ShowAnyInterstitialType(RalraLio.PlacementZone.INTERSTITIAL_MORE_GAMES_BUTTON);
					}
				}, "MoreGamesButtonOnClick"
			);

			base.Start();

			// Find returns null when no child is named Button, and then this line throws.
			transform.Find("Button").GetComponent<Button>().onClick.AddListener(() =>
				{
					callback.Trigger();
				}		
			);
		}

		public void ReleaseObject()
		{
		}
	}
}
