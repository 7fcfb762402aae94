using AlraVex;
using DRADAFEN;
using static Jalbelio.Events.StickyChannel;

/// <summary>
/// The reshuffle shop: the default shop listing the reshuffle packages.
/// </summary>
public class ReshuffleShopModal : DefaultShop
{
    protected override void InitShop()
    {
        UserManager userManager = null;
        eventBus.AddListener<ProviderRequestAsync<UserManager>>(this, (ev) =>
        {
            userManager = ev.instance;
            if (userManager != null)
            {
                model = new ShopModel(ShopType.defaultReshuffleShop, OfferType.none, userManager.UserPayingStatus, null, orderDescForDolphin);
            }
        });
    }
}
