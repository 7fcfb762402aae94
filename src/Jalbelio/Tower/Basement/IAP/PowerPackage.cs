/*
 * Defines the basement power refill package and the product it sells. ParseSku reads the integer
 * value from the SKU, stores it as priceSku and builds one PowerProduct that carries it. IsValid
 * ties the offer to the basement event being active. When the purchase is consumed, PowerProduct
 * fills the battery in BasementPlayerStorage and records the package value.
 */
using Jalbelio.Currencies;
using System.Collections.Generic;

namespace Jalbelio.Tower.Basement.IAP
{
    /// <summary>
    /// A basement power refill ("refill_power_N"): N is the package value at SKU index 2.
    /// </summary>
    public class PowerPackage : DRADAFEN.CurrencyPackage
    {
        private const int SKU_INDEX_VALUE = 2;
        private const char SKU_SEPARATOR = '_';

        public PowerPackage(string sku, List<DRADAFEN.PayingStatus> target,
            DRADAFEN.OfferType type, List<DRADAFEN.ShopType> list, bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
            : base(sku, target, type, list, isFree, tags)
        {
            currencyType = CurrencyName.Power;
        }

        public PowerPackage(string sku, Dictionary<DRADAFEN.ShopType, List<DRADAFEN.PayingStatus>> target,
            DRADAFEN.OfferType type, bool isFree = false, IEnumerable<DRADAFEN.CurrencyPackage.TagType> tags = null)
            : base(sku, target, type, isFree, tags)
        {
            currencyType = CurrencyName.Power;
        }

        public override void ParseSku()
        {
            if (string.IsNullOrEmpty(sku))
            {
                return;
            }

            // Example: "refill_power_5" splits into three tokens, so tokens[2] is "5" and value is
            // 5. With fewer than three tokens, priceSku is left as it was and the product still
            // gets value 0.
            var tokens = sku.Split(SKU_SEPARATOR);
            int value = 0;
            if (tokens.Length > SKU_INDEX_VALUE)
            {
                // If the token is not a number, value ends as 0, because TryParse writes 0 on
                // failure.
                int.TryParse(tokens[SKU_INDEX_VALUE], out value);
                priceSku = value;
            }

            // The product list is replaced, not appended to, so calling ParseSku again still
            // yields exactly one product.
            products = new List<DRADAFEN.IAPProduct>();
            products.Add(new PowerProduct(sku, value));
        }

        /// <summary>
        /// A refill is offered only while the basement event is on.
        /// </summary>
        public override bool IsValid()
        {
            return BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive();
        }

        public override string ToString() => $"[PowerPackage: sku={sku}]";
    }

    /// <summary>
    /// The bought refill: the battery is charged full and the package value is remembered.
    /// </summary>
    public class PowerProduct : DRADAFEN.IAPProduct
    {
        private int packageValue;

        public PowerProduct(string name, int packageValue)
            : base(name)
        {
            currencyName = CurrencyName.Power;
            quantity = 1;
            this.packageValue = packageValue;
        }

        public override void Consume(DRADAFEN.PurchaseResult result)
        {
            // Canceled and failed purchases grant nothing. Every other result charges the battery.
            if (result == DRADAFEN.PurchaseResult.canceled || result == DRADAFEN.PurchaseResult.failed)
            {
                return;
            }

            BasementPlayerStorage storage = BasementPlayerStorage.Instance;
            // With no storage instance the purchase is consumed without any effect.
            if (storage != null)
            {
                // The battery is filled to its maximum whatever the package value is; here the
                // value is only recorded.
                storage.healthPoints = storage.maxHealthPoints;
                storage.lastPurchasedPowerPackageValue = packageValue;
            }
        }
    }
}
