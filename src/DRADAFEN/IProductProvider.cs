/*
 * Contract for looking up currency packages. It finds them by SKU, with an optional iOS suffix
 * that is off by default, returns all of them, or filters by shop type, paying status and offer,
 * with a separate valid-only filter. It also finds an upsale package for a given one.
 */
using System.Collections.Generic;

namespace DRADAFEN
{
    public interface IProductProvider
    {
        CurrencyPackage GetPackage(string sku, bool addIosSuffix = false);

        ICollection<CurrencyPackage> GetPackages(ShopType type, PayingStatus target, OfferType offer);

        ICollection<CurrencyPackage> GetAllPackages();

        ICollection<CurrencyPackage> GetValidPackages(ShopType type, PayingStatus target, OfferType offer);

        CurrencyPackage GetUpsalePackage(CurrencyPackage currencyPackage, ShopType shopType, PayingStatus payingStatus);
    }
}
