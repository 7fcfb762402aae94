using CrossPromo;
using RalraLio = CrossPromo.RalraLio;

public class SaleClickHandler : XPromoClickHandler
{
  protected override void XpromoClicked()
  {
    base.XpromoClicked();
    SaleInterstitialModal modal = GetComponentInParent<SaleInterstitialModal>();
    if (modal != null)
    {
      // Only trigger to open the in-app-purchase if it's not closing modal
      // If it's closing the modal then it means that the clicks is supposed to
      // happen on the App Store, else it's supposed to happen in the in-app-purchase.
      if (zone == null || (zone != null && !zone.closeModal))
      {
        // Reached only when the zone is absent or does not close the modal, so a closing zone
        // leaves the purchase alone.
        modal.BuyPackage();
      }
    }
    return;
  }
}
