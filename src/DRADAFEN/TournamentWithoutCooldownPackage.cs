/*
 * Parses its SKU into at most one TournamentWithoutCooldownProduct, offered in the default and
 * zero shops for any paying status and never as a store package.
 */
using System.Collections.Generic;

namespace DRADAFEN
{
    public class TournamentWithoutCooldownPackage : CurrencyPackage
    {
        public const int SKU_INDEX_QUANTITY = 0;
        public const char SKU_SEPARATOR = '_';

        public TournamentWithoutCooldownPackage(string sku)
            : base(sku, PayingStatusHelper.any, OfferType.any, 
                new List<ShopType> {ShopType.defaultShop, ShopType.zeroShop} , true)
        {
            isStorePackage = false;
        }

        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
            {
                return;
            }

            // Example: "3_x" splits into {"3","x"} and yields a product with quantity 3. A failed
            // parse leaves products as an empty list, while an empty sku returns before products
            // is touched.
            string[] tokens = sku.Split(TournamentWithoutCooldownPackage.SKU_SEPARATOR);
            products = new List<IAPProduct>();
            TournamentWithoutCooldownProduct prod;
            if (TournamentWithoutCooldownProduct.TryParse(sku, tokens, out prod))
            {
                products.Add(prod);
            }
        }
    }
}
