/*
 * Grants magic currency for a purchase and creates magic products from SKU tokens. TryParse builds
 * a product named by the SKU and takes its quantity from token 0 via TryParseValues. Consume
 * publishes that quantity as a Shop-source magic update for success, notValid and skippedFlow, and
 * does nothing for canceled or failed.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace DRADAFEN
{
    public class MagicProduct : IAPProduct
    {
        /// <summary>
        /// Token 0 holds the quantity and token 1 is skipped.
        /// </summary>
        public const int SKU_INDEX_QUANTITY = 0;
        public const int SKU_INDEX_MAGIC = 1;

        public MagicProduct(string name = "") : base(name)
        {
            currencyName = CurrencyName.Magic;
        }

        public MagicProduct(int quantity, string name = "") : base(name)
        {
            currencyName = CurrencyName.Magic;
            this.quantity = quantity;
        }

        public override void Consume(PurchaseResult result)
        {
            if (result == PurchaseResult.canceled
                || result == PurchaseResult.failed)return;

            // Any other result value falls through without granting.
            switch (result)
            {
                //if purchase is not valid give magic for free
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                    AddMagic();
                    break;

                case PurchaseResult.success:
                    AddMagic();
                    break;
            }
        }

        protected void AddMagic()
        {
            // Publishes once per granting Consume call; nothing here prevents repeat grants.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(quantity, CurrencyUpdateSource.Shop));
        }

        public static bool TryParseValues(string[] skuTokens, out int quantity)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                quantity = -1;
                return false;
            }

            try
            {
                quantity = -1;
                int counter = 0;
                foreach (string sku_token in skuTokens)
                {
                    // Example: {"50","magic"} sets quantity to 50 and returns true. Tokens after
                    // position 1 are ignored.
                    switch (counter)
                    {
                        case MagicProduct.SKU_INDEX_QUANTITY:
                            quantity = System.Int32.Parse(sku_token);
                            break;
                        case MagicProduct.SKU_INDEX_MAGIC:
                            break;
                    }

                    counter++;
                }

                // A quantity still at -1, whether never set or parsed from "-1", leads to the
                // final return false.
                if (quantity != -1)
                {
                    return true;
                }

            }
            catch (System.Exception e)
            {
                // Int32.Parse failures on token 0, from a non-numeric or overflowing value, end
                // here with quantity -1.
                Logger.Warn("Could not parse MagicProduct! " + e.Message);
                quantity = -1;
                return false;
            }

            return false;
        }

        public static bool TryParse(string sku, string[] skuTokens, out MagicProduct product)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            // Created first so product.quantity can receive the parsed value, and discarded on
            // failure.
            product = new MagicProduct(sku);

            if (TryParseValues(skuTokens, out product.quantity))
            {
                return true;
            }

            product = null;
            return false;

        }
    }
}
