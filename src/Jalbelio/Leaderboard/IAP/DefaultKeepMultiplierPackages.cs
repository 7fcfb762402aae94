/*
 * Builds a fixed catalogue of three keep-multiplier packages, each tied to one paying status and
 * shown in the keep-multiplier shop, and shares it through a lazily created instance. A user
 * matches a package only when their paying status is in that package's list.
 */
using System.Collections.Generic;

using Jalbelio.Currencies;

namespace Jalbelio.Leaderboard.IAP
{
    public class DefaultKeepMultiplierPackages : DRADAFEN.DefaultCurrencyPackagesBase
    {
        static DefaultKeepMultiplierPackages _instance;

        public DefaultKeepMultiplierPackages()
        {
            // All three packages are built by this one factory.
            var factory = new KeepMultiplierPackageFactory();

            // Paying status picks the package size: nonPayer gets keep_multiplier_3, regular gets
            // 5, and dolphin gets 10.
            this.AddPackage<Currency.KeepMultiplier>(factory, "keep_multiplier_3", new List<DRADAFEN.PayingStatus> { DRADAFEN.PayingStatus.nonPayer },
                DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType> { DRADAFEN.ShopType.keepMultiplierShop }, false, null, true);
            this.AddPackage<Currency.KeepMultiplier>(factory, "keep_multiplier_5", new List<DRADAFEN.PayingStatus> { DRADAFEN.PayingStatus.regular },
                DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType> { DRADAFEN.ShopType.keepMultiplierShop }, false, null, true);
            this.AddPackage<Currency.KeepMultiplier>(factory, "keep_multiplier_10", new List<DRADAFEN.PayingStatus> { DRADAFEN.PayingStatus.dolphin },
                DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType> { DRADAFEN.ShopType.keepMultiplierShop }, false, null, true);
        }

        public static DefaultKeepMultiplierPackages Instance { 
            get
            {
                // The instance is built on the first read and then reused.
                if(_instance == null)
                {
                    _instance = new DefaultKeepMultiplierPackages();
                }
                return _instance;
            } 
        }

        protected override bool UserMatchShop(DRADAFEN.PayingStatus uStatus, List<DRADAFEN.PayingStatus> other, DRADAFEN.ShopType tShop)
        {
            // The shop type is ignored, so a regular user matches only the keep_multiplier_5 list.
            return other.Contains(uStatus);
        }
    }
}
