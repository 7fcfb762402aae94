/*
 * Filters currency packages by split-test group. Each split-test resource name has a current group
 * value, and a package is offered only if its SKU appears in the SKU list for one of those current
 * values. Group values arrive through two event-bus listeners registered at construction: one for
 * split-test data updates and one for the sticky split-test manager provider. Both pass their data
 * to UpdateResource. GetValidPackages reads currentResourceValues and skusPerResourceValue on
 * every call, so a change in group takes effect on the next query.
 */
using System.Collections.Generic;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.SplitTests;

namespace DRADAFEN
{
    public abstract class SplittestPackagesBase : DefaultCurrencyPackagesBase
    {
        /// <summary>
        /// Plain holder that pairs a shop type and a paying status with a package.
        /// </summary>
        protected class UpsaleCondition
        {
            public ShopType shopType;
            public PayingStatus payingStatus;
            public CurrencyPackage package;

            public UpsaleCondition(ShopType shopType, PayingStatus payingStatus,
                CurrencyPackage package)
            {
                this.shopType = shopType;
                this.payingStatus = payingStatus;
                this.package = package;
            }
        }

        /// <summary>
        /// Maps each split-test resource name to its current group value. UpdateResource only
        /// refreshes keys already present here, so the names must be added beforehand.
        /// </summary>
        protected Dictionary<string, string> currentResourceValues = new Dictionary<string, string>();
        /// <summary>
        /// Maps a resource name, then a group value, to the SKUs offered in that group.
        /// GetValidPackages indexes the outer map directly, so every name in currentResourceValues
        /// needs an entry here.
        /// </summary>
        protected Dictionary<string, Dictionary<string, List<string>>> skusPerResourceValue = new Dictionary<string, Dictionary<string, List<string>>>();

        public SplittestPackagesBase() : base()
        {
            AddListeners();
        }

        protected virtual void AddListeners()
        {
            EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, AtSplitTestUpdate);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this,
                AtSplitTestManager);
        }

        /// <summary>
        /// Checks shop type, paying status, offer type, split-test group and then the package's own
        /// IsValid, in that order. A package is dropped at the first check it fails. With no
        /// current resource values nothing passes, and the list is empty.
        /// </summary>
        public override ICollection<CurrencyPackage> GetValidPackages(ShopType type, PayingStatus target,
            OfferType offer)
        {
            var validPackages = new List<CurrencyPackage>();

            foreach (var package in packageDict.Values)
            {
                //not valid for specified shop type
                if (!package.GetShopType().Contains(type))
                {
                    continue;
                }

                //not valid for specified user paying habits
                if (!UserMatchShop(target, package.GetTargetUser(type), type))
                {
                    continue;
                }

                //not valid offer type
                if (offer != OfferType.any && package.GetOfferType() != offer)
                {
                    continue;
                }

                if (currentResourceValues == null || currentResourceValues.Count == 0)
                {
                    continue;
                }

                var hasValidSplit = false;

                // The package qualifies if any one resource's current group lists its SKU. For
                // example, with values {A: "g2", B: ""}, B is skipped and only A's "g2" list is
                // searched.
                foreach (var resource in currentResourceValues)
                {
                    var splitTestResourceName = resource.Key;
                    var splitTestResourceValue = resource.Value;

                    var hasReceivedValue = !string.IsNullOrEmpty(splitTestResourceValue);
                    if(!hasReceivedValue)
                    {
                        continue;
                    }

                    // A group value that has no SKU list is skipped like a missing value, not
                    // treated as an error.
                    var skuListExists = skusPerResourceValue[splitTestResourceName].ContainsKey(splitTestResourceValue);
                    if(!skuListExists)
                    {
                        continue;
                    }

                    var containsSku = DoesContainSku(splitTestResourceName,
                        splitTestResourceValue, package);

                    if (containsSku)
                    {
                        hasValidSplit = true;
                        break;
                    }
                }

                if(!hasValidSplit)
                {
                    continue;
                }

                if (package.IsValid())
                {
                    validPackages.Add(package);
                }
            }

            return validPackages;
        }

        /// <summary>
        /// Compares the package SKU for exact string equality with each SKU listed for this name
        /// and value. The caller has already checked that both keys exist.
        /// </summary>
        private bool DoesContainSku(string splitTestResourceName, string splitTestResourceValue, CurrencyPackage package)
        {
            var skusForValues = skusPerResourceValue[splitTestResourceName][splitTestResourceValue];

            foreach (var sku in skusForValues)
            {
                var moddedSku = string.Empty;
                if(sku + moddedSku == package.GetSku())
                {
                    return true;
                }
            }

            return false;
        }

        protected void AtSplitTestUpdate(SplitTestChannel.SplitTestDataUpdate ev)
        {
            UpdateResource(ev.data);
        }

        protected void AtSplitTestManager(StickyChannel.ProviderRequestAsync<SplitTestsManager> ev)
        {
            // A manager that has no data yet leaves the current values untouched.
            if (!ev.instance.HasData())
            {
                return;
            }

            UpdateResource(ev.instance.GetCurrentData());
        }

        /// <summary>
        /// Refreshes the tracked values from server data. A name keeps its old value when the
        /// server returns null or empty for it, and names not already tracked are ignored.
        /// </summary>
        protected void UpdateResource(SplitTestServerData res)
        {
            // Changes are gathered first because assigning into currentResourceValues while
            // enumerating its Keys would invalidate the enumerator.
            var updatedValuesMap = new Dictionary<string, string>();

            foreach (var resourceName in currentResourceValues.Keys)
            {
                var newResourceValue = res.GetValueFor(resourceName, null).AsString;

                if (!string.IsNullOrEmpty(newResourceValue) && currentResourceValues[resourceName] != newResourceValue)
                {
                    updatedValuesMap.Add(resourceName, newResourceValue);
                }
            }

            foreach (var updatedValue in updatedValuesMap.Keys)
            {
                currentResourceValues[updatedValue] = updatedValuesMap[updatedValue];
                Logger.Info("Received " + currentResourceValues[updatedValue] + " package group for "
                            + updatedValue);
            }
        }
    }
}
