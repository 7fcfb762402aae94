using System.Collections.Generic;
using Magic = Jalbelio.Currencies.Currency.Magic;

namespace DRADAFEN
{
    /// <summary>
    /// The welcome package: one magic offer of the welcome shop, valid while the
    /// WelcomePackageManager allows it (WelcomeMagicPackage).
    /// </summary>
    public class WelcomeMagicPackages : DefaultCurrencyPackagesBase
    {
        private static WelcomeMagicPackages _instance;

        public WelcomeMagicPackages()
        {
            AddPackage<Magic>(new MagicWelcomePackageFactory(), "15_magic_2_welcome", PayingStatusHelper.any, OfferType.none,
                new List<ShopType> { ShopType.welcomeShop });
        }

        public new static WelcomeMagicPackages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WelcomeMagicPackages();
                }
                return _instance;
            }
        }
    }
}
