/*
 * Event shop modal that shows the lowest-priced package of a menu shop model, or a no-content
 * panel when the model or packages are not available. Init requests package status, builds the
 * model through a sticky UserManager provider, fills the view and publishes ShopModalOpened. The
 * action button starts a purchase with input blocked. PurchaseEnd unblocks input after 0.5 s,
 * closes the menu modal if the purchase counts, then 0.1 s later publishes currency-received
 * events from the button's position. OnDestroy stops animations, detaches the prefab, publishes
 * ShopModalFinished and removes listeners.
 */
using DG.Tweening;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.DashboardEvents;
using DRADAFEN;
using AlraVex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static DRADAFEN.IAPChannel;
using static SlotChannel;

/// <summary>
/// Shop Modal that has no local shop packages loaded 
/// </summary>
public class NoDashboardEventShopModal : DashboardEventModal
{
    public GameObject shopContentContainer;
    public GameObject noShopContentContainer;
    public Text shopTitle;
    public Text productQunatity;
    public Text productPrice;

    private ShopModel shopModel;
    private UserManager userManager;
    private CurrencyPackage currencyPackageModel;
    /// <summary>
    /// Set only by the PackagesStatus callback registered in AddListeners; FillProductList shows
    /// the empty panel while it is false.
    /// </summary>
    private bool hasPackagesInfo;
    private bool userPurchased;
    /// <summary>
    /// Action button position captured at init, used as the start point for currency animations.
    /// </summary>
    private Vector3 packageInitialPosition;
    /// <summary>
    /// Set only by the PackagesStatus callback published in InitModalWithEvent.
    /// </summary>
    private bool packagesLoaded;
    private const string animationName = "START";
    private const string animationSlotName = "package_offer_animation_slot";
    private const string animationPrefabName = "ShopMagicAndReshuffleOffer_TOW1";

    private Sequence startProductPrefabAnimationSequence;

    public override void InitModalWithEvent(DashboardEvent dashboardEvent, DashboardEventsManager dashboardEventsManager)
    {
        base.InitModalWithEvent(dashboardEvent, dashboardEventsManager);
        userPurchased = false;

        if (actionButton != null)
        {
            packageInitialPosition = actionButton.transform.position;
        }

        // packagesLoaded is read when ShopModalOpened is published below, so it is true there only
        // if this callback has already run.
        EventBus.Instance.Publish(new PackagesStatus(this,
            () => { packagesLoaded = true; }));

        InitShopModel();
        FillProductList();

        EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(shopModel, transform.parent, !packagesLoaded || !shopModel.HasPackages()));
    }

    private void InitShopModel()
    {
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this,
            (ev) =>
            {
                userManager = ev.instance;
                // The shop model is created only when the provider delivers a non-null
                // UserManager; until then FillProductList shows the empty panel.
                if (userManager != null)
                {
                    shopModel = new ShopModel(ShopType.menuShop, OfferType.none, userManager.UserPayingStatus, null, true);
                }
            });
    }

    protected override void AddListeners()
    {
        EventBus.Instance.AddListener<GameChannel.LanguageUpdated>(this, AtLanguageUpdated);
        EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
        EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () => { hasPackagesInfo = true; }));
    }

    private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
    {
        // Only store packages ending in success or notValid count as purchased; the flag stays
        // true afterwards.
        if (e.package.IsStorePackage())
        {
            if ((e.result == PurchaseResult.success) || (e.result == PurchaseResult.notValid))
            {
                userPurchased = true;
            }
        }

        // Runs for every PurchaseEnd, so buttons are re-enabled 0.5 s later even when the purchase
        // did not count.
        var animationSequence = DOTween.Sequence();
        animationSequence.AppendInterval(0.5f);
        animationSequence.AppendCallback(() =>
        {
            ToggleButtons(true);

            if (userPurchased)
            {
                EventBus.Instance.Publish(new MenuChannel.CloseMenuModal());
            }
        });
        animationSequence.AppendInterval(0.1f);
        animationSequence.AppendCallback(() =>
        {
            if (userPurchased)
            {
                AnimateCurrency(e.package.GetProducts());
            }
        });
        animationSequence.Play();
    }

    /// <summary>
    /// Animates Currencies changing
    /// </summary>
    /// <param name="products">contains all currencies in the product</param>
    private void AnimateCurrency(List<IAPProduct> products)
    {
        // Each product publishes one currency-received event for its currency; unhandled
        // currencies are logged and skipped.
        foreach (var product in products)
        {
            switch (product.GetCurrencyName())
            {
                case CurrencyName.Magic:
                    SetCurrencyAnimationPositionForItem<Currency.Magic>();
                    break;

                case CurrencyName.Reshuffle:
                    SetCurrencyAnimationPositionForItem<Currency.Reshuffle>();
                    break;

                case CurrencyName.Multiplier:
                    SetCurrencyAnimationPositionForItem<Currency.Multiplier>();
                    break;

                default:
                    Debug.LogError("Currency not implemented in NoEventShopModal!");
                    break;
            }
        }
    }


    private void SetCurrencyAnimationPositionForItem<T>() where T : Currency
    {
        EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(packageInitialPosition, true));
    }

    private void PurchaseProduct()
    {
        // Without a package model nothing is bought and the buttons stay as they are.
        if (currencyPackageModel != null)
        {
            ToggleButtons(false);

            EventBus.Instance.Publish(new IAPChannel.PurchaseStart(currencyPackageModel));
        }
    }

    /// <summary>
    /// Populate shop list content from ShopModel
    /// </summary>
    protected void FillProductList()
    {
        // Any missing piece (model, packages or package info) switches to the empty panel and
        // skips filling and the prefab.
        if ((shopModel == null) || (shopModel.GetPackages() == null) || (shopModel.GetPackages().Count == 0) || !hasPackagesInfo)
        {
            noShopContentContainer.SetActive(true);
            shopContentContainer.SetActive(false);

            return;
        }

        noShopContentContainer.SetActive(false);
        shopContentContainer.SetActive(true);

        PopulateShopListVM();
        SetProductAnimationPrefab();
    }

    protected void PopulateShopListVM()
    {
        // FillProductList checks the model and package count first, so these throws guard direct
        // calls.
        if (shopModel == null)
        {
            throw new UnityException("Shop shown without shop model! Did you forget to init shopModel ? " + gameObject.name);
        }

        currencyPackageModel = shopModel.GetLowestPricePackage();
        if (currencyPackageModel == null)
        {
            throw new UnityException("No packages found in shop model " + gameObject.name);
        }

        UpdateProductInfo();
    }

    /// <summary>
    /// Update shop product info
    /// </summary>
    private void UpdateProductInfo()
    {
        productPrice.text = currencyPackageModel.displayPrice;
        var quantityString = string.Empty;

        var productList = currencyPackageModel.GetProducts();
        for (var i = 0; i < productList.Count; i++)
        {
            // Example: products 5 Magic and 3 Reshuffle give "5 <Magic label> + 3 <Reshuffle
            // label>", with " + " only between items.
            quantityString += productList[i].GetQuantity() + " " + Currency.GetCurrencyLabel(productList[i].GetCurrencyName());

            if (i != productList.Count -1)
            {
                quantityString += " + ";
            }
        }

        productQunatity.text = quantityString;
    }

    /// <summary>
    /// Load animated product prefab
    /// </summary>
    private void SetProductAnimationPrefab()
    {
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals",
            animationPrefabName,
            animationSlotName,
            (go) =>
            {
                // The attached prefab is named after the package SKU and plays its START animation
                // 0.3 s later; the sequence is kept so OnDestroy can kill it.
                go.name = "ShopProductPrefab_" + currencyPackageModel.GetSku() + "_animated";
                go.SetActive(true);

                startProductPrefabAnimationSequence = DOTween.Sequence();
                startProductPrefabAnimationSequence.AppendInterval(0.3f);
                startProductPrefabAnimationSequence.AppendCallback(() =>                 {
                    AnimationHelper.StartAllAnimatorAnimationsInChildren(go, animationName);
                });
                startProductPrefabAnimationSequence.Play();
            }, gameObject, false));
    }

    private void ToggleButtons(bool enabled)
    {
        if (actionButton != null)
        {
            actionButton.interactable = enabled;
        }
        if (gameObject != null)
        {
            // The menu input blocker is the inverse of enabled, so disabling the buttons turns the
            // blocker on for this object's name.
            EventBus.Instance.Publish(new MenuChannel.SetMenuInputBlocker(!enabled, true, gameObject.name));
        }
    }

    protected override void ExecuteActionButtonClick()
    {
        PurchaseProduct();
    }

    public override void SetUIContent()
    {
        base.SetUIContent();
    }

    protected override void OnDestroy()
    {
        // Any exception here is logged instead of propagating, and the teardown steps after it are
        // skipped.
        try
        {
            if (startProductPrefabAnimationSequence != null)
            {
                startProductPrefabAnimationSequence.Kill();
            }
            AnimationHelper.StopAllAnimatorAnimationsInChildren(gameObject, animationName);

            EventBus.Instance.Publish(new SlotChannel.DetachPrefab(animationSlotName, gameObject));
            EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(shopModel, userPurchased, !packagesLoaded || !shopModel.HasPackages()));
            EventBus.Instance.RemoveAllListeners(this);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e)
    {
        // A language change only rebuilds the price and quantity text of the current package.
        UpdateProductInfo();
    }
}
