using System.Collections.Generic;
using UnityEngine;

/************************************************************************************
 *  Generic CurrencyAssets. This is intended to be overridden on a per-project basis and
 *  should create the IProviders which read the configuration data for their target platform.
 ***********************************************************************************/
namespace DRADAFEN {
	public class CurrencyAssets : Jalbelio.Base.BelriLin, IProductProvider {
		public CurrencyAssets() {

		}

		/// <summary>
		/// Gets the instance.
		/// This is a workaround for overriding a static with polymorphism.
		/// </summary>
		/// <value>The instance.</value>
		private static CurrencyAssets _instance;
		public static CurrencyAssets Instance {
			get {
				if (_instance == null) {
					// The base type's accessor always builds the Unity IAP subclass on first use,
					// so callers get that override through CurrencyAssets.Instance.
					_instance = new DRADAFEN.UnityIAP.UnityIAPCurrencyAssets();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Never assigned here; a subclass must fill it before any query, since every method below
		/// iterates it.
		/// </summary>
		protected List<IProductProvider> productProviders;

		#region IProductProvider Members

		/// <summary>
		/// Gets the packages.
		/// </summary>
		/// <returns>The packages.</returns>
		/// <param name="type">Type.</param>
		/// <param name="target">Target.</param>
		/// <param name="offer">Offer.</param>
		public ICollection<CurrencyPackage> GetPackages(ShopType type, PayingStatus target, OfferType offer) {
			// Results are concatenated in provider order; a package returned by two providers
			// appears twice.
			List<CurrencyPackage> packages = new List<CurrencyPackage> ();
			foreach (IProductProvider productProvider in this.productProviders) {
				packages.AddRange (productProvider.GetPackages (type, target, offer));
			}

			return packages;
		}

		/// <summary>
		/// Gets the valid packages.
		/// </summary>
		/// <returns>The valid packages.</returns>
		/// <param name="type">Type.</param>
		/// <param name="target">Target.</param>
		/// <param name="offer">Offer.</param>
		public ICollection<CurrencyPackage> GetValidPackages(ShopType type, PayingStatus target, OfferType offer) {
			List<CurrencyPackage> packages = new List<CurrencyPackage> ();
			foreach (IProductProvider productProvider in this.productProviders) {
				packages.AddRange (productProvider.GetValidPackages (type, target, offer));
			}

			return packages;
		}

		/// <summary>
		/// Gets all packages.
		/// </summary>
		/// <returns>The all packages.</returns>
		public ICollection<CurrencyPackage> GetAllPackages() {
			List<CurrencyPackage> packages = new List<CurrencyPackage> ();
			foreach (IProductProvider productProvider in this.productProviders) {
				packages.AddRange (productProvider.GetAllPackages ());
			}

			return packages;
		}

		/// <summary>
		/// Gets the package for SKU.
		/// </summary>
		public CurrencyPackage GetPackage(string sku, bool addIosSuffix=false) {
			CurrencyPackage package = null;
			// Providers are asked in list order and the first non-null match wins, so later
			// providers are never consulted for a SKU an earlier one knows. Returns null when no
			// provider matches.
			foreach (IProductProvider productProvider in this.productProviders) {
				package = productProvider.GetPackage (sku, addIosSuffix);
				if (package != null) {
					break;
				}
			}

			return package;
		}

		/// <summary>
		/// Gets the upsale package.
		/// </summary>
		/// <returns>The upsale package.</returns>
		/// <param name="currencyPackage">Currency package.</param>
		/// <param name="shopType">Shop type.</param>
		/// <param name="payingStatus">Paying status.</param>
		public CurrencyPackage GetUpsalePackage(CurrencyPackage currencyPackage, ShopType shopType, PayingStatus payingStatus) {
			CurrencyPackage upsalePackage = null;
			List<CurrencyPackage> packages = new List<CurrencyPackage> ();
			foreach (IProductProvider productProvider in this.productProviders) {
				upsalePackage = productProvider.GetUpsalePackage (currencyPackage, shopType, payingStatus);

				if (upsalePackage != null) {
					packages.Add (upsalePackage);
				}
			}

			if (packages.Count == 0) {
				return null;
			}

			// Two or more providers offering an upsell is treated as a configuration error rather
			// than settled by provider order, so each package must have at most one upsell across
			// all providers.
			if (packages.Count > 1) {
				throw new UnityException ("Found multiple upsale packages for " + currencyPackage.GetSku ());
			} else {
				upsalePackage = packages [0];
			}

			return upsalePackage;
		}

		#endregion
	}
}
