/*
 * Registers three reshuffle packages in defaultReshuffleShop, each for a different paying-status
 * group. They are built through a ReshufflePackageFactory that exists only inside the constructor.
 * Instance lazily creates the one shared copy.
 */
using DRADAFEN;
using Jalbelio.Currencies;
using System.Collections.Generic;
using UnityEngine;
using Reshuffle = Jalbelio.Currencies.Currency.Reshuffle;

namespace DRADAFEN {
    public class DefaultReshufflePackages : DefaultCurrencyPackagesBase {
        private static DefaultReshufflePackages _instance;

        public DefaultReshufflePackages() {
            ReshufflePackageFactory factory = new ReshufflePackageFactory();
            // The list overload lets a single SKU serve both nonPayer and regular players; dolphin
            // and whale get separate SKUs below.
            AddPackage<Reshuffle>(factory, "1_reshuffle_2", new List<PayingStatus>{PayingStatus.nonPayer, PayingStatus.regular},
                OfferType.none, new List<ShopType> {ShopType.defaultReshuffleShop});
            AddPackage<Reshuffle>(factory, "2_reshuffle_4", PayingStatus.dolphin, OfferType.none,
                new List<ShopType> {ShopType.defaultReshuffleShop});
            AddPackage<Reshuffle>(factory, "5_reshuffle_10", PayingStatus.whale, OfferType.none,
                new List<ShopType> {ShopType.defaultReshuffleShop});
        }

        /// <summary>
        /// Builds the packages on first access only; `new` hides the base class's Instance member.
        /// </summary>
        public new static DefaultReshufflePackages Instance {
            get {
                if (_instance == null) {
                    _instance = new DefaultReshufflePackages();
                }

                return _instance;
            }
        }
    }
}
