/*
 * Pays out the piggy bank's stored amount by converting it to diamonds. InitStorage subscribes to
 * provider requests for the piggy bank storage and the PiggyBank-to-Diamonds converter, and keeps
 * whatever instances arrive. Both constructors call it, and Consume calls it again.
 * AddCurrencyFromPiggyBank needs both instances: it raises the storage's purchase count, copies
 * the stored amount into quantity and hands that amount to the converter.
 */
using System.Linq;
using AlraVex;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

namespace DRADAFEN
{
    public class PiggyBankProduct : IAPProduct
    {
        private UserManager userManager;
        private PiggyBankStorageBase storage;
        private ICurrencyConverter converter;

        public PiggyBankProduct(string name = "") : base(name)
        {
            currencyName = CurrencyName.PiggyBank;
            InitStorage();
        }

        public PiggyBankProduct(int quantity, string name = "") : base(name)
        {
            currencyName = CurrencyName.PiggyBank;
            this.quantity = quantity;
            InitStorage();
        }

        /// <summary>
        /// Subscribes only while the matching field is still null, so a later call can pick up a
        /// provider missing at construction. Each such call adds another listener.
        /// </summary>
        void InitStorage()
        {
            if (storage == null)
            {
                EventBus.Instance.AddListener<ProviderRequestAsync<PiggyBankStorageBase>>(this, e =>
                {
                    storage = e.instance;
                });
            }

            if (converter == null)
            {
                EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currency.PiggyBank, Currency.Diamonds>>>(this, e =>
                {
                    converter = e.instance;
                });
            }
        }

        public override void Consume(PurchaseResult result)
        {
            // Canceled and failed return before InitStorage, so they neither grant nor
            // resubscribe.
            if (result == PurchaseResult.canceled || result == PurchaseResult.failed)return;

            InitStorage();
            
            switch (result)
            {
                case PurchaseResult.notValid:
                case PurchaseResult.skippedFlow:
                    AddCurrencyFromPiggyBank();
                    break;

                case PurchaseResult.success:
                    AddCurrencyFromPiggyBank();
                    break;
            }
        }

        protected void AddCurrencyFromPiggyBank()
        {
            this.Log("Add Currency from Piggy Bank " + quantity);

            if (storage != null)
            {
                // The purchase count is raised before the converter check, so it rises even when
                // the exception below follows.
                storage.PiggyBankPurchaseNumber++;

                if (converter != null)
                {
                    // quantity is overwritten with the stored amount, so the constructor's
                    // quantity shows only in the log line above.
                    quantity = storage.PiggyBankQuantity;
                    converter.Convert(storage.PiggyBankQuantity);
                }
                else
                {
                    throw new UnityException("Converter is null in PiggyBankProduct");
                }
            }
            else
            {
                // Missing storage is only logged: nothing is granted and no exception is thrown,
                // unlike a missing converter.
                Debug.LogError("Storage is null!");
            }
        }
    }
}
