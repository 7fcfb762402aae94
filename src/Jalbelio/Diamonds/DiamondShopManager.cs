/*
 * Provides IShopManager for diamonds: it records the last opened shop model and picks which
 * diamond shop to show. The constructor attaches listeners and then publishes itself as the
 * provider. Balances and the diamonds-to-magic converter are read through event bus callbacks that
 * write into local variables. The returned result is only correct if those callbacks run before
 * the method returns. The choice depends on whether magic is zero or less, whether diamonds can
 * buy at least one magic, the welcome package rules and the user's paying status.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.XPromoChannel;
using Jalbelio.Shops;
using DRADAFEN;
using AlraVex;
using UnityEngine;

namespace Jalbelio.Diamonds
{
    public class DiamondShopManager : BelriLin, IShopManager
    {
        private ShopModel lastOpenedShop;
        private bool hasConvertMagicDuringRound;

        public DiamondShopManager(bool hasConvertMagicDuringRound)
        {
            this.hasConvertMagicDuringRound = hasConvertMagicDuringRound;
            AttachListeners();
            // Listeners are attached before publishing, so shop events raised in response to the
            // publish are already recorded.
            EventBus.Instance.Publish(new ProviderRequestAsync<IShopManager>(this));
        }

        public ShopModel GetLastOpenedShop()
        {
            return lastOpenedShop;
        }

        /// <summary>
        /// Returns true only when the constructor flag is set, magic is zero or less, and the
        /// converter reports that current diamonds can buy at least one magic.
        /// </summary>
        public bool CanOpenConvertShopDuringRound()
        {
            if (!hasConvertMagicDuringRound)
            {
                return false;
            }

            int currentDiamonds = 0;
            int curentMagic = 0;
            bool hasEnoughDiamondsForMagic = false;
            // The diamonds callback must run before the converter listener below, because that
            // listener reads currentDiamonds.
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Diamonds>(new UserAvailableCurrency((int diamonds, int timestamp) => {
                currentDiamonds = diamonds;
            })));
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Magic>(new UserAvailableCurrency((int magics, int timestamp) => {
                curentMagic = magics;
            })));
            // This listener is added with this as owner on every call, and it only affects the
            // result if it fires during AddListener.
            EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>>>(this, (ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>> ev) => {
                hasEnoughDiamondsForMagic = ev.instance.CanConvertAtLeastOne(currentDiamonds);
            });

            return (curentMagic <= 0 && hasEnoughDiamondsForMagic);
        }

        public ShopType GetValidShopToOpen()
        {
            UserManager userManager = null;
            // userManager is only read on the welcome branch, and only if this listener has
            // already set it.
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (ProviderRequestAsync<UserManager> ev) => {
                userManager = ev.instance;
            });

            int currentDiamonds = 0;
            int curentMagic = 0;
            bool hasEnoughDiamondsForMagic = false;
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Diamonds>(new UserAvailableCurrency((int diamonds, int timestamp) => {
                currentDiamonds = diamonds;
            })));
            EventBus.Instance.Publish(new GetAvailableCurrency<Currency.Magic>(new UserAvailableCurrency((int magics, int timestamp) => {
                curentMagic = magics;
            })));
            EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>>>(this, (ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>> ev) => {
                hasEnoughDiamondsForMagic = ev.instance.CanConvertAtLeastOne(currentDiamonds);
            });
            
            // Example: with 0 magic and too few diamonds for one magic, this is the welcome or
            // zero shop; with 5 magic, or with enough diamonds to convert, it is the default shop.
            bool showValentineShop = curentMagic <= 0 && !hasEnoughDiamondsForMagic;
            if (showValentineShop)
            {
                // The welcome shop needs both CanShowWelcomeShop and a nonPayer status; any other
                // case falls back to the zero shop.
                if (CanShowWelcomeShop() && userManager.UserPayingStatus == PayingStatus.nonPayer)
                {
                    return ShopType.welcomeDiamondsShop;
                }
                else
                {
                    return ShopType.zeroDiamondsShop;
                }
            }
            return ShopType.defaultDiamondsShop;
        }

        /// <summary>
        /// Maps a generic shop kind to its diamond shop; any kind not listed throws a
        /// UnityException.
        /// </summary>
        public ShopType GetShopForType(ShopType.Type type)
        {
            switch (type)
            {
                case ShopType.Type.welcomeShop:
                    return ShopType.welcomeDiamondsShop;
                case ShopType.Type.zeroShop:
                    return ShopType.zeroDiamondsShop;
                case ShopType.Type.defaultShop:
                    return ShopType.defaultDiamondsShop;
                default:
                    throw new UnityException(type + " shop type not implemented in GetShopForType!");
            }
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopFinished);
            EventBus.Instance.AddListener<XPromoSaleOpened>(this, AtXpromoLogEvent);
            EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, AtConvertDuringRoundEvent);
        }

        private void AtShopOpened(ShopChannel.ShopModalOpened e)
        {
            lastOpenedShop = e.shopModel;
        }

        private void AtShopFinished(ShopChannel.ShopModalFinished e)
        {
        }

        /// <summary>
        /// Xpromo sale and convert-during-round openings also count as the last opened shop.
        /// </summary>
        private void AtXpromoLogEvent(XPromoSaleOpened e)
        {
            lastOpenedShop = e.shopModel;
        }

        private void AtConvertDuringRoundEvent(ShopChannel.ConvertDuringRoundOpened e)
        {
            lastOpenedShop = e.shopModel;
        }

        /// <summary>
        /// If a WelcomePackageModule exists and is enabled, this returns false before
        /// WelcomePackageShop is asked.
        /// </summary>
        private bool CanShowWelcomeShop()
        {
            WelcomePackageModule module = GetMHModule<WelcomePackageModule>();
            if (module != null && module.enabled.AsBool)
            {
                return false;
            }
            return WelcomePackageShop.CanShowWelcomeShop();
        }
    }
}
