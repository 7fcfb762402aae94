/*
 * Welcome gift pop-up that also shows a currency balance widget. Its Init attaches the balance
 * prefab into slot_balance, seeds it with the player's current amount of the reward currency and
 * listens for the info bubble, then runs the base setup. A blocker object is raised while the info
 * bubble is open and from the moment the gift is claimed. Because it reports a balance holder,
 * every claim takes the animation path when animationHolder is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;

using CurrencyName = Jalbelio.Currencies.CurrencyName;

namespace Jalbelio.Shops.Gift
{
    public class WelcomeGiftModalWithBalance : WelcomeGiftModal
    {
        public GameObject balanceBlocker;

        protected override void Init()
        {
            EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                "CurrencyBalance",
                "BalanceHolderPrefab",
                "slot_balance",
                delegate (GameObject go) {
                    // The ConversionText child is optional; when present it is switched on.
                    var transform = go.transform.Find("ConversionText");
                    if (transform != null)
                    {
                        transform.gameObject.SetActive(true);
                    }
                    
                    var holder = go.GetComponent<BalanceHolder>();

                    if (holder != null)
                    {
                        holder.AddComponentsInHolders(gameObject, null, true, this);
                        ForceSetBalanceStartingAmount(holder);
                    }
                    else
                    {
                        // A prefab without BalanceHolder is treated as a setup error, and the
                        // exception is thrown inside the slot callback.
                        throw new UnityEngine.UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                    }
                },
                gameObject,
                false
            ));

            EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);

            base.Init();
        }

        private void ForceSetBalanceStartingAmount(BalanceHolder holder)
        {
            var currencyName = GetRewardCurrencyName();
            // Stays 0 if no handler answers during Publish.
            var currentAmount = 0;

            EventBus.Instance.Publish<Currencies.CurrenciesChannel.GetAvailableCurrencyByName>(new Currencies.CurrenciesChannel.GetAvailableCurrencyByName(currencyName, delegate (int currencyAmount, int timestamp) {
                currentAmount = currencyAmount;
            }));

            holder.ForceSetCurrentAmount(currencyName, currentAmount);
        }

        private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
        {
            balanceBlocker.SetActive(e.bubbleOpened);
        }

        public void OnShopBlockerClick()
        {
            EventBus.Instance.Publish<ShopChannel.ShopBlockerPressed>(new ShopChannel.ShopBlockerPressed());
        }

        #region Pack Collection
        public override void CollectFreeCurrency()
        {
            // Raised before the base claim so input is blocked from the moment of claiming.
            balanceBlocker.SetActive(true);
            base.CollectFreeCurrency();
        }
        #endregion

        protected override bool HasBalanceHolder()
        {
            return true;
        }
    }
}
