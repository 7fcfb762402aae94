using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace DRADAFEN
{
    /// <summary>
    /// Talks to the Unity IAP store for IAPLayer. Init registers every store package that is not
    /// free as a consumable product, hands each product the store lists to the layer and then
    /// reports that all items are loaded. DoPurchase asks the store to buy a SKU; its answer goes
    /// to onPurchaseFinished first, then to onPurchaseFinishedAndValidated.
    /// </summary>
    public class UnityIAPInitializer : IStoreListener
    {
        private static UnityIAPInitializer _instance;
        public static UnityIAPInitializer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UnityIAPInitializer();
                }
                return _instance;
            }
        }

        private IAPLayer layer;

        private IStoreController controller;

        private bool initializing;

        public void Init(IAPLayer layer)
        {
            this.layer = layer;
            // A second Init after the store answered hands the same products over again.
            if (controller != null)
            {
                OnInitialized(controller, null);
                return;
            }
            if (initializing)
            {
                return;
            }
            initializing = true;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (CurrencyPackage package in CurrencyAssets.Instance.GetAllPackages())
            {
                if (package.IsStorePackage() && !package.IsFree())
                {
                    builder.AddProduct(package.GetSku(), ProductType.Consumable);
                }
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void DoPurchase(string sku)
        {
            Product product = controller == null ? null : controller.products.WithID(sku);
            if (product == null || !product.availableToPurchase)
            {
                Logger.Error("UnityIAPInitializer cannot buy " + sku + ", the store does not list it.");
                Finish(sku, PurchaseResult.failed, null);
                return;
            }
            controller.InitiatePurchase(product);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            initializing = false;
            foreach (Product product in controller.products.all)
            {
                if (product.availableToPurchase)
                {
                    GetLayer().onIAPItemLoaded(product);
                }
            }
            GetLayer().onAllIAPItemsLoaded();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            initializing = false;
            Logger.Error("UnityIAPInitializer store initialization failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Finish(e.purchasedProduct.definition.id, PurchaseResult.success, e.purchasedProduct.transactionID);
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Logger.Info("UnityIAPInitializer purchase of " + product.definition.id + " failed: " + reason);
            PurchaseResult result = reason == PurchaseFailureReason.UserCancelled ? PurchaseResult.canceled : PurchaseResult.failed;
            Finish(product.definition.id, result, product.transactionID);
        }

        /// <summary>
        /// The validated answer carries the store's own result as UnityIAPValidator passes it.
        /// </summary>
        private void Finish(string sku, PurchaseResult result, string orderId)
        {
            PurchaseResponse response = new PurchaseResponse(orderId);
            GetLayer().onPurchaseFinished(sku, result, response);
            GetLayer().onPurchaseFinishedAndValidated(sku, UnityIAP.UnityIAPValidator.Validate(result), response);
        }

        private IAPLayer GetLayer()
        {
            return layer ?? IAPLayer.Instance;
        }
    }
}
