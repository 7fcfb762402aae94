/*
 * Plugs KeepMultiplier packages into the generic package factory. Each GetPackage overload passes
 * its arguments unchanged to the matching KeepMultiplierPackage constructor: one takes a flat shop
 * list, the other takes paying-status targets per shop.
 */
using System.Collections.Generic;
using static Jalbelio.Currencies.Currency;
using DRADAFEN;

namespace Jalbelio.Leaderboard.IAP {
    public class KeepMultiplierPackageFactory : PackageFactory<KeepMultiplier> {

        public override CurrencyPackage GetPackage(string sku, List<PayingStatus> target, OfferType type, List<ShopType> shopTypeList, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null) {
            return new KeepMultiplierPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target, OfferType type, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null) {
            return new KeepMultiplierPackage(sku, target, type, isFree, tags);
        }
    }
}
