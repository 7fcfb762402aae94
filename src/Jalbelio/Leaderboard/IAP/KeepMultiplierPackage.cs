/*
 * Describes a purchasable package that restores the player's tournament score multiplier. Both
 * constructors fix the currency to KeepMultiplier. ParseSku takes the price from the third
 * underscore-separated SKU token and wraps the whole SKU in one KeepMultiplierProduct. IsValid
 * offers the package only when the current multiplier is no higher than the configured base and
 * the latest multiplier reached the configured minimum for purchase.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using static Jalbelio.Currencies.Currency;
using DRADAFEN;

namespace Jalbelio.Leaderboard.IAP {
    public class KeepMultiplierPackage : CurrencyPackage {
        /// <summary>
        /// Fetched on the first IsValid call and reused on later calls.
        /// </summary>
        private LeaderboardTournamentScore tScore;
        
        public KeepMultiplierPackage(string sku, List<PayingStatus> target, OfferType type, List<ShopType> list, bool isFree = false, IEnumerable<TagType> tags = null) : base(sku, target, type, list, isFree, tags) {
            currencyType = Jalbelio.Currencies.CurrencyName.KeepMultiplier;
        }

        public KeepMultiplierPackage(string sku, Dictionary<ShopType, List<PayingStatus>> target, OfferType type, bool isFree = false, IEnumerable<TagType> tags = null) : base(sku, target, type, isFree, tags) {
            currencyType = Jalbelio.Currencies.CurrencyName.KeepMultiplier;
        }

        /// <summary>
        /// Zero-based token position, so for a SKU such as x_y_4.99_z the price read is 4.99.
        /// </summary>
        private const int SKU_INDEX_PRICE = 2;
        private const char SKU_SEPARATOR = '_';

        /// <summary>
        /// Nothing is parsed for a null or empty SKU, which leaves priceSku and products untouched.
        /// Every token except the price is ignored. float.Parse with the invariant culture expects
        /// a dot decimal and throws on a non-numeric third token.
        /// </summary>
        override public void ParseSku() {
            if(string.IsNullOrEmpty(sku) )
                return;

            string[] tokens = sku.Split(SKU_SEPARATOR);

            int i = 0;
            foreach(string token in tokens) {
                switch(i) {
                    case SKU_INDEX_PRICE:
                        priceSku = float.Parse(token, System.Globalization.CultureInfo.InvariantCulture);
                        break;

                    default:
                        // ignore
                        break;
                }
                i++;
            }

            // The list is replaced on every parse, so parsing again never piles up entries.
            products = new List<IAPProduct>();
            KeepMultiplierProduct product;
            if (KeepMultiplierProduct.TryParse(sku, tokens, out product))
            {
                products.Add(product);
            }
        }
        
        /// <summary>
        /// True when the current multiplier has dropped to at most multiplier_base and the latest
        /// multiplier is at least min_multiplier_for_iap. With base 1 and minimum 3, current 1 with
        /// latest 4 gives true, and current 1 with latest 2 gives false.
        /// </summary>
        public override bool IsValid() {
            LeaderboardTournamentScoreMHModule tournamentMH = BelriLin.GetMHModule<LeaderboardTournamentScoreMHModule>();
            
            if(tScore == null) {
                tScore = tournamentMH.GetLdbTournamentScore();
            }

            return tScore.GetScoreMultiplier() <= tournamentMH.multiplier_base.AsInt && tScore.GetLatestScoreMultiplier() >= tournamentMH.min_multiplier_for_iap.AsInt;
        }

        public override string ToString() {
            return string.Format("[PowerPackage: sku={0}]",  this.sku);
        }
    }
}
