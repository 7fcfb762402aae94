/*
 * Keeps the on-screen diamond count in step with the DiamondsManager, and animates gains from the
 * place where they came from. Shop pack events record where a purchase started and whether it was
 * the daily free. Quantity updates then compare the displayed number with the manager's balance. A
 * gain starts the base class's count-up, and a loss is shown at once. When the icon animation
 * ends, it may show an interstitial, clears the source flags and announces that the diamond
 * animation finished.
 */
using AlraVex;
using UnityEngine;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Events;
using static Jalbelio.Currencies.CurrenciesChannel;
using CrossPromo;
using Jalbelio.Currencies;
using static CrossPromo.RalraLio;

namespace Jalbelio.Diamonds
{
    public class DiamondBalanceVM : BaseCurrencyBalanceVM
    {
        private DiamondsManager diamondsManager;

        protected override void AttachListenersAndGetAmount()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<DiamondsManager>>(this, (ProviderRequestAsync<DiamondsManager> ev) => {
                diamondsManager = ev.instance;
            });

            // -1 means no amount is known yet, so the first attach reads the balance from the
            // manager obtained just above.
            if(currentAmount == -1)
            {
                currentAmount = diamondsManager.GetAvailableCurrency();
            }

            EventBus.Instance.AddListener<UpdateCurrencyQuantity<Currency.Diamonds>>(this, AtDiamondsQuantityUpdate);
            EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.Diamonds>>(this, AtDiamondsPackReceived);
            EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.PiggyBank>>(this, AtPiggyBankPackReceived);
            // In debug builds with fakePurchaseTest set, a 200-diamond debug update is replayed
            // from the origin. AnimationForIconsFinished replays it again, so the animation loops.
            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                startPosition = Vector3.zero;
                isFromDailyFree = false;
                AtDiamondsQuantityUpdate(new UpdateCurrencyQuantity<Currency.Diamonds>(200, CurrencyUpdateSource.Debug, null));
            }
        }

        /// <summary>
        /// These handlers only record the origin and the daily-free flag; the following quantity
        /// update uses them for the animation.
        /// </summary>
        protected void AtDiamondsPackReceived(ShopChannel.CurrencyPackReceived<Currency.Diamonds> e)
        {
            startPosition = e.packPosition;
            isFromDailyFree = e.withDailyFree;
        }

        protected void AtPiggyBankPackReceived(ShopChannel.CurrencyPackReceived<Currency.PiggyBank> e)
        {
            startPosition = e.packPosition;
            isFromDailyFree = e.withDailyFree;
        }

        protected void AtDiamondsQuantityUpdate(UpdateCurrencyQuantity<Currency.Diamonds> updateEv)
        {
            // Updates that arrive during purchaseInprogress are dropped and not queued.
            if (purchaseInprogress)
            {
                return;
            }

            // Updates from QuestsV2 animate without waiting for a start position; all other
            // sources wait.
            if (updateEv.source == CurrencyUpdateSource.QuestsV2)
            {
                UpdateTheCurrencyUI(false);
            }
            else
            {
                UpdateTheCurrencyUI(true);
            }
        }

        protected override void AnimationForIconsFinished()
        {
            // An interstitial is shown only after a daily free claim, and only if one is available
            // for that zone.
            if (isFromDailyFree && MHCrossPromo.GetInstance().HasAnyValidInterstitials(PlacementZone.INTERSTITIAL_AFTER_MAGIC_FREE))
            {
                MHCrossPromo.GetInstance().ShowAnyInterstitialType(PlacementZone.INTERSTITIAL_AFTER_MAGIC_FREE);
            }
            isFromDailyFree = false;
            isFromConversion = false;
            EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>(false));

            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                AtDiamondsQuantityUpdate(new UpdateCurrencyQuantity<Currency.Diamonds>(200, CurrencyUpdateSource.Debug, null));
            }
        }

        protected override void UpdateTheCurrencyUI(bool waitForStartPosition)
        {
            // The displayed text is the baseline. For example, if 50 is shown and the balance is
            // 80, +30 is animated; if the balance is 20, the text is set to 20 directly.
            int currentDisplayedAmount = int.Parse(amount.text);
            int difference = diamondsManager.GetAvailableCurrency() - currentDisplayedAmount;
            if (difference == 0) {
                return;
            }
            if(difference > 0){
                StartCoroutine(AddToQuantityText(difference, fakePurchaseTest ? 200 : diamondsManager.GetAvailableCurrency(), waitForStartPosition));
            }
            else {
                currentAmount = diamondsManager.GetAvailableCurrency();
                amount.text = currentAmount.ToString();
            }
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }
    }
}
