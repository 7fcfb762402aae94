/*
 * Adds or hides a more-games button when its modal attaches, and releases the button when the
 * modal detaches. If cross-promo is enabled and initialized and has a valid more-games
 * interstitial, the button prefab is attached into the slot named by slotName. Otherwise that slot
 * is hidden. AtModalDetach hands the stored button back through IPoolRelease and drops every
 * listener this component registered.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using CrossPromo;

namespace CrossPromo
{
	public class MoreGamesButtonAttacher : LanmeLia, IModalEventListener
	{
		public string slotName = "slot_crosspromo_moregames_button";

		private GameObject button;

		public void AtModalAttach(AtModalAttach e)
		{
			if(MHCrossPromo.isEnabled && MHCrossPromo.GetInstance().bannerManager.initialized && MHCrossPromo.GetInstance().HasAnyValidInterstitials(RalraLio.PlacementZone.INTERSTITIAL_MORE_GAMES_BUTTON))
			{
				// The callback stores the created object in button so that AtModalDetach can
				// release it. Until the callback runs, button stays null.
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
					"XpromoModalsAndBanners", 
					"MoreGamesButton", 
					slotName, 
					delegate(GameObject go) { button = go; }, 
					gameObject, 
					false)
				);
			}
			else
			{
				// Hiding waits until a SlotManager is supplied through the provider request. A
				// missing or already inactive slot is left as it is.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SlotManager>>(
					this, (StickyChannel.ProviderRequestAsync<SlotManager> ev) =>
				{
					var slotManager = ev.instance;

					GameObject slot = slotManager.FindSlotByName(slotName);
					if(slot != null)
					{
						if(slot.gameObject.activeSelf)
						{
							slot.SetActive(false);
						}
					}
				});
			}
		}

		public void AtModalShow(AtModalShow e) {}

		public void AtModalClickOverlay(AtModalClickOverlay e) {}

		public void AtModalClickClose(AtModalTouchClose e) {}

		public void AtModalHide(AtModalHide e) {}

		public void AtModalDetach(AtModalDetach e)
		{
			if(button != null)
			{
				IPoolRelease poolRelease = button.GetComponent<IPoolRelease>();
				if(poolRelease != null)
				{
					poolRelease.ReleaseObject();
				}
			}

			EventBus.Instance.RemoveAllListeners(this);
		}

		public void AtModalEnter(AtModalEnter e) {}

		public void AtModalExit(AtModalExit e) {}

		public void AtModalInAnimationFinished(AtModalInAnimationFinished e) {}

		public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) {}
	}
}
