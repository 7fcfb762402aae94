using DRADAFEN;

namespace Jalbelio.Tower.Basement.IAP
{
    /// <summary>
    /// The power refill shop. openedManually: the player opened it from the battery while power
    /// was left; otherwise it was opened because the power ran out and its outcome decides whether
    /// the round goes on. isSecondModal: the second offer after the first one was skipped.
    /// </summary>
    public class PowerShopModel : ShopModel
    {
        public bool openedManually;
        public bool isSecondModal;

        public PowerShopModel(PayingStatus status, bool openedManually, bool isSecondModal)
            : base(ShopType.defaultPowerShop, OfferType.none, status)
        {
            this.openedManually = openedManually;
            this.isSecondModal = isSecondModal;
        }
    }
}
