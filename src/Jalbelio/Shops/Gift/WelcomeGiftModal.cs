/*
 * Welcome gift pop-up that takes its reward currency and quantity from the welcome gift module, so
 * the shown text and the claim event match what WelcomeGiftManager grants.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;

using Currency = Jalbelio.Currencies.Currency;
using CurrencyName = Jalbelio.Currencies.CurrencyName;

namespace Jalbelio.Shops.Gift
{
    public class WelcomeGiftModal : GiftModal
    {
        protected override CurrencyName GetRewardCurrencyName()
        {
            var module = GetMHModule<WelcomeGiftModule>();
            return module.GetCurrencyName();
        }

        protected override int GetRewardQuantity()
        {
            var module = GetMHModule<WelcomeGiftModule>();
            return module.currency_quantity.AsInt;
        }
    }
}
