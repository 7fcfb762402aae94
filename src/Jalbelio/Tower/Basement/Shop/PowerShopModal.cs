using AlraVex;
using Jalbelio.Tower.Basement.IAP;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Tower.Basement.Shop
{
    /// <summary>
    /// The power refill shop modal (first or second offer, set on the prefab). It is opened by the
    /// player while power is left, or by the power manager when the power is out.
    /// </summary>
    public class PowerShopModal : DefaultShop
    {
        public bool isSecondModal;

        protected override void InitShop()
        {
            UserManager userManager = null;
            eventBus.AddListener<ProviderRequestAsync<UserManager>>(this, (ev) =>
            {
                userManager = ev.instance;
                if (userManager != null)
                {
                    bool openedManually = BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.healthPoints > 0;
                    model = new PowerShopModel(userManager.UserPayingStatus, openedManually, isSecondModal);
                }
            });
        }
    }
}
