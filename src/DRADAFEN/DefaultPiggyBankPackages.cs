/*
 * Holds the piggy bank packages, registering four SKUs, each in zeroDiamondsShop,
 * defaultDiamondsShop and leaderboardRewardShop. Unlike the other package classes it builds
 * PiggyBankPackage objects directly rather than through a factory. Its own AddPackage overloads
 * wrap a single paying status in a list, create packageDict on demand and skip any SKU already
 * present. The single instance is created lazily by Instance.
 */
using DRADAFEN;
using System.Collections.Generic;
using UnityEngine;

namespace DRADAFEN
{
    public class DefaultPiggyBankPackages : DefaultCurrencyPackagesBase
    {
        private static DefaultPiggyBankPackages _instance;
        
        public DefaultPiggyBankPackages()
        {
            // None of these pass a tag, so they use the untagged overloads and end in
            // GetPiggyBankPackage with isFree false and a null tag list.
            AddPackage("1_piggybank_2", PayingStatusHelper.any, OfferType.none, new List<ShopType> { ShopType.zeroDiamondsShop, ShopType.defaultDiamondsShop, ShopType.leaderboardRewardShop });
            AddPackage("2_piggybank_5", PayingStatusHelper.any, OfferType.none, new List<ShopType> { ShopType.zeroDiamondsShop, ShopType.defaultDiamondsShop, ShopType.leaderboardRewardShop });
            AddPackage("3_piggybank_10", PayingStatusHelper.any, OfferType.none, new List<ShopType> { ShopType.zeroDiamondsShop, ShopType.defaultDiamondsShop, ShopType.leaderboardRewardShop });
            AddPackage("5_piggybank_20", PayingStatusHelper.any, OfferType.none, new List<ShopType> { ShopType.zeroDiamondsShop, ShopType.defaultDiamondsShop, ShopType.leaderboardRewardShop });
        }

        /// <summary>
        /// Lazily creates and then reuses one instance; `new` hides the base class's Instance, so
        /// callers must name this type to get the piggy bank set.
        /// </summary>
        public new static DefaultPiggyBankPackages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DefaultPiggyBankPackages();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Wraps the single status in a one-element list so both single-status overloads share the
        /// list-based path.
        /// </summary>
        public void AddPackage(string sku, PayingStatus target, OfferType type, List<ShopType> shopTypeList)
        {
            List<PayingStatus> targetList = new List<PayingStatus>();
            targetList.Add(target);
            AddPackage(sku, targetList, type, shopTypeList);
        }

        /// <summary>
        /// packageDict is created when still null so the first insert can succeed. A SKU already
        /// present is kept and the new arguments are dropped: registering "1_piggybank_2" twice
        /// leaves the first package, where a bare Dictionary.Add would throw on the duplicate key.
        /// </summary>
        public void AddPackage(string sku, List<PayingStatus> target, OfferType type, List<ShopType> shopTypeList)
        {
            if (packageDict == null)
            {
                packageDict = new Dictionary<string, CurrencyPackage>();
            }
            if (!packageDict.ContainsKey(sku))
            {
                packageDict.Add(sku, GetPiggyBankPackage(sku, target, type, shopTypeList));
            }
        }

        /// <summary>
        /// Tagged counterpart of the single-status overload above; it wraps the status the same
        /// way.
        /// </summary>
        public void AddPackage(string sku, PayingStatus target, OfferType type, List<ShopType> shopTypeList, bool isFree, CurrencyPackage.TagType tag)
        {
            List<PayingStatus> targetList = new List<PayingStatus>();
            targetList.Add(target);
            AddPackage(sku, targetList, type, shopTypeList, isFree, tag);
        }

        /// <summary>
        /// Same null and duplicate rules as the untagged list overload, but the package is built
        /// with the given isFree flag and a one-tag list.
        /// </summary>
        public void AddPackage(string sku, List<PayingStatus> target, OfferType type, List<ShopType> shopTypeList, bool isFree, CurrencyPackage.TagType tag)
        {
            if (packageDict == null)
            {
                packageDict = new Dictionary<string, CurrencyPackage>();
            }
            if (!packageDict.ContainsKey(sku))
            {
                packageDict.Add(sku, GetPiggyBankPackage(sku, target, type, shopTypeList, isFree, tag));
            }
        }

        /// <summary>
        /// Untagged packages get null as their tag list, not an empty list, so code reading the
        /// tags must handle null.
        /// </summary>
        CurrencyPackage GetPiggyBankPackage(string sku, List<PayingStatus> target, OfferType type,
            List<ShopType> shopTypeList, bool isFree = false)
        {
            PiggyBankPackage package = new PiggyBankPackage(sku, target, type, shopTypeList, isFree, null);
            return package;
        } 
        
        /// <summary>
        /// Wraps the single tag in a new one-element list for each package.
        /// </summary>
        CurrencyPackage GetPiggyBankPackage(string sku, List<PayingStatus> target, OfferType type,
            List<ShopType> shopTypeList, bool isFree, CurrencyPackage.TagType tag)
        {
            PiggyBankPackage package = new PiggyBankPackage(sku, target, type, shopTypeList, isFree, new List<CurrencyPackage.TagType>() {tag});
            return package;
        }
    }
}
