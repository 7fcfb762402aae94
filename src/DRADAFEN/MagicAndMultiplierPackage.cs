/*
 * Defines a package that grants Magic and reads a price and its products from its
 * underscore-separated SKU, plus a factory that builds it from either targeting shape. Both
 * constructors pass their arguments to the base and then set the currency to Magic. ParseSku takes
 * the fifth segment as the price, then rebuilds the product list from the magic and multiplier
 * parsers.
 */
using System.Collections.Generic;
using System.Globalization;

namespace DRADAFEN
{
    public class MagicAndMultiplierPackage : MagicPackage
    {
        /// <summary>
        /// Zero-based segment index after splitting on '_', so "a_b_c_d_4.99" gives a price of
        /// 4.99.
        /// </summary>
        private const int SKU_INDEX_PRICE = 4;

        public MagicAndMultiplierPackage(string sku, List<PayingStatus> target, OfferType type,
            List<ShopType> list, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null)
            : base(sku, target, type, list, isFree, tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Magic;
        }
        public MagicAndMultiplierPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target, OfferType type, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null)
            : base(sku, target, type, isFree, tags)
        {
            currencyType = Jalbelio.Currencies.CurrencyName.Magic;
        }

        public override void ParseSku()
        {
            // A null or empty SKU leaves priceSku and products as they were.
            if (string.IsNullOrEmpty(sku)) return;
            var splitSku = sku.Split('_');

            int pos = 0;
            foreach (var val in splitSku)
            {
                // With fewer than five segments the loop ends without setting priceSku.
                if (pos++ != SKU_INDEX_PRICE) continue;
                // float.Parse uses the invariant culture and throws on a non-numeric segment.
                priceSku = float.Parse(val, CultureInfo.InvariantCulture);
                break;
            }

            // A fresh list on each call, so repeated parsing never adds duplicates; it stays empty
            // if neither parser succeeds.
            products = new List<IAPProduct>();
            if (MagicProduct.TryParse(sku, splitSku, out MagicProduct magic)) products.Add(magic);
            if (MultiplierProduct.TryParse(sku, splitSku, out MultiplierProduct multiplyProduct, true)) products.Add(multiplyProduct);
        }
    }
    public class MagicAndMultiplierPackageFactory : PackageFactory<Jalbelio.Currencies.Currency.Magic>
    {
        public override CurrencyPackage GetPackage(string sku, List<PayingStatus> target, OfferType type, List<ShopType> shopTypeList, bool isFree, IEnumerable<CurrencyPackage.TagType> tags)
        {
            return new MagicAndMultiplierPackage(sku, target, type, shopTypeList, isFree, tags);
        }

        public override CurrencyPackage GetPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target, OfferType type, bool isFree, IEnumerable<CurrencyPackage.TagType> tags)
        {
            return new MagicAndMultiplierPackage(sku, target, type, isFree, tags);
        }
    }
}
