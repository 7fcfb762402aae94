/*
 * Represents a currency package for Scraps that reads its price from the SKU and holds one
 * ScrapsProduct built from it. Both constructors hand every argument to the base package and then
 * set the currency type to Scraps.
 */
using Jalbelio.Currencies;
using Jalbelio.Tower.Basement;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower.Basement.IAP
{
    public class ScrapsPackage : DRADAFEN.CurrencyPackage
    {
        private const int SKU_INDEX_PRICE = 2;
        private const char SKU_SEPARATOR = '_';

        public ScrapsPackage(string sku, List<DRADAFEN.PayingStatus> target,
            DRADAFEN.OfferType type, List<DRADAFEN.ShopType> list, bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
            : base(sku, target, type, list, isFree, tags)
        {
            currencyType = CurrencyName.Scraps;
        }

        public ScrapsPackage(string sku, Dictionary<DRADAFEN.ShopType, List<DRADAFEN.PayingStatus>> target,
            DRADAFEN.OfferType type, bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
            : base(sku, target, type, isFree, tags)
        {
            currencyType = CurrencyName.Scraps;
        }
        
        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
            {
                return;
            }

            // Tokens are split on underscores, and the one at index 2 is the price; for example,
            // "x_y_4.99" gives 4.99. Fewer than three tokens leave the price unchanged, and a
            // non-numeric third token makes float.Parse throw.
            var tokens = sku.Split(SKU_SEPARATOR);
            int index = 0;
            foreach (var token in tokens)
            {
                if (index == SKU_INDEX_PRICE)
                {
                    // Invariant culture keeps the dot as the decimal separator whatever the device
                    // locale.
                    priceSku = float.Parse(token, System.Globalization.CultureInfo.InvariantCulture);
                }

                index++;
            }

            // The list is rebuilt on each parse and ends with at most one product.
            products = new List<DRADAFEN.IAPProduct>();
            ScrapsProduct payload;
            if (ScrapsProduct.TryParse(sku, tokens, out payload))
            {
                products.Add(payload);
            }

        }

        public override bool IsValid()
        {
            throw new UnityException("IsValid not implemented for ScrapsPackage");
        }

        public override void Consume(DRADAFEN.PurchaseResult purchaseResult)
        {
            base.Consume(purchaseResult);
        }
        
        public override string ToString() => $"[ScrapsPackage: sku={sku}]";
    }
}
