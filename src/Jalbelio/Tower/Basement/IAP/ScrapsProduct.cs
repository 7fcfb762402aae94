/*
 * Represents one Scraps purchase item named after its SKU, with its quantity fixed at one.
 * TryParse succeeds for any non-null, non-empty token array and does not inspect the tokens.
 * Consume ignores canceled and failed purchases and routes not-valid, skipped-flow and successful
 * results to the payout step.
 */
using Jalbelio.Currencies;
using UnityEngine;

namespace Jalbelio.Tower.Basement.IAP
{
    public class ScrapsProduct : DRADAFEN.IAPProduct
    {
        public ScrapsProduct(string name = "")
            : base(name)
        {
            currencyName = CurrencyName.Scraps;
            quantity = 1;
        }

        public static bool TryParse(string sku, string[] skuTokens, out ScrapsProduct product)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }
            product = new ScrapsProduct(sku);
            return true;
        }

        public override void Consume(DRADAFEN.PurchaseResult result)
        {
            if (result == DRADAFEN.PurchaseResult.canceled || result == DRADAFEN.PurchaseResult.failed)
            {
                return;
            }
            // Any other result value reaches no case and pays nothing.
            switch (result)
            {
                case DRADAFEN.PurchaseResult.notValid:
                case DRADAFEN.PurchaseResult.skippedFlow:
                case DRADAFEN.PurchaseResult.success:
                    PayoutScraps();
                    break;
            }
        }

        private void PayoutScraps()
        {
            throw new UnityException("Scraps payout after purchase - not implemented!");
        }
    }
}
