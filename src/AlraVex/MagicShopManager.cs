/*
 * Picks which magic shop to show and remembers the shop model most recently opened. On
 * construction it subscribes to shop-opened and cross-promo sale events, whose handlers overwrite
 * lastOpenedShop, and then publishes itself as the IShopManager provider so other code can ask it
 * for a shop. GetValidShopToOpen reads the user's magic balance and paying status over the event
 * bus to choose between the welcome, zero and default shops. GetShopForType maps a type enum to
 * its ShopType value.
 */
using System;
using UnityEngine;
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static ShopChannel;

namespace AlraVex
{
    /// Shop manager for the magic related shops
    public class MagicShopManager : BelriLin, IShopManager
    {
        /// <summary>
        /// Null until the first ShopModalOpened or XPromoSaleOpened event arrives; each later event
        /// replaces it, so it holds whichever came last.
        /// </summary>
        protected ShopModel lastOpenedShop;

        public MagicShopManager() : base()
        {
            // Listeners are attached before the provider is published. AttachListeners is virtual
            // and runs from this constructor, so an override executes before any derived
            // constructor body.
            AttachListeners();
            EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<IShopManager>(this));
        }

        /// Whether a convert shop can be opened during a round
        public bool CanOpenConvertShopDuringRound()
        {
            return false;
        }

        /// Gets the last opened shop model
        public ShopModel GetLastOpenedShop()
        {
            return lastOpenedShop;
        }

        /// Gets the shop type based on magic and possibly other things
        public virtual ShopType GetValidShopToOpen()
        {
            UserManager userManager = null;
                // userManager is only filled if the UserManager provider delivers its instance
                // while this listener is registered, because the value is read a few lines below
                // without waiting.
                EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) =>
                {
                    userManager = ev.instance;
                });

            int currentMagic = 0;
            // The balance arrives through the callback; currentMagic stays 0 unless the callback
            // runs before the check below.
            EventBus.Instance.Publish(new Jalbelio.Currencies.CurrenciesChannel.GetAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(
                new Jalbelio.Currencies.CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
                {
                    currentMagic = magic;
                })));
            
            ShopType type;
            // Only an exact zero balance leads to the welcome or zero shop; any other value,
            // including a negative one, gives the default shop. Example: 0 magic, welcome shop
            // available and a non-payer gives welcomeShop; 0 magic as a payer gives zeroShop; 5
            // magic gives defaultShop.
            if (currentMagic == 0)
            {
                // Because of the short-circuit &&, userManager is only read when the welcome shop
                // can be shown.
                if (WelcomePackageShop.CanShowWelcomeShop() && userManager.UserPayingStatus == PayingStatus.nonPayer)
                {
                    type = ShopType.welcomeShop;
                }
                else
                {
                    type = ShopType.zeroShop;
                }
            }
            else
            {
                type = ShopType.defaultShop;
            }

            return type;
        }

        /// Gets the shop type for a type
        public ShopType GetShopForType(ShopType.Type type)
        {
            switch (type)
            {
                case ShopType.Type.welcomeShop: return ShopType.welcomeShop;
                case ShopType.Type.zeroShop: return ShopType.zeroShop;
                case ShopType.Type.defaultShop: return ShopType.defaultShop;
                // Any other type, such as narrowLoss, throws instead of falling back to a default.
                default: throw new UnityException(type.ToString() + " shop type not implemented in GetShopForType!");
            }
        }

        protected virtual void AttachListeners()
        {
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopFinished);
            EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoSaleOpened>(this, AtXpromoLogEvent);
        }

        protected void AtShopOpened(ShopChannel.ShopModalOpened e)
        {
            lastOpenedShop = e.shopModel;
        }

        protected void AtShopFinished(ShopChannel.ShopModalFinished e)
        {
        }

        protected void AtXpromoLogEvent(Jalbelio.Events.XPromoChannel.XPromoSaleOpened e)
        {
            lastOpenedShop = e.shopModel;
        }
    }
}
