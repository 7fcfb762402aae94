/*
 * Stores currency packages in one dictionary keyed by sku and filters them for shop queries. The
 * AddPackage overloads build a package through a PackageFactory, adding the iOS suffix to default
 * products on iPhone, and skip any sku already present, so the first package stored for a sku
 * wins. GetPackages and GetValidPackages scan every package with Matches, which needs the shop
 * type, the user's paying status for that shop and the offer type to fit; GetValidPackages also
 * asks the package whether it is valid.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace DRADAFEN
{
    /// <summary>
    /// Base of the package lists (IProductProvider): holds the packages by sku and answers the
    /// shop queries by shop type, paying status and offer type.
    /// </summary>
    public abstract class DefaultCurrencyPackagesBase : BelriLin, IProductProvider
    {
        /// <summary>
        /// Store ids of the default products carry this suffix on iOS.
        /// </summary>
        public const string IOS_SKU_SUFFIX = "_ios";

        /// <summary>
        /// Keys are the platform sku, so iOS default products are stored with the "_ios" suffix and
        /// must be looked up with addIosSuffix set.
        /// </summary>
        protected Dictionary<string, CurrencyPackage> packageDict = new Dictionary<string, CurrencyPackage>();

        /// <summary>
        /// For example "gems_1" with addIosSuffix on an iPhone gives "gems_1_ios"; on other
        /// platforms, or without the flag, the sku is returned unchanged.
        /// </summary>
        protected static string GetPlatformSku(string sku, bool addIosSuffix)
        {
            if (addIosSuffix && Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return sku + IOS_SKU_SUFFIX;
            }
            return sku;
        }

        public void AddPackage(CurrencyPackage package)
        {
            // A duplicate sku is ignored, keeping the package added first.
            if (!packageDict.ContainsKey(package.GetSku()))
            {
                packageDict.Add(package.GetSku(), package);
            }
        }

        public void AddPackage<T>(PackageFactory<T> factory, string sku, List<PayingStatus> target, OfferType type,
            List<ShopType> shopTypeList, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null,
            bool isDefaultProduct = false) where T : Jalbelio.Currencies.Currency
        {
            sku = GetPlatformSku(sku, isDefaultProduct);
            // Checked before the factory call so no package is built for a sku that is already
            // stored.
            if (!packageDict.ContainsKey(sku))
            {
                AddPackage(factory.GetPackage(sku, target, type, shopTypeList, isFree, tags));
            }
        }

        public void AddPackage<T>(PackageFactory<T> factory, string sku, PayingStatus target, OfferType type,
            List<ShopType> shopTypeList, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null,
            bool isDefaultProduct = false) where T : Jalbelio.Currencies.Currency
        {
            AddPackage(factory, sku, new List<PayingStatus> { target }, type, shopTypeList, isFree, tags, isDefaultProduct);
        }

        public void AddPackage<T>(PackageFactory<T> factory, string sku, PayingStatus target, OfferType type,
            List<ShopType> shopTypeList, bool isFree, CurrencyPackage.TagType tag) where T : Jalbelio.Currencies.Currency
        {
            // This overload passes no isDefaultProduct, so the sku never gets the iOS suffix.
            AddPackage(factory, sku, new List<PayingStatus> { target }, type, shopTypeList, isFree, new List<CurrencyPackage.TagType> { tag });
        }

        public void AddPackage<T>(PackageFactory<T> factory, string sku, Dictionary<ShopType, List<PayingStatus>> target,
            OfferType type, bool isFree = false, IEnumerable<CurrencyPackage.TagType> tags = null,
            bool isDefaultProduct = false) where T : Jalbelio.Currencies.Currency
        {
            sku = GetPlatformSku(sku, isDefaultProduct);
            if (!packageDict.ContainsKey(sku))
            {
                AddPackage(factory.GetPackage(sku, target, type, isFree, tags));
            }
        }

        public virtual CurrencyPackage GetPackage(string sku, bool addIosSuffix = false)
        {
            CurrencyPackage package;
            // An unknown sku leaves package null, which is returned.
            packageDict.TryGetValue(GetPlatformSku(sku, addIosSuffix), out package);
            return package;
        }

        public virtual ICollection<CurrencyPackage> GetPackages(ShopType type, PayingStatus target, OfferType offer)
        {
            var packages = new List<CurrencyPackage>();
            // Returns a new list on each call, in the dictionary's enumeration order; the list is
            // empty when nothing matches.
            foreach (var package in packageDict.Values)
            {
                if (Matches(package, type, target, offer))
                {
                    packages.Add(package);
                }
            }
            return packages;
        }

        public ICollection<CurrencyPackage> GetAllPackages()
        {
            // A copy of the values, so callers can change the list without touching the
            // dictionary.
            return new List<CurrencyPackage>(packageDict.Values);
        }

        public virtual ICollection<CurrencyPackage> GetValidPackages(ShopType type, PayingStatus target, OfferType offer)
        {
            var packages = new List<CurrencyPackage>();
            foreach (var package in packageDict.Values)
            {
                if (Matches(package, type, target, offer) && package.IsValid())
                {
                    packages.Add(package);
                }
            }
            return packages;
        }

        public virtual CurrencyPackage GetUpsalePackage(CurrencyPackage currencyPackage, ShopType shopType, PayingStatus payingStatus)
        {
            // The base list has no upsale package.
            return null;
        }

        private bool Matches(CurrencyPackage package, ShopType type, PayingStatus target, OfferType offer)
        {
            // Target users are read per shop type; OfferType.any accepts every offer type.
            return package.GetShopType().Contains(type)
                && UserMatchShop(target, package.GetTargetUser(type), type)
                && (offer == OfferType.any || package.GetOfferType() == offer);
        }

        /// <summary>
        /// A package listed for the user's paying status matches. The default lists target
        /// non-payers and dolphins, so a regular player falls back to the non-payer offers and a
        /// whale to the dolphin offers when a package does not list them.
        /// </summary>
        protected virtual bool UserMatchShop(PayingStatus uStatus, List<PayingStatus> other, ShopType tShop)
        {
            if (other == null)
            {
                return false;
            }
            if (other.Contains(uStatus))
            {
                return true;
            }
            // For example a regular user matches a package listing only nonPayer and a whale one
            // listing only dolphin, while a dolphin user with only nonPayer listed does not match.
            switch (uStatus)
            {
                case PayingStatus.regular:
                    return other.Contains(PayingStatus.nonPayer);
                case PayingStatus.whale:
                    return other.Contains(PayingStatus.dolphin);
                default:
                    return false;
            }
        }
    }
}
