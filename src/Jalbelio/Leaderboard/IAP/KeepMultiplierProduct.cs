/*
 * Represents the single item granted by a KeepMultiplier purchase, one unit of the KeepMultiplier
 * currency. Consuming it restores the tournament multiplier through the tournament score module,
 * and the code here adds nothing to a balance.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using DRADAFEN;

namespace Jalbelio.Leaderboard.IAP {
    public class KeepMultiplierProduct : DRADAFEN.IAPProduct {
        public KeepMultiplierProduct(string name = "") : base(name) {
            currencyName = CurrencyName.KeepMultiplier;
            quantity = 1;
        }

        /// <summary>
        /// Rejects only a null or empty token array; the tokens are not checked further, and the
        /// product is named by the full SKU.
        /// </summary>
        public static bool TryParse(string sku, string[] skuTokens, out KeepMultiplierProduct product)
        {
            if (skuTokens == null || skuTokens.Length == 0)
            {
                product = null;
                return false;
            }

            product = new KeepMultiplierProduct(sku);
            return true;
        }
        
        /// <summary>
        /// canceled and failed leave the multiplier as it is. notValid, skippedFlow and success all
        /// restore it, and any other result does nothing.
        /// </summary>
        public override void Consume(PurchaseResult result) {
            // Do not proceed with any operation
            if( result == PurchaseResult.canceled || result == PurchaseResult.failed )
                return;

            switch( result ) {
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                    KeepMultiplier();
                    break;

                case PurchaseResult.success:
                    KeepMultiplier();
                    break;
            }
        }

        /// <summary>
        /// Always reaches the score through the module at the time of consumption, so it acts on
        /// whatever tournament score is current then.
        /// </summary>
        private void KeepMultiplier() {
            LeaderboardTournamentScoreMHModule tScoreMHmodule = BelriLin.GetMHModule<LeaderboardTournamentScoreMHModule>();
            LeaderboardTournamentScore tScore = tScoreMHmodule.GetLdbTournamentScore();
            tScore.RestoreMultiplier();
        }
    }
}
