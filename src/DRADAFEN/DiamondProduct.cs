/*
 * Grants diamonds for a purchase and builds diamond products from SKU tokens. TryParse creates a
 * product named after the SKU and lets TryParseValues fill its quantity from the first token.
 * Consume later publishes that quantity on the event bus as a Shop-source diamond update. Canceled
 * and failed results grant nothing, while success, notValid and skippedFlow all grant the same
 * amount.
 */
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace DRADAFEN
{
    public class DiamondProduct : IAPProduct
    {
        /// <summary>
        /// Token positions within a split SKU: position 0 carries the quantity, and position 1 is
        /// read past without being used.
        /// </summary>
        public const int SKU_INDEX_QUANTITY = 0;
        public const int SKU_INDEX_DIAMONDS = 1;
        public const int MAKE_DOLPHIN_MINIMUM_DIAMONDS_VALUE = 100;
        
        UserManager userManager;
        
        public DiamondProduct(string name = "")
            : base(name)
        {
            currencyName = CurrencyName.Diamonds;
        }

        public DiamondProduct(int quantity, string name = "")
            : base(name)
        {
            currencyName = CurrencyName.Diamonds;
            this.quantity = quantity;
        }

        public override void Consume(PurchaseResult result)
        {
            if (result == PurchaseResult.canceled || result == PurchaseResult.failed)return;

            // Result values other than the ones listed fall through the switch and grant nothing.
            switch (result)
            {
                //if purchase is not valid give diamonds for free
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                    AddDiamonds();
                    break;

                case PurchaseResult.success:
                    AddDiamonds();
                    break;
            }
        }

        protected void AddDiamonds()
        {
            this.Log("AddDiamonds " + quantity);
            // Publishes quantity as it stands. Nothing here records a grant, so each Consume call
            // with a granting result publishes again.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(quantity, CurrencyUpdateSource.Shop));
        }

        public static bool TryParseValues(string[] skuTokens, out int quantity)
        {
            // Null or empty token arrays fail before the try block, with quantity at -1.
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
                    // Only position 0 is parsed, and extra tokens are counted and ignored. For
                    // {"100","diamonds"}, quantity becomes 100 and the method returns true.
                    switch (counter)
                    {
                        case DiamondProduct.SKU_INDEX_QUANTITY:
                            quantity = System.Int32.Parse(sku_token);
                            break;
                        case DiamondProduct.SKU_INDEX_DIAMONDS:
                            break;
                    }
                    counter++;
                }

                // -1 doubles as the not-found marker, so a first token of "-1" also makes the
                // parse fail; other negative values pass.
                if (quantity != -1)
                {
                    return true;
                }

            }
            catch (System.Exception e)
            {
                // Int32.Parse throws on a non-numeric or out-of-range first token. The warning is
                // logged here and quantity is reset to -1.
                Logger.Warn("Could not parse DiamondProduct! " + e.Message);
                quantity = -1;
                return false;
            }

            return false;

        }

        public static bool TryParse(string sku, string[] skuTokens, out DiamondProduct product)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            // The product is created before parsing so its quantity field can be the out target.
            // On failure it is dropped and null is returned.
            product = new DiamondProduct(sku);

            if (TryParseValues(skuTokens, out product.quantity))
            {
                return true;
            }

            product = null;
            return false;
        }
    }
}
