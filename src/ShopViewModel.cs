/*
 * Builds and shows the list of shop package views for a ShopModel, with one pooled prefab instance
 * per package, and reacts to purchases, free-reward claims and piggy bank updates. AttachModel
 * stores the model, registers event listeners and starts a coroutine that spawns a free, piggy
 * bank or regular product view for each package, then applies visibility. allPackagesGO maps every
 * package to its view and freePackagesGO holds only the free ones; the event handlers and
 * SetVisiblePackages read both. Release returns the views to the pool, and OnDestroy also removes
 * listeners and clears both maps.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DRADAFEN;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;

//! Base class for the "Get More Coins" UI
/*!
 * This class handles the display of the store packages.
 */
public class ShopViewModel : LanmeLia, IShopListVM
{
	/// <summary>
	/// Indexed by the position of each regular package among the regular packages, not by its
	/// position in the model's list.
	/// </summary>
	public Sprite[] shopProductImages;
	public Sprite piggyBankImage;

    protected ShopModel model;
    protected PiggyBankMHModule piggyBankModule;
    /// <summary>
    /// Keyed by package, so lookups with packages carried by events succeed only when those
    /// packages compare equal to the stored keys.
    /// </summary>
    private Dictionary<CurrencyPackage, GameObject> allPackagesGO;
    private Dictionary<CurrencyPackage, GameObject> freePackagesGO;
    private CurrencyPackage skuPiggyBankStorePackage;
    private GameObject skuPiggyBankStorePackageGO;
    private CurrencyPackage skuSmallestStorePackage;
    private GameObject skuSmallestStorePackageGO;
    /// <summary>
    /// Set once a purchased free package is seen during a visibility pass. After that, when a piggy
    /// bank module exists, the free view stays hidden and the piggy bank view shows.
    /// </summary>
    private bool dailyFreeAlreadySeenForModelOpen;
    private CurrencyPackage purchasedPackage;
    private Dictionary<IFreePackageType, string> freePrefabs;
    /// <summary>
    /// Only DailyFree and AdsReward have a prefab name; a free package of any other type makes the
    /// lookup in AddDailyFreeViewForPackage throw KeyNotFoundException.
    /// </summary>
    public ShopViewModel()
    {
        Dictionary<IFreePackageType, string> aux = new Dictionary<IFreePackageType, string>();
        aux.Add(IFreePackageType.DailyFree, "DailyFreePrefab");
        aux.Add(IFreePackageType.AdsReward, "AdsFreePrefab");
        this.freePrefabs = aux;
    }

    public virtual void AttachModel(ShopModel model)
    {
        this.model = model;
        // The module is fetched only while the field is still null, so a later AttachModel keeps
        // the module found first.
        if (this.piggyBankModule == null)
        {
            this.piggyBankModule = GetMHModule<PiggyBankMHModule>();
        }
        EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, this.AtPurchaseEnd);
        EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeMagicCooldown>>(this, this.AtDailyFreeClaimed);
        EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeDiamondsCooldown>>(this, this.AtDailyFreeClaimed);
        EventBus.Instance.AddListener<CurrenciesChannel.RewardWasClaimed<Jalbelio.AdsFree.RewardedAdCooldownDiamonds>>(this, this.AtAdsFreeCooldownClaimed);
        EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank>>(this, this.AtUpdatePiggyBank);
        // StartCoroutine runs the body up to its first yield at once, so both maps exist and the
        // first view is built before AttachModel returns.
        StartCoroutine(CreateProductViews());
    }

    protected IEnumerator CreateProductViews()
    {
        this.allPackagesGO = new Dictionary<CurrencyPackage, GameObject>(this.model.GetPackages().Count);
        this.freePackagesGO = new Dictionary<CurrencyPackage, GameObject>(1);
        List<CurrencyPackage> packages = this.model.GetPackages();
        // A missing lowest-price package is only logged; no view then gets the smallest-package
        // visibility rule.
        this.skuSmallestStorePackage = model.GetLowestPricePackage();
        if (this.skuSmallestStorePackage == null)
        {
            Debug.LogError("GetLowestPricePackage is null for " + this.model.ToString());
        }
        else
        {
            this.Log("skuSmallestStorePackage is " + skuSmallestStorePackage.ToString());
        }
        this.skuPiggyBankStorePackage = model.GetPiggyBankPackage();
        // A missing piggy bank package counts as an error only when the piggy bank module is
        // present.
        if (this.skuPiggyBankStorePackage == null && this.piggyBankModule != null)
        {
            Debug.LogError("GetPiggyBankPackage is null for " + this.model.ToString());
        }
        else if (this.skuPiggyBankStorePackage != null)
        {
            this.Log("skuPiggyBankStorePackage is " + this.skuPiggyBankStorePackage.ToString());
        }

        // Counts only regular packages, so free and piggy bank packages consume no product image;
        // with packages free, A, piggy, B, A gets image 0 and B gets image 1.
        int packageSpriteIndex = 0;
        for (int i = 0; i < packages.Count; i++)
        {
            CurrencyPackage package = packages[i];
            if (package.IsFree())
            {
                // The same view goes into both maps, so claim handlers find it among free packages
                // and the visibility logic finds it among all packages.
                this.allPackagesGO[package] = this.freePackagesGO[package] = this.AddDailyFreeViewForPackage(package as IFreePackage, i);
            }
		    else if (skuPiggyBankStorePackage != null && package.GetSku() == skuPiggyBankStorePackage.GetSku())
		    {
		        GameObject tempGo = AddPiggyBankViewForPackage(package, i);
		        allPackagesGO[package] = tempGo;
                skuPiggyBankStorePackageGO = tempGo;
		    }
		    else
		    {                
                GameObject tempGo = AddProductViewForPackage(package, i, packageSpriteIndex);
                allPackagesGO[package] = tempGo;
                if (skuSmallestStorePackage != null && package.GetSku() == skuSmallestStorePackage.GetSku())
                {
                    skuSmallestStorePackageGO = tempGo;
                }
                packageSpriteIndex++;	        
            }
            // Builds one view per frame to spread the spawning over several frames.
            yield return null;
        }
        if (this.skuSmallestStorePackageGO == null)
        {
            Debug.LogError("Cannot find the smallest package GO");
        }
        if (this.skuPiggyBankStorePackageGO == null && this.piggyBankModule != null)
        {
            Debug.LogError("Cannot find the piggy bank package GO");
        }
        // Visibility is applied only after every view exists; until then each view stays inactive
        // as spawned.
        this.RefreshPackageVisiblity();
        yield break;
    }
    protected virtual GameObject AddProductViewForPackage(CurrencyPackage package, int packageIndex, int packageSpriteIndex)
    {
        GameObject someInstance = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("ShopModals", "ShopProductPrefab"));
        someInstance.gameObject.transform.SetParent(this.transform);
        someInstance.name = "ShopProductPrefab " + package.GetSku();
        GameObjectHelper.ResetLocalPositionScaleRotation(someInstance);
        CurrencyPackageVM packageVm = someInstance.GetComponent<CurrencyPackageVM>();
        packageVm.AttachPackage(package);
        int finalProductImageIndex = packageSpriteIndex;
        // For dolphin users with descending order, images are taken from the end: with 5 images,
        // sprite index 0 uses image 4 and index 4 uses image 0.
        if (this.model.orderDescForDolphin && this.model.GetUserPayingStatus() == PayingStatus.dolphin)
        {
            finalProductImageIndex = this.shopProductImages.Length - 1 - packageSpriteIndex;
        }
        // An index outside the array falls back to the last image; with 5 images and sprite index
        // 6 under descending order, the index is -2 and becomes 4.
        if (finalProductImageIndex < 0 || finalProductImageIndex >= this.shopProductImages.Length)
        {
            Debug.LogError("Not enough product images");
            finalProductImageIndex = this.shopProductImages.Length - 1;
        }
        packageVm.SetProductImageSprite(this.shopProductImages[finalProductImageIndex]);
        // The separator is hidden only on the last package in the model's list, whatever kind of
        // view that package gets.
        packageVm.HideSeparatorLine(packageIndex == this.model.GetNumberOfPackages() - 1);
        packageVm.EnableTagOnProduct(package.GetTags());
        // Spawned inactive; SetVisiblePackages later decides whether it shows.
        someInstance.SetActive(false);
        return someInstance;
    }

    //Daily free view
    private GameObject AddDailyFreeViewForPackage(IFreePackage package, int packageIndex)
    {
        string freePrefabName = this.freePrefabs[package.GetFreeType()];
        GameObject someInstance = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("DailyFreeInShop", freePrefabName));
        someInstance.gameObject.transform.SetParent(this.transform);
        someInstance.name = "FreePackage " + package.GetSku();
        GameObjectHelper.ResetLocalPositionScaleRotation(someInstance);
        DailyFreeViewModel freeVm = someInstance.GetComponent<DailyFreeViewModel>();
        freeVm.AttachPackage(package as CurrencyPackage);
        freeVm.HideSeparatorLine(packageIndex == this.model.GetNumberOfPackages() - 1);
        someInstance.SetActive(false);
        return someInstance;
    }

    private GameObject AddPiggyBankViewForPackage(CurrencyPackage package, int packageIndex)
    {
        GameObject someInstance = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("ShopModals", "PiggyBankProductPrefab"));
        someInstance.gameObject.transform.SetParent(this.transform);
        someInstance.name = "PiggyBankProductPrefab " + package.GetSku();
        GameObjectHelper.ResetLocalPositionScaleRotation(someInstance);
        PiggyBankPackageVM packageVm = someInstance.GetComponent<PiggyBankPackageVM>();
        packageVm.AttachPackage(package);
        packageVm.SetProductImageSprite(this.piggyBankImage);
        packageVm.HideSeparatorLine(packageIndex == this.model.GetNumberOfPackages() - 1);
        packageVm.EnableTagOnProduct(package.GetTags());
        someInstance.SetActive(false);
        return someInstance;
    }

    private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
    {
        // Non-store packages pass whatever the result; store packages pass only on success or
        // notValid. Every path ends with a visibility refresh.
        if (!e.package.IsStorePackage() || e.result == PurchaseResult.success || e.result == PurchaseResult.notValid)
        {
            // Remembered so that SetVisiblePackages can tell that a free package was just used.
            this.purchasedPackage = e.package;
            // A package that has no view in this shop skips the animation.
            GameObject go;
            this.allPackagesGO.TryGetValue(e.package, out go);
            if (go == null)
            {
                this.RefreshPackageVisiblity();
                return;
            }
            // Publishes the receive animation at the view's position, typed by the package's
            // currency; an unknown currency only logs.
            switch (e.package.currencyType)
            {
                case CurrencyName.Magic:
                    this.SetCurrencyAnimationPositionForItem<Currency.Magic>(go);
                    break;
                case CurrencyName.Diamonds:
                    this.SetCurrencyAnimationPositionForItem<Currency.Diamonds>(go);
                    break;
                case CurrencyName.PiggyBank:
                    this.SetCurrencyAnimationPositionForItem<Currency.PiggyBank>(go);
                    break;
                default:
                    Debug.LogError("Currency not implemented in ShopViewModel!");
                    break;
            }
        }
        this.RefreshPackageVisiblity();
    }


    private void AtDailyFreeClaimed(CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeMagicCooldown> e)
    {
        // A claimed package with no free view here is ignored, even though freePackagesGO itself
        // is not null.
        GameObject freeGo;
        if (this.freePackagesGO != null && this.freePackagesGO.TryGetValue(e.package, out freeGo) && freeGo != null)
        {
            Vector3 spawnPosition = freeGo.transform.position;
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(spawnPosition, true));
        }
    }
    /// <summary>
    /// Works like the magic claim handler but announces diamonds.
    /// </summary>
    private void AtDailyFreeClaimed(CurrenciesChannel.RewardWasClaimed<Jalbelio.Currencies.Rewards.FreeDiamondsCooldown> e)
    {
        GameObject freeGo;
        if (this.freePackagesGO != null && this.freePackagesGO.TryGetValue(e.package, out freeGo) && freeGo != null)
        {
            Vector3 spawnPosition = freeGo.transform.position;
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(spawnPosition, true));
        }
    }
    /// <summary>
    /// Ads cooldown rewards also announce diamonds from the free view's position.
    /// </summary>
    private void AtAdsFreeCooldownClaimed(CurrenciesChannel.RewardWasClaimed<Jalbelio.AdsFree.RewardedAdCooldownDiamonds> e)
    {
        GameObject freeGo;
        if (this.freePackagesGO != null && this.freePackagesGO.TryGetValue(e.package, out freeGo) && freeGo != null)
        {
            Vector3 spawnPosition = freeGo.transform.position;
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(spawnPosition, true));
        }
    }

    //Piggy banks
    private void AtUpdatePiggyBank(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank> updateEv)
    {
        // The piggy bank view picks its displayed product from the new quantity; updates that
        // arrive before that view exists are ignored.
        if (skuPiggyBankStorePackageGO != null)
        {
            var piggyVm = skuPiggyBankStorePackageGO.GetComponent<PiggyBankPackageVM>();
            piggyVm.SetProductBasedOnQuantity(updateEv.newValue);
        }
    }

    private void RefreshPackageVisiblity()
    {
        CurrencyPackage firstValidFreePack = null;
        List<CurrencyPackage> validFreePacks = this.model.GetFreePackages(false);
        if (validFreePacks.Count > 0)
        {
            firstValidFreePack = validFreePacks[0];
            // Only the first free package the model returns can be shown, and a rewarded ad
            // package is told in which shop type it was viewed.
            if (firstValidFreePack is IRewardedAdPackage)
            {
                ((IRewardedAdPackage) firstValidFreePack).ProductWasViewedInShop(this.model.GetShopType());
            }
            this.Log("RefreshPackageVisiblity - found free " + firstValidFreePack);
        }
        else
        {
            this.Log("RefreshPackageVisiblity - no free");
        }
        this.SetVisiblePackages(firstValidFreePack);
    }

    /// <summary>
    /// Each view's active state follows one of four rules: free package, piggy bank package,
    /// smallest package, or any other package, which shows when the package reports itself valid.
    /// </summary>
    private void SetVisiblePackages(CurrencyPackage firstValidFreepack)
    {
        foreach (CurrencyPackage package in this.allPackagesGO.Keys)
        {
            GameObject go = this.allPackagesGO[package];
            bool isSmallestPackage = package == this.skuSmallestStorePackage;
            bool isPiggyBankPackage = package == this.skuPiggyBankStorePackage;

            if (package.IsFree())
            {
                if (piggyBankModule != null)
                {
                    //piggy exists
                    go.SetActive(package == firstValidFreepack && this.dailyFreeAlreadySeenForModelOpen == false);
                    // When the purchased package is this free one, the flag is set and the whole
                    // pass runs again, so the free view hides and the piggy bank view shows in the
                    // same refresh; the repeat pass does not recurse because the flag is now true.
                    if (this.dailyFreeAlreadySeenForModelOpen == false && this.purchasedPackage == package)
                    {
                        this.dailyFreeAlreadySeenForModelOpen = true;
                        SetVisiblePackages(firstValidFreepack);
                    }
                }
                else
                {
                    go.SetActive(package == firstValidFreepack);
                }
            }
            else if (isPiggyBankPackage && piggyBankModule != null)
            {
                // With no valid free package, or once a free one was used, the piggy bank view
                // takes the place of the free view.
                go.SetActive(firstValidFreepack == null || this.dailyFreeAlreadySeenForModelOpen);
                this.skuPiggyBankStorePackageGO = go;
            }
            else if (isSmallestPackage)
            {              
                bool found;
                if (piggyBankModule != null)
                {
                    // With a piggy bank module, the smallest package shows only when there is no
                    // valid free package and no piggy bank package; without the module, it shows
                    // whenever no free package is valid.
                    found = (firstValidFreepack == null && this.skuPiggyBankStorePackage == null);
                }
                else
                {
                    found = (firstValidFreepack == null);
                }
                go.SetActive(found);
            }
            else
            {
                go.SetActive(package.IsValid());
            }
        }
    }

    /// <summary>
    /// Publishes the receive animation at the item's world position; subclasses can override it to
    /// change the spawn point or the event.
    /// </summary>
    protected virtual void SetCurrencyAnimationPositionForItem<T>(GameObject item, bool isDailyFree = false) where T : Currency
    {
        Vector3 spawnPosition = item.transform.position;
        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(spawnPosition, isDailyFree));
    }

    public void RemoveListeners()
    {
        EventBus.Instance.RemoveAllListeners(this);
    }
    /// <summary>
    /// Listeners are removed first, and the views go back to the pool before the maps are cleared.
    /// </summary>
    private void OnDestroy()
    {
        RemoveListeners();
        this.model = null;
        Release();
        if (this.allPackagesGO != null)
        {
            this.allPackagesGO.Clear();
        }
        if (this.freePackagesGO != null)
        {
            this.freePackagesGO.Clear();
        }
    }
    /// <summary>
    /// Each view is returned through its IPoolRelease component; the maps keep their entries, which
    /// OnDestroy clears afterwards.
    /// </summary>
    public void Release()
    {
        if (this.allPackagesGO != null)
        {
            if (this.allPackagesGO.Count > 0)
            {
                foreach (GameObject go in this.allPackagesGO.Values)
                {
                    if (go != null)
                    {
                        go.GetComponent<IPoolRelease>().ReleaseObject();
                    }
                }
            }
        }
    }
}
