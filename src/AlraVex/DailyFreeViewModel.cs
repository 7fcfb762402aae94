/*
 * View model for the daily free pack, reusing the base lock and button wiring. AttachPackage
 * stores the package before calling Init, because MySpecialInit reads the package's first product
 * to fill the quantity and the singular or plural currency label. Claiming publishes the same
 * PurchaseStart event as a paid pack.
 */
namespace AlraVex
{
    using UnityEngine;
    using Logger = global::Logger;
    using UnityEngine.UI;

    using DRADAFEN;
    using Jalbelio.Events;
    using Jalbelio.Currencies.Rewards;

    public class DailyFreeViewModel : BasePackageVM, IPoolRelease
    {
        public Text currency_name;
        public string currency_text_singular;
        public string currency_text_plural;

        // VARIABLES ------------------------------------------------------------

        private FreeMagicCooldown rewardDaily;

        // METHODS --------------------------------------------------------------
        #region INITIALISATION

        protected override void MySpecialInit()
        {
            if (quantity != null)
            {
                // The quantity is read only at init; a reused object reads it again only after
                // ReleaseObject has cleared initialized.
                packageQunatity = package.GetFirstProduct().GetQuantity();
                quantity.text = packageQunatity.ToString();

                if (currency_name != null)
                {
                    // Exactly 1 uses the singular key; 0 and every other count use the plural key.
                    if (packageQunatity == 1)
                    {
                        currency_name.text = Language.Get(currency_text_singular);
                    }
                    else
                    {
                        currency_name.text = Language.Get(currency_text_plural);
                    }
                }
            }
        }

        public void AttachPackage(CurrencyPackage package)
        {
            this.package = package;
            Init();
        }

        #endregion

        #region PROPERTIES

        protected override void BuyProduct()
        {
            // Without an attached package, for example after ReleaseObject has cleared it, no
            // throttle is built and no event is sent.
            if (package == null)
            {
                return;
            }

            if (clickLock.Length > 0)
            {
                Logger.Info("Ignore click on buy - because we have lock " + clickLock);
                return;
            }

            if (callback == null)
            {
                // Publishing PurchaseStart also locks every pack listening through the base
                // handler, this one included.
                callback = new ThrottleCallback(() =>
                {
                    // Send the clicked purchase package
                    EventBus.Instance.Publish(new IAPChannel.PurchaseStart(package));

                }, "ClaimDailyFreeMagic");

                callback.throttleTime = 1;
            }

            callback.Trigger();
        }
        #endregion

        #region GENERAL METHODS

        public void ReleaseObject()
        {
            // Shows the separator again in case HideSeparatorLine hid it for the last pack.
            packSeperator.SetActive(true);

            package = null;
            callback = null;

            buyButton.onClick.RemoveAllListeners();
            clickableArea.onClick.RemoveAllListeners();

            clickLock = string.Empty;
            // need to do this for it to be reinited once we've reused this from the pool
            initialized = false;

            // Stop any listening
            EventBus.Instance.RemoveAllListeners(this);

            PoolManager.ReleaseObject(gameObject);
        }
        #endregion
    }
}
