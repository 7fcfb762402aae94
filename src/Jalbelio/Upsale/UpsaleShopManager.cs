/*
 * Decides whether an upsale offer should follow a purchase in the default shop. It listens to
 * purchase events and to shop open and close events, and it registers itself as a provider for
 * other code. IsUpsaleShopValid combines this remembered state with package loading and the
 * sale-event state to build the ShopModel returned by GetUpsaleShopModel. ClearUpsaleData drops
 * part of that state so the offer does not repeat.
 */
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Modals;
using DRADAFEN;
using AlraVex;
using System;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Upsale
{
    public class UpsaleShopManager : BelriLin
    {
        private bool listenersAttached;
        private bool packagesLoaded;

        private PayingStatus payingStatusBeforePurchase;
        
        private CurrencyPackage lastPurhcasePackage;
        private ShopType lastClosedShopType;
        private bool userPurchasedInLastShop;

        private IAPMHModule iapModule;
        private UserManager userManager;

        private ShopModel upsaleShopModel;

        private DashboardEventsManager eventsManager;

        public UpsaleShopManager(IAPMHModule iapModule)
        {
            // Without a module or with has_upsale_shop off, no listeners are attached and
            // iapModule stays null, so IsUpsaleShopValid returns false for this instance's whole
            // lifetime.
            if (iapModule == null || !iapModule.has_upsale_shop.AsBool)
            {
                return;
            }
            
            this.iapModule = iapModule;

            AttachListeners();
        }

        private void AttachListeners()
        {
            if (listenersAttached)
            {
                return;
            }
            
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);

            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);

            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this,
                delegate(StickyChannel.ProviderRequestAsync<UserManager> ev)
                {
                    userManager = ev.instance;
                });
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this,
                delegate(StickyChannel.ProviderRequestAsync<DashboardEventsManager> ev)
                {
                    eventsManager = ev.instance;
                });
            
            EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this,
                delegate() { packagesLoaded = true; }));
            
            // Announces this instance on the provider channel that the upsale node and modal
            // listen to.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<UpsaleShopManager>(this));

            listenersAttached = true;
        }

        private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            if (e == null)
            {
                return;
            }

            // notValid results are kept like successes; any other result leaves the previous
            // package in place.
            if (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid)
            {
                lastPurhcasePackage = e.package;
            }
        }

        private void AtShopOpened(ShopChannel.ShopModalOpened e)
        {
            // Only the default shop resets the purchase flag and snapshots the paying status,
            // taken before any purchase made in that shop, so the upsale model is built with the
            // status the user had on entry.
            if (userManager != null && e.shopModel.GetShopType().type == ShopType.Type.defaultShop)
            {
                userPurchasedInLastShop = false;
                payingStatusBeforePurchase = userManager.UserPayingStatus;
            }
        }

        private void AtShopClosed(ShopChannel.ShopModalFinished e)
        {
            // A close event without a shop model leaves the previous shop type and purchase flag
            // unchanged.
            if (e.shopModel != null)
            {
                lastClosedShopType = e.shopModel.GetShopType();
                userPurchasedInLastShop = e.userPurchased;
            }
        }

        public bool IsUpsaleShopValid()
        {
            // Every condition must hold: packages loaded, the last closed shop was the default
            // one, a package was bought there, and the feature flag is on.
            if (packagesLoaded 
                && lastClosedShopType != null
                && lastClosedShopType.type == ShopType.Type.defaultShop 
                && lastPurhcasePackage != null
                && userPurchasedInLastShop
                && iapModule != null
                && iapModule.has_upsale_shop.AsBool
                ) 
            {
                // If there are events that override shops, no need to display a shop that also contains a sale
                if (eventsManager == null || eventsManager.GetActiveEvent() == null || !eventsManager.GetActiveEvent().IsSaleEvent())
                {
                    // The model is rebuilt on every passing check and stored for
                    // GetUpsaleShopModel. A model without packages still replaces the stored one,
                    // but the check then returns false.
                    upsaleShopModel = new ShopModel(ShopType.upsaleShop, OfferType.none, payingStatusBeforePurchase, lastClosedShopType, lastPurhcasePackage);

                    if (upsaleShopModel.HasPackages())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public ShopModel GetUpsaleShopModel()
        {
            return upsaleShopModel;
        }

        public ShopType GetLastClosedShopType()
        {
            return lastClosedShopType;
        }

        public CurrencyPackage GetLastPurchasedPackage()
        {
            return lastPurhcasePackage;
        }

        public PayingStatus GetPayingStatusBeforePurchase()
        {
            return payingStatusBeforePurchase;
        }

        public void ClearUpsaleData()
        {
            // The purchase flag and paying status are not reset; clearing the shop type alone
            // keeps the check false until another default shop closes.
            upsaleShopModel = null;
            lastClosedShopType = null;
            lastPurhcasePackage = null;
        }
    }
}
