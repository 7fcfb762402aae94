/*
 * Registers four power refill packages with the base currency package catalogue and exposes one
 * shared instance that is created on first access. Each package is built through the same
 * PowerPackageFactory, placed in the default power shop with no offer type, and flagged as a
 * default product. The 2 and 3 refills are split by paying status, while the 5 and 10 refills use
 * PayingStatusHelper.any.
 */
using System.Collections.Generic;
using Jalbelio.Currencies;

namespace Jalbelio.Tower.Basement.IAP {
  public class DefaultPowerPackages : DRADAFEN.DefaultCurrencyPackagesBase {

    private static DefaultPowerPackages _instance;
    public DefaultPowerPackages() {

      var powerPackageFactory = new PowerPackageFactory();

      // Only nonPayer and regular statuses get this size; dolphin and whale get refill_power_3
      // instead.
      AddPackage<Currency.Power>(powerPackageFactory, "refill_power_2", new List<DRADAFEN.PayingStatus>() {
        DRADAFEN.PayingStatus.nonPayer,
        DRADAFEN.PayingStatus.regular
      }, DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType>() { DRADAFEN.ShopType.defaultPowerShop }, false, isDefaultProduct: true);

      AddPackage<Currency.Power>(powerPackageFactory, "refill_power_3", new List<DRADAFEN.PayingStatus>() {
        DRADAFEN.PayingStatus.dolphin,
        DRADAFEN.PayingStatus.whale
      }, DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType>() { DRADAFEN.ShopType.defaultPowerShop }, false, isDefaultProduct: true);

      AddPackage<Currency.Power>(powerPackageFactory, "refill_power_5", DRADAFEN.PayingStatusHelper.any,
          DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType>() { DRADAFEN.ShopType.defaultPowerShop }, false, isDefaultProduct: true);

      AddPackage<Currency.Power>(powerPackageFactory, "refill_power_10", DRADAFEN.PayingStatusHelper.any,
          DRADAFEN.OfferType.none, new List<DRADAFEN.ShopType>() { DRADAFEN.ShopType.defaultPowerShop }, false, isDefaultProduct: true);
    }

    public static DefaultPowerPackages Instance
    {
        get
        {
            // The packages are registered on the first read of Instance, and later reads return
            // that same object.
            if (_instance == null) {
                _instance = new DefaultPowerPackages();
            }
            return _instance;
        }
    }

  }

}
