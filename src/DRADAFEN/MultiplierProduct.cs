/*
 * Defines a purchasable product that grants Multiplier currency. TryParse builds one from SKU
 * tokens by reading an integer quantity, and Consume later credits that quantity through the event
 * bus. TryParseValues parses the tokens on its own and can read either the primary or the
 * secondary quantity slot. A failed parse yields false and no product.
 */
using Jalbelio.Events;
using System;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Currencies;

namespace DRADAFEN
{
    public class MultiplierProduct : IAPProduct
    {
        /// <summary>
        /// Positions within a split SKU: the primary quantity is read from the first token and the
        /// secondary-currency quantity from the third.
        /// </summary>
        public const int SKU_INDEX_QUANTITY = 0;
        public const int SKU_INDEX_MULTIPLIER = 1;
        public const int SKU_SECONDARY_INDEX_QUANTITY = 2;
        public const int SKU_SECONDARY_INDEX_MULTIPLIER = 3;

        public MultiplierProduct(string name = "") : base(name)
        {
            currencyName = CurrencyName.Multiplier;
        }

        public MultiplierProduct(int quantity, string name = ""): base(name)
        {
            currencyName = CurrencyName.Multiplier;
            this.quantity = quantity;
        }

        public override void Consume(PurchaseResult result)
        {
            // Canceled and failed purchases grant nothing. notValid and skippedFlow are credited
            // the same as success, and any other result grants nothing.
            if (result == PurchaseResult.canceled || result == PurchaseResult.failed)
            {
                return;
            }

            switch (result)
            {
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                case PurchaseResult.success:
                    AddMultiplier();
                    break;
            }
        }

        private void AddMultiplier()
        {
            EventBus.Instance.Publish(new UpdateCurrencyByName(CurrencyName.Multiplier, quantity, CurrencyUpdateSource.Shop));
        }

        public static bool TryParseValues(string[] skuTokens, out int quantity, bool asSecondaryCurrency = false)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                quantity = -1;
                return false;
            }

            try
            {
                // -1 means "not found". If the array is shorter than the chosen index, quantity
                // stays -1 and the method returns false. For example, tokens {"5","2"} give 5 as
                // the primary quantity but false for secondary. A parsed value of -1 also counts
                // as failure.
                quantity = -1;

                var index = SKU_INDEX_QUANTITY;
                if (asSecondaryCurrency)
                {
                    index = SKU_SECONDARY_INDEX_QUANTITY;
                }

                var i = 0;
                foreach (var token in skuTokens)
                {
                    if (i == index)
                    {
                        quantity = int.Parse(token);
                    }
                    ++i;
                }

                if (quantity != -1)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // int.Parse throws on non-numeric tokens, so the parse is logged and reported as
                // failed.
                Logger.Warn("Could not parse MultiplierProduct! " + e.Message);
                quantity = -1;
                return false;
            }
        }

        public static bool TryParse(string sku, string[] skuTokens, out MultiplierProduct product, bool asSecondaryCurrency = false)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            product = new MultiplierProduct(sku);
            // The parsed value goes straight into the new product's quantity field. On failure the
            // partly built product is discarded and null is returned.
            if (TryParseValues(skuTokens, out product.quantity, asSecondaryCurrency))
            {
                return true;
            }

            product = null;
            return false;
        }
    }
}
