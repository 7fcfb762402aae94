using AlraVex;
using DRADAFEN;
using Jalbelio.Currencies;
using Jalbelio.Reshuffle;
using static Jalbelio.Events.StickyChannel;

/// <summary>
/// The reshuffle shop: the default shop listing the reshuffle packages, with a button that spends
/// one of the player's reshuffles on dealing the round again.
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

    /// <summary>
    /// The use button. With no reshuffle left the reshuffle manager opens the magic shop; with one,
    /// it is spent, the shop closes as used and the round ends to be dealt again.
    /// </summary>
    public void UseReshuffle()
    {
        eventBus.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.Reshuffle>(hasReshuffle =>
        {
            if (hasReshuffle && canClose)
            {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(-1, CurrencyUpdateSource.InGame));
                FinishModal(true);
                eventBus.Publish(new ReshuffleChannel.StartReshuffle());
            }
        }));
    }
}
