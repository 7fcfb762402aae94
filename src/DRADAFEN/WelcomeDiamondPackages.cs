/*
 * Holds the single offer of the welcome diamond shop, made with a fresh diamond factory on the
 * first read of Instance and open to any paying status.
 */
using System.Collections.Generic;
using Diamonds = Jalbelio.Currencies.Currency.Diamonds;

namespace DRADAFEN
{
    /// <summary>
    /// The one offer of the welcome diamond shop.
    /// </summary>
    public class WelcomeDiamondPackages : DefaultCurrencyPackagesBase
    {
        private static WelcomeDiamondPackages _instance;

        public WelcomeDiamondPackages()
        {
            AddPackage<Diamonds>(new DiamondPackageFactory(), "100_diamonds_1", PayingStatusHelper.any, OfferType.none,
                new List<ShopType> { ShopType.welcomeDiamondsShop });
        }

        /// <summary>
        /// new hides the base class's Instance; reading it through this class builds the package
        /// list once.
        /// </summary>
        public new static WelcomeDiamondPackages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WelcomeDiamondPackages();
                }
                return _instance;
            }
        }
    }
}
