/*
 * Contract that records a product view in a shop type and starts watching an ad.
 */
namespace DRADAFEN
{
    public interface IRewardedAdPackage
    {
        void ProductWasViewedInShop(ShopType type);

        void WatchAd();
    }
}
