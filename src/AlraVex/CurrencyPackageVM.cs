/*
 * View model for a purchasable currency pack whose GameObject is pooled and reused. AttachPackage
 * initializes the view, stores the package and fills in the price and quantity. It then shows a
 * loading state until the PackagesStatus callback it publishes calls ShouldBeLoading(false), which
 * refreshes that info again. BuyProduct ignores clicks while loading or locked, then publishes
 * PurchaseStart through a throttled callback; the base handlers turn that event into a lock on
 * every pack. ReleaseObject undoes the wiring and marks the object uninitialized before handing it
 * back to the pool.
 */
namespace AlraVex
{

    using UnityEngine;
    using UnityEngine.UI;

    using DRADAFEN;
    using Jalbelio.Events;
    using Jalbelio.TelvoZo;

    using System.Collections.Generic;

    public class CurrencyPackageVM : BasePackageVM, IPoolRelease
    {
        // VARIABLES ------------------------------------------------------------
        private bool stillLoading = true;

        private Image packImage;
        private RawImage packImageTexture;

        public GameObject buttonLoading;
        public GameObject buttonBuyText;
        public Text priceText;
        public Text quantityText;

        private GameObject bestValueTagGO;
        private RawImage tagRawImage;
        private Text bestValueTagText;

        // METHODS --------------------------------------------------------------

        protected override void MySpecialInit()
        {
            packImage = transform.Find("PackImage").GetComponent<Image>();
            // The same PackImage child is read both as an Image and as a RawImage; the
            // SetProductImageSprite overloads pick one by argument type.
            packImageTexture = transform.Find("PackImage").GetComponent<RawImage>();

            if (buttonLoading == null)
            {
                buttonLoading = transform.Find("Button/Loading").gameObject;
            }
            if (buttonBuyText == null)
            {
                buttonBuyText = transform.Find("Button/BuyText").gameObject;
            }
            if (priceText == null)
            {
                priceText = transform.Find("Price").GetComponent<Text>();
            }
            if (quantityText == null)
            {
                quantityText = transform.Find("TextQuantity").GetComponent<Text>();
            }

            // The tag child is optional here, but EnableTagOnProduct uses it without a null check.
            Transform tagTransform = this.transform.Find("TagBestValue");
            if (tagTransform != null)
            {
                this.bestValueTagGO = tagTransform.gameObject;
                this.tagRawImage = bestValueTagGO.GetComponent<RawImage>();
                this.bestValueTagText = this.bestValueTagGO.transform.Find("TagText").GetComponent<Text>();
            }


            // Enables an existing LayoutElement so the pack takes part in its parent's layout; if
            // none exists, this step is skipped.
            LayoutElement layout = GetComponent<LayoutElement>();
            if (layout != null)
            {
                layout.enabled = true;
            }

            // STOP HERE, We wait for real data from IAP
            enabled = true;

        }

        public void AttachPackage(CurrencyPackage product)
        {
            // Init runs before the package is set, which works here because MySpecialInit only
            // looks up children and never reads the package.
            Init();

            package = product;

            Update_UI_ProductInfo();
            // The buy text stays hidden and the spinner shown until the published callback below
            // runs.
            ShouldBeLoading(true);
            // listen to timer event - either Amazon/ Google/ Live store status
            EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () =>
            {
                ShouldBeLoading(false);
            }));
        }

        public void SetProductBasedOnQuantity(int quantity)
        {
            packageQunatity = quantity;
            quantityText.text = packageQunatity.ToString();

            // A quantity of 0 sets a lock reason, so the setter disables both buttons; any
            // positive quantity sets the lock to empty, replacing whatever reason was there.
            clickLock = packageQunatity > 0 ? string.Empty : "Clicklock - quantity 0";
        }

        public void SetProductImageSprite(Sprite img)
        {
            packImage.sprite = img;
            packImage.SetNativeSize();
        }

        public void SetProductImageSprite(Texture img)
        {
            packImageTexture.texture = img;
            packImageTexture.SetNativeSize();
        }

        public void ShouldBeLoading(bool isLoading)
        {
            // Unity's overloaded == reports a destroyed component as null, so a callback that
            // arrives after destruction returns here.
            if (this == null)
            {
                // this can happen after we've deleted this gameobject - but IAPStoreObject still has
                // this subscribed. Can be an issue for OldSchool events.
                return;
            }
            stillLoading = isLoading;
            buttonLoading.SetActive(isLoading);
            // This toggles the Button component itself rather than its interactable flag, so it
            // acts independently of the clickLock setter.
            buyButton.enabled = !isLoading;
            buttonBuyText.SetActive(!isLoading);
            if (!isLoading)
            {
                // Reads the price and quantity again now that the store status callback has run.
                Update_UI_ProductInfo();
            }
        }

        public void EnableTagOnProduct(ICollection<CurrencyPackage.TagType> types)
        {
            // A null or empty collection leaves the tag object exactly as it was.
            if (types == null || types.Count == 0)
            {
                return;
            }

            foreach (CurrencyPackage.TagType t in types)
            {
                // One tag object serves every type, so when several types are given, the texture
                // and text of the last one handled remain.
                EnableTagOnProduct(t);
            }
        }

        public void EnableTagOnProduct(CurrencyPackage.TagType type)
        {
            switch (type)
            {
                case CurrencyPackage.TagType.BestValue:
                    tagRawImage.texture = ResourceLoader.GetSkinAsset<Texture>(new FeatureSkinElementSlugs("ShopModals", "TagBestValue"));
                    this.bestValueTagText.text = Language.Get("BEST_VALUE");
                    break;
                case CurrencyPackage.TagType.MostPopular:
                    tagRawImage.texture = ResourceLoader.GetSkinAsset<Texture>(new FeatureSkinElementSlugs("ShopModals", "TagMostPopular"));
                    this.bestValueTagText.text = Language.Get("MOST_POPULAR");
                    break;
                // SpecialSale changes neither texture nor text, but the tag is still shown below
                // with whatever it already held.
                case CurrencyPackage.TagType.SpecialSale:
                    break;
                default:
                    Debug.LogError("EnableTagOnProduct doesn't know how to handle " + type);
                    break;
            }
            bestValueTagGO.SetActive(true);
        }

        private void Update_UI_ProductInfo()
        {
            try
            {
                if (this == null || this.gameObject == null)
                {
                    // this can happen after we've deleted this gameobject - but IAPStoreObject still has
                    // this subscribed. Can be an issue for OldSchool events.
                    Debug.LogWarning("Ignore UpdateUI because this GO is deleted");
                    return;
                }

                // Both AttachPackage and the store callback call this, and it needs the child
                // references that Init finds.
                if (!initialized)
                {
                    Debug.LogError("Update_UI_ProductInfo before initialized");
                    return;
                }

                priceText.text = package.displayPrice;


                var product = package.GetFirstProduct();

                if (product == null)
                {
                    // The catch below only logs this, so the price written above stays on screen.
                    throw new UnityException("Package " + package.ToString() + " does not have a product.");
                }
                // PiggyBank products skip the quantity step, so the quantity text and clickLock
                // keep their previous values.
                if (product.GetCurrencyName() != Jalbelio.Currencies.CurrencyName.PiggyBank)
                {
                    SetProductBasedOnQuantity(product.GetQuantity());
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        protected override void BuyProduct()
        {
            // Ignore if strill loading - this is a sort of hard lock
            Log("CurrencyPackageVM", "buy product -> stillLoading : " + stillLoading);
            // Blocks clicks until the store status callback has turned loading off.
            if (stillLoading) { return; }

            if (clickLock.Length > 0)
            {
                Log("Ignore click on buy - because we have lock " + clickLock);
                return;
            }

            // One throttled callback per attached package; ReleaseObject drops it, so a reused
            // object builds a fresh one.
            if (callback == null)
            {
                callback = new ThrottleCallback(() =>
                {
                    // Send the clicked purchase package
                    EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package));

                }, "BuyProduct");

                callback.throttleTime = 1;
            }

            callback.Trigger();
        }


        #region POOLED IMPLEMENTATION

        public virtual void ReleaseObject()
        {
            // AttachPackage sets this back to true on reuse, through ShouldBeLoading.
            stillLoading = false;
            package = null;
            callback = null;

            // Button listeners are removed before initialized is cleared, so the next Init adds
            // exactly one BuyProduct listener to each button.
            buyButton.onClick.RemoveAllListeners();
            clickableArea.onClick.RemoveAllListeners();

            if (bestValueTagGO != null)
            {
                bestValueTagGO.SetActive(false);
            }
            buttonLoading.SetActive(false);
            buttonBuyText.SetActive(true);
            // Goes through the setter, so interactability is recomputed from the leftover
            // packageQunatity.
            clickLock = string.Empty;
            // need to do this for it to be reinited once we've reused this from the pool
            initialized = false;

            // Stop any listening
            EventBus.Instance.RemoveAllListeners(this);

            // Comes last, after all state and subscriptions have been reset.
            PoolManager.ReleaseObject(gameObject);
        }

        #endregion
    }
}
