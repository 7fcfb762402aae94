/*
 * Shows the upsale offer, which is the cheapest package in the model held by the upsale shop
 * manager, with its price, its quantity and an animated product prefab. On attach it hooks the buy
 * button, asks for package status and waits for the manager provider before building the view.
 * Buying publishes a purchase start. A successful end event triggers the magic currency fly-in
 * from the button, and when that animation finishes the modal closes and reports a purchase.
 * Closing clears the manager's upsale data, stops the prefab animation, removes listeners and
 * publishes ShopModalFinished.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Modals;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;

namespace Jalbelio.Upsale
{
    public class UpsaleShopModal : LanmeLia, IModalEventListener
    {
        public Button buyMagicButton;

        public Text magicButtonText;

        public Text magicAmountSale;
        public Text magicAmountBeforeSale;	

        public string animatedObjectPrefabName = "ShopMagicMediumSpecialSale_TOW1";

        private UpsaleShopManager upsaleShopManager;
        
        private CurrencyPackage currencyPackageModel;

        /// <summary>
        /// Seconds after attach during which FinishModal ignores close requests.
        /// </summary>
        float closeDelayInterval = 0.5f;

        private ModalViewModel myModalView;

        private ShopModel shopModel;
        
        /// <summary>
        /// Set when the buy button is pressed and reset by a failed purchase; it blocks a second
        /// purchase and lets the currency animation close the modal.
        /// </summary>
        private bool alreadyPurchased;

        private const string animationName = "START";

        private float modalOpenedTime;
        /// <summary>
        /// Set by the package status callback; while false, ShopModalOpened and ShopModalFinished
        /// receive true as their last argument.
        /// </summary>
        private bool packagesLoaded;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
            buyMagicButton.onClick.AddListener(BuyMagic);

            // Start of the close-delay window checked in FinishModal.
            modalOpenedTime = Time.time;

            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this,
                AtMagicAnimationFinished);
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);

            EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this,
                () => { packagesLoaded = true; }));
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UpsaleShopManager>>(this,
                delegate(StickyChannel.ProviderRequestAsync<UpsaleShopManager> ev)
                {
                    upsaleShopManager = ev.instance;
                    
                    if (upsaleShopManager != null)
                    {
                        // The view is built only after the manager arrives;
                        // PopulateShopWithPackages throws if the manager's upsale model is null or
                        // has no package.
                        InitShopModel(upsaleShopManager.GetUpsaleShopModel(),
                            upsaleShopManager.GetPayingStatusBeforePurchase());
                    }
                });
        }

        private void InitShopModel(ShopModel shopModel, PayingStatus payingStatus)
        {
            this.shopModel = shopModel;

            PopulateShopWithPackages();
            myModalView.ShowCloseButton();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            // Requires shopModel to be set by InitShopModel before showing; the last argument is
            // true when packages have not loaded or the model has no packages.
            EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(shopModel, transform.parent, !packagesLoaded || !shopModel.HasPackages()));
        }

        public void AtTheGameHasStopped(GameChannel.StopGame e)
        {
            FinishModal();
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            FinishModal();
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
            myModalView.HideCloseButton();
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
            myModalView.HideCloseButton();
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        public void FinishModal(bool userPurchased = false)
        {
            // Early close requests are dropped: for a modal attached at 10.0 s, a close at 10.3 s
            // is ignored and one at 10.6 s proceeds.
            if (Time.time - modalOpenedTime < closeDelayInterval)
            {
                return;
            }

            //Clear updsale data so that the modal does not show again
            if (upsaleShopManager != null)
            {
                upsaleShopManager.ClearUpsaleData();
            }
            
            ToggleButtons(false);

            //Release anim object manually, so that the sequence stops
            ReleaseAnimationObject();
			
            // Listeners are removed before the view finishes, so events raised during the finish
            // no longer reach this modal.
            EventBus.Instance.RemoveAllListeners(this);
			
            // Each step has its own try, so an exception from finishing the view is logged and
            // ShopModalFinished is still published.
            try
            {
                myModalView.Finish();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            try
            {
                EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(shopModel, userPurchased, !packagesLoaded || !shopModel.HasPackages()));
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            // A non-store package, or any result other than success or notValid, counts as
            // failure: the purchase lock is cleared and buy and close come back after 0.5 s.
            if (!e.package.IsStorePackage() || (e.result != PurchaseResult.success && e.result != PurchaseResult.notValid))
            {
                alreadyPurchased = false;
                
                var seq = DG.Tweening.DOTween.Sequence();
                seq.AppendInterval(0.5f);
                seq.AppendCallback(() =>
                {
                    ToggleButtons(true);
                });
                seq.Play();
                return;
            }
            
            //the animation will wait until the purchase end event, now it will find the amount of the purchased package
            switch (e.package.currencyType)
            {
                case CurrencyName.Magic:
                    // Only magic is handled; the fly-in starts from the buy button's world
                    // position, and its finish event closes the modal.
                    SetCurrencyAnimationPositionForItem<Currency.Magic>();
                    break;
                default:
                    Debug.LogError("Currency not implemented in UpsaleShopModal!");
                    break;
            }
        }

        private void SetCurrencyAnimationPositionForItem<T>() where T : Currency
        {
            var animationStart = buyMagicButton.transform.position;
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(animationStart, false));
        }

        private void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
        {
            if (alreadyPurchased)
            {
                // Closes only after a purchase started from this modal; alreadyPurchased is true
                // here, so the shop is reported as purchased.
                FinishModal(alreadyPurchased);
            }
        }

        /// <summary>
        /// The buy button's enabled state and the close button's visibility always change together.
        /// </summary>
        void ToggleButtons(bool enabled)
        {
            buyMagicButton.interactable = enabled;
			
            if (!enabled)
            {
                myModalView.HideCloseButton();
            }
            else
            {
                myModalView.ShowCloseButton();
            }
        }
	
        void BuyMagic()
        {
            // Clicks after the first are ignored until a failed purchase resets the flag.
            if (alreadyPurchased)
            {
                return;
            }

            ToggleButtons(false);
            alreadyPurchased = true;

            EventBus.Instance.Publish(new IAPChannel.PurchaseStart(currencyPackageModel));
        }

        private void PopulateShopWithPackages()
        {
            if (shopModel == null)
            {
                throw new UnityException("Shop shown without shop model! Did you forget to override InitShopModel ? " + gameObject.name);
            }
		
            //Get packages for this specific shop
            currencyPackageModel = shopModel.GetLowestPricePackage();

            if (currencyPackageModel == null)
            {
                throw new UnityException("No packages found in shop model " + gameObject.name);
            }
            
            UpdateProductInfo();
        }

        public CurrencyPackage GetCurrencyPackage()
        {
            return currencyPackageModel;
        }

        void UpdateProductInfo()
        {
            magicButtonText.text = currencyPackageModel.displayPrice;

            magicAmountSale.text = currencyPackageModel.GetFirstProduct().GetQuantity().ToString();
            // The before-sale figure is half the package quantity, e.g. a package of 200 shows 200
            // against 100.
            magicAmountBeforeSale.text = (currencyPackageModel.GetFirstProduct().GetQuantity() / 2).ToString();

            SetProductAnimationPrefab();
        }

        void SetProductAnimationPrefab()
        {
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
                "ShopModals", animatedObjectPrefabName, "package_animation_slot",
                (go) =>
                {
                    // Names the instance after the package SKU and starts its START animation 0.3
                    // s after attaching.
                    go.name = "ShopProductPrefab " + currencyPackageModel.GetSku() + "_animated";
                    go.SetActive(true);

                    var seq = DG.Tweening.DOTween.Sequence();
                    seq.AppendInterval(0.3f);
                    seq.AppendCallback(() =>
                        {
                            AnimationHelper.StartAllAnimatorAnimationsInChildren(go, animationName);
                        });
                    seq.Play();
                }, gameObject, false));
        }

        void ReleaseAnimationObject()
        {
            AnimationHelper.StopAllAnimatorAnimationsInChildren(gameObject, animationName);
            EventBus.Instance.Publish(new SlotChannel.DetachPrefab("package_animation_slot", gameObject));
        }
    }
}
