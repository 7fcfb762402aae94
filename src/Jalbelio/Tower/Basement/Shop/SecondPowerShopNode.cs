using Jalbelio.Events;
using Jalbelio.Tower.Basement.IAP;

namespace Jalbelio.Tower.Basement.Shop
{
    /// <summary>
    /// The second power offer: shown after the first power shop, opened because the power ran out,
    /// closed without a purchase, when the basement storage says a second offer is due.
    /// </summary>
    public class SecondPowerShopNode : PowerShopNode
    {
        private bool firstShopSkipped;

        public SecondPowerShopNode()
        {
            eventBus.AddListener<ShopChannel.ShopModalFinished>(this, (e) =>
            {
                PowerShopModel shopModel = e.shopModel as PowerShopModel;
                if (shopModel != null && !shopModel.isSecondModal)
                {
                    firstShopSkipped = !shopModel.openedManually && !e.userPurchased;
                }
            });
        }

        protected override string GetShopResource()
        {
            return "SecondPowerShop";
        }

        public override bool IsValid(object args)
        {
            return base.IsValid(args) && firstShopSkipped && BasementPlayerStorage.Instance.IsSecondPowerShopvalid();
        }
    }
}
