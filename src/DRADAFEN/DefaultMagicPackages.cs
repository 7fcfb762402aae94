/*
 * Builds the set of Magic currency packages. Each SKU is registered through a MagicPackageFactory,
 * together with the paying status it targets, an offer type and the shops it appears in. The
 * constructor runs when the lazily created Instance property first needs it. It adds the daily
 * free package first, but only when that offer's module allows it. Later SKUs can be added through
 * AddXpromoPackage, which reuses the same factory field.
 */
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Currencies;
using System.Collections.Generic;
using UnityEngine;
using Magic = Jalbelio.Currencies.Currency.Magic;

namespace DRADAFEN {
    public class DefaultMagicPackages : DefaultCurrencyPackagesBase {
        private static DefaultMagicPackages _instance;
        /// <summary>
        /// Set at the very start of the constructor because every AddPackage&lt;Magic&gt; call
        /// takes it, including later AddXpromoPackage calls on the existing instance.
        /// </summary>
        private MagicPackageFactory packageFactory;

        public DefaultMagicPackages() {
            packageFactory = new MagicPackageFactory();

            // Daily Free Packages
            AddDailyFreePackage();

            // Welcome Back Packages
            AddPackage<Magic>(packageFactory, "4_magic_1", PayingStatus.nonPayer, OfferType.none, new List<ShopType> { ShopType.welcomeShop });

            AddPackage<Magic>(packageFactory, "4_magic_5", PayingStatus.nonPayer, OfferType.none, new List<ShopType> { ShopType.zeroShop, ShopType.defaultShop });
            // The extra false and tag arguments pick the tagged AddPackage overload; within the
            // nonPayer zeroShop/defaultShop group this SKU carries MostPopular and the next one
            // BestValue.
            AddPackage<Magic>(packageFactory, "10_magic_10", PayingStatus.nonPayer, OfferType.none, new List<ShopType> { ShopType.zeroShop, ShopType.defaultShop }, false, CurrencyPackage.TagType.MostPopular);
            AddPackage<Magic>(packageFactory, "65_magic_40", PayingStatus.nonPayer, OfferType.none, new List<ShopType> { ShopType.zeroShop, ShopType.defaultShop }, false, CurrencyPackage.TagType.BestValue);

            // The dolphin group mirrors the nonPayer group above: three SKUs in zeroShop and
            // defaultShop, the second tagged MostPopular and the third BestValue.
            AddPackage<Magic>(packageFactory, "16_magic_20", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.zeroShop, ShopType.defaultShop });
            AddPackage<Magic>(packageFactory, "40_magic_40", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.zeroShop, ShopType.defaultShop }, false, CurrencyPackage.TagType.MostPopular);
            AddPackage<Magic>(packageFactory, "160_magic_95", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.zeroShop, ShopType.defaultShop }, false, CurrencyPackage.TagType.BestValue);
            
            // Default Packages
            AddPackage<Magic>(packageFactory, "1_magic_2", PayingStatus.nonPayer, OfferType.none, new List<ShopType> { ShopType.defaultShop });
            AddPackage<Magic>(packageFactory, "25_magic_20", PayingStatus.nonPayer, OfferType.none, new List<ShopType> { ShopType.defaultShop });

            AddPackage<Magic>(packageFactory, "5_magic_10", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.defaultShop });
            AddPackage<Magic>(packageFactory, "75_magic_60", PayingStatus.dolphin, OfferType.none, new List<ShopType> { ShopType.defaultShop });

            // Other Offers
            AddPackage<Magic>(packageFactory, "1_magic_2_extratime_2", PayingStatusHelper.any, OfferType.none, new List<ShopType> { ShopType.narrowLoss });
        }

        /// <summary>
        /// Creates the shared instance on first access and returns that same object afterwards;
        /// `new` hides the base class's Instance, so code holding the base type reaches the base
        /// member, not this one.
        /// </summary>
        public new static DefaultMagicPackages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DefaultMagicPackages();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Adds nothing when no MagicMHModule is registered, its enabled flag is false or its free
        /// daily offer is inactive. The check runs when called, so a module that becomes active
        /// later adds no package to an instance already built.
        /// </summary>
        public void AddDailyFreePackage()
        {
            MagicMHModule module = BelriLin.GetMHModule<MagicMHModule>();
            if (module == null || !module.enabled.AsBool || !module.IsFreeDailyActive()) return;
            // Targets PayingStatusHelper.any, the same value the narrowLoss offer uses, instead of
            // one specific paying status.
            DailyFreeMagicPackage package = new DailyFreeMagicPackage(PayingStatusHelper.any);
            AddPackage(package);
        }

        /// <summary>
        /// Registers one more Magic SKU after construction with the same factory; the shop list
        /// lets a single call place the package in several shops.
        /// </summary>
        public void AddXpromoPackage(string sku, PayingStatus payingStatus, OfferType offerType, List<ShopType> shopTypes)
        {
            AddPackage<Magic>(packageFactory, sku, payingStatus, offerType, shopTypes);
        }
    }
}
