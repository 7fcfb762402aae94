/*
 * Builds Scraps currency packages by passing every argument unchanged to the matching
 * ScrapsPackage constructor. One overload takes a flat paying-status list plus shop types, and the
 * other takes a map from shop type to paying statuses.
 */
using System.Collections.Generic;
using Jalbelio.Tower.Basement;
using Jalbelio.Currencies;

namespace Jalbelio.Tower.Basement.IAP
{
    public class ScrapsPackageFactory : DRADAFEN.PackageFactory<Currency.Scraps>
    {
        public override DRADAFEN.CurrencyPackage GetPackage(string sku, List<DRADAFEN.PayingStatus> target,
            DRADAFEN.OfferType type, List<DRADAFEN.ShopType> shopTypeList,
            bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
        {
            return new ScrapsPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override DRADAFEN.CurrencyPackage GetPackage(string sku,
            Dictionary<DRADAFEN.ShopType, List<DRADAFEN.PayingStatus>> target,
            DRADAFEN.OfferType type, bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
        {
            return new ScrapsPackage(sku, target, type, isFree, tags);
        }

    }
}
