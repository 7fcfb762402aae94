/*
 * Connects the game to UnityIAPInitializer for in-app purchases. Init passes this object to the
 * initializer, which calls onIAPItemLoaded for each product and onAllIAPItemsLoaded or
 * onEditorIAPLoaded when done. The state moves from initializing to loadingPackages to
 * packagesLoaded, and the stored callback fires on reaching packagesLoaded. DoPurchase saves the
 * SKU in player prefs and keeps the request. The finish callbacks forward only to a request whose
 * SKU matches. A SKU saved before a restart is rebuilt into a request in the constructor.
 */
using System;
using Jalbelio.Base;
using UnityEngine;
using DRADAFEN;
using DRADAFEN.UnityIAP;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

namespace DRADAFEN {
    public class IAPLayer : BelriLin {
        public enum IAPState {
            idle,
            initializing,
            loadingPackages,
            packagesLoaded
        } 
        
        public delegate void PackagesLoadedCallback();
        public delegate void PurchaseFinishedAndValidatedCallback(PurchaseResult result, PurchaseResponse response);
        public delegate void PurchaseFinishedCallback(PurchaseResult result, PurchaseResponse response);
        
        private const string CACHED_PACKAGES_LIST_KEY = "cached_packages_list_key";
        /// <summary>
        /// Player prefs key for the SKU of the purchase in progress: written by DoPurchase, deleted
        /// by onPurchaseFinished, read by the constructor.
        /// </summary>
        private const string lastPurchaseRequestSKU = "iaplayer_last_purchase_sku_key";

        /// <summary>
        /// The single pending request; each DoPurchase replaces it, so only the latest purchase's
        /// callbacks can be reached.
        /// </summary>
        private PurchaseRequest request;

        private PurchaseResponse response;

        private IAPState state = IAPState.idle;

        private static IAPLayer _instance;
        /// <summary>
        /// The constructor reads the cached SKU and looks it up in CurrencyAssets, so the first
        /// access to Instance depends on CurrencyAssets.Instance being usable.
        /// </summary>
        public static IAPLayer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IAPLayer();
                }
                return _instance;
            }
        }

        private PackagesLoadedCallback packagesLoaded;

        public IAPLayer() {
            LoadCachedPurchaseRequest();
        }

        public void Init(PackagesLoadedCallback packagesLoaded) {
            SetState(IAPState.initializing);
            this.packagesLoaded = packagesLoaded;
            UnityIAPInitializer.Instance.Init(this);
        }

        public IAPState GetState() {
            return state;
        }

        /// <summary>
        /// The loaded callback fires on every entry into packagesLoaded, so both
        /// onAllIAPItemsLoaded and onEditorIAPLoaded trigger it; without Init it is null and
        /// nothing is called.
        /// </summary>
        protected void SetState(IAPState state) {
            this.state = state;
            if (state == IAPState.packagesLoaded && packagesLoaded != null) {
                packagesLoaded();
            }
        }

        public void DoPurchase(string sku, PurchaseFinishedAndValidatedCallback finishedAndValidated, PurchaseFinishedCallback finished = null)
        {
            DoPurchase(new PurchaseRequest(sku, finishedAndValidated, finished));
        }

        /// <summary>
        /// The SKU is saved before the store call so that, if the app stops before
        /// onPurchaseFinished, the next launch can rebuild the request from it.
        /// </summary>
        public void DoPurchase(PurchaseRequest purchaseRequest) {
            MHPlayerPrefs.SetPref(lastPurchaseRequestSKU, purchaseRequest.sku);
            this.request = purchaseRequest;
            UnityIAPInitializer.Instance.DoPurchase(purchaseRequest.sku);
        }

        public void onEditorIAPLoaded()
        {
            SetState(IAPState.packagesLoaded);
        }
        
        public void onAllIAPItemsLoaded() {
            SetState(IAPState.packagesLoaded);
        }

        /// <summary>
        /// Copies the store's id and localized price data onto the active package with that SKU;
        /// unknown SKUs are logged and ignored. Any exception is logged and swallowed, so this
        /// method does not throw to its caller.
        /// </summary>
        public void onIAPItemLoaded(Product item) {
            try {
                Logger.Info("onIAPItemLoaded " + item.definition.id);
                CurrencyPackage package = CurrencyAssets.Instance.GetPackage(item.definition.id, false);
                if (package == null)
                {
                    Logger.Warn("Package " + item.definition.id + " received, but doesn't exist in the active packages list anymore (could be because of crosspromo)");
                    return;
                }
                package.name = item.definition.id;
                package.price = (float) item.metadata.localizedPrice;
                package.displayPrice = item.metadata.localizedPriceString;
                package.currencyCode = item.metadata.isoCurrencyCode;
                // Only the first loaded item moves the state out of initializing; later items
                // leave loadingPackages unchanged.
                if (state == IAPState.initializing) {
                    SetState(IAPState.loadingPackages);
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Returns silently when there is no request, the request has no SKU or the SKU differs; a
        /// null sku with a pending request counts as a match. Example: pending "4_magic_5" and
        /// reported "10_magic_10" is ignored.
        /// </summary>
        public void onPurchaseFinishedAndValidated(String sku, PurchaseResult result, PurchaseResponse response)
        {
            if (sku == null && request == null) // odd...
            {
                return;
            }

            if (request == null)
            {
                return;
            }

            if (request.sku == null)
            {
                return;
            }

            if (sku != null && !sku.Equals(request.sku))
            {
                return;
            }
            
            request.finishedAndValidated(result, response);
        }

        public void onPurchaseFinished(String sku, PurchaseResult result, PurchaseResponse response)
        {
            // The saved SKU is cleared first, on every call, so even results that return early
            // below leave no cached purchase for the next launch.
            MHPlayerPrefs.DeletePref(lastPurchaseRequestSKU);
            if (sku == null && request == null) // odd...
            {
                Logger.Error("onPurchaseFinished received an unknown error while no purchase was started.");
                return;
            }

            // With no request in memory, one is rebuilt from the active package via
            // PurchaseManager so the result still reaches a handler.
            if (request == null)
            {
                CurrencyPackage package = CurrencyAssets.Instance.GetPackage(sku, false);
                if (package != null)
                {
                    Logger.Error("Purchase finished with no request started or cached, rebuild using package sku!");
                    request = PurchaseManager.GetPurchaseRequest(package);
                }
            }

            if (request == null)
            {
                Debug.LogError("Request for purchase was null ");
                return;
            }

            if (request.sku == null)
            {
                Debug.LogError("request.sku was null ");
                return;
            }

            // A mismatched SKU drops the result; the saved SKU has already been deleted above.
            if (sku != null && !sku.Equals(request.sku))
            {
                return;
            }

            request.finished(result, response);
        }
        
        /// <summary>
        /// An empty saved SKU means nothing is pending. An unknown SKU is logged and request stays
        /// null.
        /// </summary>
        private void LoadCachedPurchaseRequest() {
            string sku = MHPlayerPrefs.GetPref(lastPurchaseRequestSKU, string.Empty);
            if (String.IsNullOrEmpty(sku)) return;
            CurrencyPackage package = CurrencyAssets.Instance.GetPackage(sku, false);
            if (package == null) {
                Logger.Error("Could not find package with sku: " + sku);
                return;
            }
            Logger.Info("Found unfinished purchase request in cache!");
            request = PurchaseManager.GetPurchaseRequest(package);
        }
    }
}
