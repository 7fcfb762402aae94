/*
 * Builds the diamond catalogue once, on the first read of Instance. The constructor first adds the
 * daily free and rewarded-ad packages, each only if its module is present and enabled. It then
 * adds six SKU offers listed in both the zero and the default diamond shop. Non-payers and
 * dolphins each get three offers, the second tagged MostPopular and the third BestValue.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Diamonds = Jalbelio.Currencies.Currency.Diamonds;

namespace DRADAFEN
{
    /// <summary>
    /// Default diamond offers of the zero and default diamond shops, with the daily free and the
    /// rewarded-ad packages when their modules are on.
    /// </summary>
    public class DefaultDiamondPackages : DefaultCurrencyPackagesBase
    {
        private static DefaultDiamondPackages _instance;
        private DiamondPackageFactory packageFactory;

        public DefaultDiamondPackages()
        {
            packageFactory = new DiamondPackageFactory();

            // Both free packages are added before the SKU offers; each method checks its own
            // module before adding anything.
            AddDailyFreePackage();
            AddRewardedAdPackage();

            // The same shop list is passed to all six offers below.
            var shops = new List<ShopType> { ShopType.zeroDiamondsShop, ShopType.defaultDiamondsShop };
            AddPackage<Diamonds>(packageFactory, "50_diamonds_5", PayingStatus.nonPayer, OfferType.none, shops);
            AddPackage<Diamonds>(packageFactory, "110_diamonds_10", PayingStatus.nonPayer, OfferType.none, shops, false, CurrencyPackage.TagType.MostPopular);
            AddPackage<Diamonds>(packageFactory, "600_diamonds_40", PayingStatus.nonPayer, OfferType.none, shops, false, CurrencyPackage.TagType.BestValue);

            AddPackage<Diamonds>(packageFactory, "230_diamonds_20", PayingStatus.dolphin, OfferType.none, shops);
            AddPackage<Diamonds>(packageFactory, "480_diamonds_40", PayingStatus.dolphin, OfferType.none, shops, false, CurrencyPackage.TagType.MostPopular);
            AddPackage<Diamonds>(packageFactory, "1250_diamonds_95", PayingStatus.dolphin, OfferType.none, shops, false, CurrencyPackage.TagType.BestValue);
        }

        /// <summary>
        /// Built lazily on first read; new hides the base class's Instance, so the class named in
        /// the call decides which instance is returned.
        /// </summary>
        public new static DefaultDiamondPackages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DefaultDiamondPackages();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The daily free package reads its quantity from the DiamondsManager that
        /// DiamondsMHModule publishes at start.
        /// </summary>
        public void AddDailyFreePackage()
        {
            DiamondsMHModule module = BelriLin.GetMHModule<DiamondsMHModule>();
            // A missing module, a disabled one or an inactive free-daily feature each leave the
            // daily free package out.
            if (module == null || !module.enabled.AsBool || !module.IsFreeDailyActive()) return;
            AddPackage(new DailyFreeDiamondPackage(PayingStatusHelper.any));
        }

        public void AddRewardedAdPackage()
        {
            RewardedAdMHModule module = BelriLin.GetMHModule<RewardedAdMHModule>();
            // A missing or disabled module leaves the rewarded-ad package out.
            if (module == null || !module.enabled.AsBool) return;
            AddPackage(new RewardedAdDiamondPackage(PayingStatusHelper.any));
        }
    }
}
