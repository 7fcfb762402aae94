/*
 * Binds the base balance animation to the Magic currency: it takes the MagicManager from a
 * provider event, seeds the amount from it and reacts to quantity, forced-value, pack-received and
 * visual-update events. Pack events only record where the gain came from and why; quantity events
 * then compare the label with the manager's total and either animate the gain or drop straight
 * down. When the icons finish it publishes CurrencyAnimationFinished and may show a cross-promo
 * interstitial after a daily free claim.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace AlraVex
{
    public class MagicBalanceVM : BaseCurrencyBalanceVM
    {
        private MagicManager magicManager;

        protected override void AttachListenersAndGetAmount()
        {
            // The provider callback stores the manager that the amount read below and every later
            // update call use.
            eventBus.AddListener<ProviderRequestAsync<MagicManager>>(this, ev => { this.magicManager = ev.instance; });
            // Get current amount from the magic manager
            if (currentAmount == -1)
            {
                currentAmount = magicManager.GetAvailableCurrency();
            }

            eventBus.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>>(this, AtMagicQuantityUpdate);
            eventBus.AddListener<CurrenciesChannel.SetAvailableCurrencyByName>(this, AtMagicForcedToValue);
            eventBus.AddListener<ShopChannel.CurrencyPackReceived<Currency.Magic>>(this, AtMagicPackReceived);
            eventBus.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>>(this, AtMagicVisualQuantityUpdate);

            // Testing purposes only to check the animations in Editor
            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                startPosition = Vector3.zero;
                isFromDailyFree = false;

                AtMagicQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(
                        200,
                        CurrencyUpdateSource.Debug,
                        null
                    )
                );
            }
        }

        /// <summary>
        /// Records the start point and gain source for the next animation; it starts nothing
        /// itself.
        /// </summary>
        protected void AtMagicPackReceived(ShopChannel.CurrencyPackReceived<Currency.Magic> e)
        {
            startPosition = e.packPosition;
            isFromDailyFree = e.withDailyFree;
            isFromConversion = e.fromConversion;
        }

        protected void AtMagicQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> updateEv)
        {
            if (purchaseInprogress)
            {
                return;
            }

            // Quest rewards read startPosition before the short wait, all other sources after it.
            if (updateEv.source == CurrencyUpdateSource.QuestsV2)
            {
                UpdateTheCurrencyUI(false);
            }
            else
            {
                UpdateTheCurrencyUI(true);
            }
        }

        /// <summary>
        /// Resets the label to the event's old value so the following update animates the whole
        /// change up to the manager's total.
        /// </summary>
        protected void AtMagicVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic> updateEv)
        {
            if (purchaseInprogress)
            {
                return;
            }

            currentAmount = updateEv.oldValue;
            amount.text = updateEv.oldValue.ToString();
            UpdateTheCurrencyUI(true);
        }

        /// <summary>
        /// Shows the forced value at once with no animation; events for other currencies are
        /// ignored.
        /// </summary>
        protected void AtMagicForcedToValue(CurrenciesChannel.SetAvailableCurrencyByName e)
        {
            if (e.currency == CurrencyName.Magic)
            {
                this.currentAmount = e.quantity;
                this.amount.text = e.quantity.ToString();
            }
        }

        /// <summary>
        /// Compares the number shown in the label, not the field, with the manager. Example: label
        /// 120 and manager 150 give a gain of 30, animated up to 150; a manager value of 100
        /// instead sets the label to 100 with no icons.
        /// </summary>
        protected override void UpdateTheCurrencyUI(bool waitForStartPosition)
        {
            int currentAmount = int.Parse(amount.text);
            int currencyToAdd = magicManager.GetAvailableCurrency() - currentAmount;

            if (currencyToAdd == 0)
            {
                return;
            }

            if (currencyToAdd > 0)
            {
                // In fake purchase test mode the target is fixed at 200.
                StartCoroutine(AddToQuantityText(currencyToAdd, fakePurchaseTest ? 200 : magicManager.GetAvailableCurrency(), waitForStartPosition));
            }
            else
            {
                this.currentAmount = magicManager.GetAvailableCurrency();
                amount.text = this.currentAmount.ToString();
            }
        }

        protected override void AnimationForIconsFinished()
        {
            if (isFromDailyFree && CrossPromo.MHCrossPromo.GetInstance().HasAnyValidInterstitials(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_MAGIC_FREE))
            {
                CrossPromo.MHCrossPromo.GetInstance().ShowAnyInterstitialType(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_MAGIC_FREE);
            }

            // The published flag is false for daily free or conversion gains and true for any
            // other gain.
            if (isFromDailyFree || isFromConversion)
            {
                eventBus.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Magic>(false));
            }
            else
            {
                eventBus.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Magic>(true));
            }

            // Cleared so the next gain is not treated as daily free or conversion unless a new
            // pack event says so.
            isFromDailyFree = false;
            isFromConversion = false;

            // Testing purposes only to check the animations in Editor
            if (fakePurchaseTest && Debug.isDebugBuild)
            {
                AtMagicQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(
                        200,
                        CurrencyUpdateSource.Debug,
                        null
                    )
                );
            }
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }
    }
}
