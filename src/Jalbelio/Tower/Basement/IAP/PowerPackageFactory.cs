/*
 * Builds Power currency packages for the shop framework. Each GetPackage overload passes its
 * arguments unchanged to the matching PowerPackage constructor. One overload takes a shop-type
 * list and the other a map from shop type to paying statuses.
 */
using System.Collections.Generic;
using Jalbelio.Currencies;

namespace Jalbelio.Tower.Basement.IAP
{
    public class PowerPackageFactory : DRADAFEN.PackageFactory<Currency.Power>
    {
        public override DRADAFEN.CurrencyPackage GetPackage(string sku, List<DRADAFEN.PayingStatus> target,
            DRADAFEN.OfferType type, List<DRADAFEN.ShopType> shopTypeList,
            bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
        {
            return new PowerPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override DRADAFEN.CurrencyPackage GetPackage(string sku,
            Dictionary<DRADAFEN.ShopType, List<DRADAFEN.PayingStatus>> target,
            DRADAFEN.OfferType type, bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
        {
            return new PowerPackage(sku, target, type, isFree, tags);
        }
    }
}
