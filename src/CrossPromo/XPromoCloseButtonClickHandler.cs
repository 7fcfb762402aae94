/*
 * Overrides the promo click so it never opens an app or store page. It acts only for a closeModal
 * zone outside an interstitial modal but inside a slot: it detaches that slot's prefab, then
 * reports onClose.
 */
namespace CrossPromo {
  public class XPromoCloseButtonClickHandler : XPromoClickHandler
  {
    protected override void XpromoClicked ()
    {
      if (zone != null && zone.closeModal)
      {
        XPromoInterstitialModal modal = GetComponentInParent<XPromoInterstitialModal>();
        if (modal == null)
        {
	  XPromoSlot slot = GetComponentInParent<XPromoSlot>();
	  if (slot != null)
	  {
	    // The detach request is keyed by the slot's first label and published through the event
	    // bus.
	    Jalbelio.Events.EventBus.Instance.Publish<SlotChannel.DetachPrefab>(new SlotChannel.DetachPrefab(slot.labels[0], null));
	    if (callbacks.onClose != null)
	    {
	      callbacks.onClose(banner, version, zone);
	    }
	  }
        }
      }
    }
  }
}
