/*
 * Contract for choosing shops: the last one opened, a valid one to open, one per ShopType.Type,
 * and whether the convert shop can open during a round.
 */
using DRADAFEN;

namespace AlraVex
{
    public interface IShopManager
    {
        ShopModel GetLastOpenedShop();

        ShopType GetValidShopToOpen();
        
        bool CanOpenConvertShopDuringRound();
        
        ShopType GetShopForType(ShopType.Type type);
    }
}
