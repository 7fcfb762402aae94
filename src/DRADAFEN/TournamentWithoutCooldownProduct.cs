/*
 * Grants tournament-without-cooldown currency and builds such products from SKU tokens. TryParse
 * names the product after the SKU and reads its quantity from token 0 via TryParseValues. Consume
 * publishes that quantity for success, notValid and skippedFlow. Unlike the shop-sourced products,
 * the update is tagged CurrencyUpdateSource.Reward.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace DRADAFEN
{
    public class TournamentWithoutCooldownProduct : IAPProduct
    {
        /// <summary>
        /// Token 0 is the count and token 1 is skipped.
        /// </summary>
        public const int SKU_INDEX_QUANTITY = 0;
        public const int SKU_INDEX_TOURNAMENT = 1;

        public TournamentWithoutCooldownProduct(string name = "") : base(name)
        {
            currencyName = CurrencyName.TournamentWithoutCooldown;
        }

        public TournamentWithoutCooldownProduct(int quantity, string name = "") : base(name)
        {
            currencyName = CurrencyName.TournamentWithoutCooldown;
            this.quantity = quantity;
        }

        public override void Consume(PurchaseResult result)
        {
            if (result == PurchaseResult.canceled
                || result == PurchaseResult.failed) return;

            // Other result values fall through with no grant.
            switch (result)
            {
                //if purchase is not valid give tournament currency for free
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                    AddTournamentCurrency();
                    break;

                case PurchaseResult.success:
                    AddTournamentCurrency();
                    break;
            }
        }

        private void AddTournamentCurrency()
        {
            // Uses the Reward source rather than Shop, and each granting Consume call publishes
            // again.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(quantity, CurrencyUpdateSource.Reward));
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
                    // Example: {"3","x"} gives quantity 3 and returns true. A token 0 of "abc"
                    // throws FormatException, which is caught below.
                    switch (counter)
                    {
                        case TournamentWithoutCooldownProduct.SKU_INDEX_QUANTITY:
                            quantity = System.Int32.Parse(sku_token);
                            break;
                        case TournamentWithoutCooldownProduct.SKU_INDEX_TOURNAMENT:
                            break;
                    }

                    counter++;
                }

                // -1 is the not-found marker, so a parsed -1 also fails.
                if (quantity != -1)
                {
                    return true;
                }

            }
            catch (System.Exception e)
            {
                // Any exception from parsing ends here with quantity reset to -1.
                Logger.Warn("Could not parse TournamentProduct! " + e.Message);
                quantity = -1;
                return false;
            }

            return false;

        }

        public static bool TryParse(string sku, string[] skuTokens, out TournamentWithoutCooldownProduct product)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            // The product is created before parsing so its quantity field is the out target; null
            // is returned on failure.
            product = new TournamentWithoutCooldownProduct(sku);

            if (TryParseValues(skuTokens, out product.quantity))
            {
                return true;
            }

            product = null;
            return false;
        }
    }
}
