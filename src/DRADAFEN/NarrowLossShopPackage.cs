/*
 * Lazily creates one shared instance whose constructor registers a single magic package for the
 * narrow-loss shop in the inherited package dictionary.
 */
using System.Collections.Generic;

namespace DRADAFEN
{
	public class NarrowLossShopPackage : DefaultCurrencyPackagesBase
	{
		private static NarrowLossShopPackage _instance;

		public static NarrowLossShopPackage Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new NarrowLossShopPackage();
				}
				return _instance;
			}
		}

		public NarrowLossShopPackage()
		{
			// The inherited dictionary may already exist, so it is created only when null.
			if (packageDict == null)
			{
				packageDict = new Dictionary<string, CurrencyPackage>();
			}
			string text = "1_magic_2_extratime_2";
			List<PayingStatus> any = PayingStatusHelper.any;
			OfferType none = OfferType.none;
			List<ShopType> list = new List<ShopType> { ShopType.narrowLoss };
			// Dictionary.Add throws on a duplicate key, so constructing again leaves the existing
			// entry in place.
			if (!packageDict.ContainsKey(text))
			{
				packageDict.Add(text, new MagicPackage(text, any, none, list, false, null));
			}
		}
	}
}
