/*
 * Grants reshuffles for a purchase and parses reshuffle products from SKU tokens, as either the
 * SKU's main currency or a secondary one. In main mode the quantity comes from token 0. With
 * asSecondaryCurrency it comes from token 2, so one SKU can carry a second currency block after
 * the first. Consume publishes quantity as a Shop-source reshuffle update for success, notValid
 * and skippedFlow, and ignores canceled and failed.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace DRADAFEN
{
    public class ReshuffleProduct : IAPProduct
    {
        /// <summary>
        /// Main block: token 0 is the quantity and token 1 is skipped.
        /// </summary>
        public const int SKU_INDEX_QUANTITY = 0;
        public const int SKU_INDEX_RESHUFFLE = 1;
        /// <summary>
        /// Secondary block: token 2 is the quantity and token 3 is skipped.
        /// </summary>
        public const int SKU_SECONDARY_INDEX_QUANTITY = 2;
        public const int SKU_SECONDARY_INDEX_RESHUFFLE = 3;

        AlraVex.UserManager userManager;

        public ReshuffleProduct(string name = "") : base(name)
        {
            currencyName = CurrencyName.Reshuffle;
        }

        public ReshuffleProduct(int quantity, string name = "") : base(name)
        {
            currencyName = CurrencyName.Reshuffle;
            this.quantity = quantity;
        }

        public override void Consume(PurchaseResult result)
        {
            if (result == PurchaseResult.canceled
                || result == PurchaseResult.failed)return;

            // Other result values fall through and grant nothing.
            switch (result)
            {
                //if purchase is not valid give reshuffles for free
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                    AddReshuffle();
                    break;

                case PurchaseResult.success:
                    AddReshuffle();
                    break;
            }
        }

        protected void AddReshuffle()
        {
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Reshuffle>(quantity, CurrencyUpdateSource.Shop));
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
                quantity = -1;
                int counter = 0;
                foreach (string sku_token in skuTokens)
                {
                    // The mode is fixed for the whole loop. Only the position that matches it is
                    // parsed, so the other block's tokens may be non-numeric.
                    if (!asSecondaryCurrency)
                    {
                        switch (counter)
                        {
                            case ReshuffleProduct.SKU_INDEX_QUANTITY:
                                quantity = System.Int32.Parse(sku_token);
                                break;
                            case ReshuffleProduct.SKU_INDEX_RESHUFFLE:
                                break;
                        }
                    }
                    else
                    {
                        // Example: {"100","x","5","y"} gives 5 with asSecondaryCurrency. Without
                        // it, token 0 is parsed and the result is 100.
                        switch (counter)
                        {
                            case ReshuffleProduct.SKU_SECONDARY_INDEX_QUANTITY:
                                quantity = System.Int32.Parse(sku_token);
                                break;
                            case ReshuffleProduct.SKU_SECONDARY_INDEX_RESHUFFLE:
                                break;
                        }
                    }
                    
                    counter++;
                }

                // -1 means nothing was found. A two-token SKU in secondary mode never reaches
                // token 2 and returns false.
                if (quantity != -1)
                {
                    return true;
                }

            }
            catch (System.Exception e)
            {
                // A non-numeric or overflowing quantity token lands here and resets quantity to
                // -1.
                Logger.Warn("Could not parse ReshuffleProduct! " + e.Message);
                quantity = -1;
                return false;
            }

            return false;

        }

        public static bool TryParse(string sku, string[] skuTokens, out ReshuffleProduct product, bool asSecondaryCurrency = false)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            // The product is made first so quantity is the out target, and the mode flag is passed
            // through unchanged.
            product = new ReshuffleProduct(sku);

            if (TryParseValues(skuTokens, out product.quantity, asSecondaryCurrency))
            {
                return true;
            }

            product = null;
            return false;
        }
    }
}
