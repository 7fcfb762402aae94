/*
 * Decides whether the welcome gift may be offered, and grants it. The constructor gathers the CIL
 * manager, FTUE storage, tower storage and stats manager from provider events, and each arrival or
 * CIL document update retries Ready; once all required parts are present it registers its claim
 * listener and publishes itself so the navigation node and the debug tools can use it. IsValid
 * chains the enable flag, the one-time FTUE check, register age, a zero Magic balance and the
 * played-round count. AlertIconShown moves the welcome_gift step from 0 to 1, and
 * WelcomeGiftModalOpened moves it to 3 and grants the reward.
 */
using UnityEngine;

using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Base;

using Jalbelio.Currencies;
using Jalbelio.Framework.FTUE;

namespace Jalbelio.Shops.Gift
{
    public class WelcomeGiftManager : Jalbelio.Base.BelriLin
    {
        private WelcomeGiftModule module;
        private IFtueStorage ftueStorage;
        private CILManager cilManager;
        private PlayerStorageTowerBase towerStorage;
        private StatsManager statsManager;
        
        /// <summary>
        /// Guards Ready so the listeners are added and the provider event is published once.
        /// </summary>
        private bool isReady = false;
        public static bool useLocalTime = false;

        public WelcomeGiftManager()
        {
            module = GetMHModule<WelcomeGiftModule>();

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, delegate (StickyChannel.ProviderRequestAsync<CILManager> e) {
                cilManager = e.instance;
                Ready();
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate (StickyChannel.ProviderRequestAsync<IFtueStorage> e) {
                ftueStorage = e.instance;
                Ready();
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, delegate (StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase> ev) {
                towerStorage = ev.instance;
                Ready();
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, delegate (StickyChannel.ProviderRequestAsync<StatsManager> ev) {
                statsManager = ev.instance;
                Ready();
            });

            EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, delegate (CilEventChannel.DocumentUpdate e)
            {
                if (cilManager == null)
                {
                    // An instance from a provider event takes precedence; the document update only
                    // fills the field while it is still empty.
                    this.cilManager = e.cilManager;
                }

                Ready();
            });
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftModalClaimed);
        }

        private void Ready()
        {
            // The CIL manager must also be active with a loaded document, since
            // IsRegisterDateValid reads its dates from currentDocument.
            if (isReady || ftueStorage == null || cilManager == null || cilManager.currentDocument == null || !cilManager.isActive || !StorageReady())
            {
                return;
            }

            isReady = true;
            AddListeners();
            EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<WelcomeGiftManager>>(new StickyChannel.ProviderRequestAsync<WelcomeGiftManager>(this));
        }
        
        private bool StorageReady()
        {
            // Only the storage chosen by use_tower_storage is required, matching the one
            // IsRoundValid reads.
            if (module.use_tower_storage.AsBool)
            {
                return towerStorage != null;
            }

            return statsManager != null;
        }
        #region Logic

        public bool IsValid()
        {
            if (!isReady || !module.enabled.AsBool)
            {
                return false;
            }

            if (!IsFTUEStepValid())
            {
                return false;
            }

            if (!IsRegisterDateValid())
            {
                return false;
            }

            if (!IsMagicQuantityValid())
            {
                return false;
            }

            if (!IsRoundValid())
            {
                return false;
            }

            return true;
        }

        private bool IsFTUEStepValid()
        {
            // Shows only one time
            return ftueStorage.HasFinished("welcome_gift") == false;
        }

        /// <summary>
        /// Example with the default limit of 48: a response date 30 hours after registration passes
        /// and 49 hours fails; exactly 48 still passes because only greater-than rejects. Both
        /// times come from the current CIL document, so the device clock plays no part.
        /// </summary>
        private bool IsRegisterDateValid()
        {
            double didUnixMS = cilManager.currentDocument.GetRegisterDate();
            System.DateTime didDateTimeUtc = DateTimeUtil.UnixTimeStampToDateTimeUtc(didUnixMS);

            double now = cilManager.currentDocument.GetResponseDate();
            System.DateTime nowDateTimeUtc = DateTimeUtil.UnixTimeStampToDateTimeUtc(now);
            if ((nowDateTimeUtc - didDateTimeUtc).TotalHours > module.max_hours_after_register.AsInt)
            {
                return false;
            }

            return true;
        }

        private bool IsMagicQuantityValid()
        {
            // Stays 0 if no handler answers the request during Publish, and in that case the check
            // passes.
            var availableMagic = 0;

            EventBus.Instance.Publish<CurrenciesChannel.GetAvailableCurrency<Currency.Magic>>(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(delegate (int quantity, int timestamp) {
                availableMagic = quantity;
            }));

            // The gift is offered only to players who hold no Magic at all.
            return availableMagic == 0;
        }

        private bool IsRoundValid()
        {
            // With the default minimum of 5, a player with 4 rounds fails and one with 5 passes.
            if (module.use_tower_storage.AsBool)
            {
                return towerStorage.TotalRoundsPlayed >= module.minimum_finished_rounds.AsInt;
            }

            return statsManager.GetNumPlayedGames() >= module.minimum_finished_rounds.AsInt;
        }

        public void AlertIconShown()
        {
            // Only a call while the step is below 1 announces availability and moves it to step 1;
            // later calls change nothing.
            if (ftueStorage.GetStepFor("welcome_gift") < 1)
            {
                EventBus.Instance.Publish<ShopChannel.WelcomeGiftAvailable>(new ShopChannel.WelcomeGiftAvailable());
                ftueStorage.SetStepFor(1, "welcome_gift");
            }
        }

        public void WelcomeGiftModalOpened(ShopChannel.WelcomeGiftModalOpened.Source source = ShopChannel.WelcomeGiftModalOpened.Source.Icon)
        {
            // Steps 0 and 1 pass; afterwards the step is 3 and the entry is finished, so the grant
            // cannot repeat and IsFTUEStepValid turns false.
            if (ftueStorage.GetStepFor("welcome_gift") < 2)
            {
                EventBus.Instance.Publish<ShopChannel.WelcomeGiftModalOpened>(new ShopChannel.WelcomeGiftModalOpened(source));
                ftueStorage.SetStepFor(3, "welcome_gift");
                ftueStorage.SetFinished(true, "welcome_gift");
                // The reward is credited here, when the modal opens, not when the player claims
                // it.
                EventBus.Instance.Publish<CurrenciesChannel.UpdateCurrencyByName>(new CurrenciesChannel.UpdateCurrencyByName(module.GetCurrencyName(), module.currency_quantity.AsInt, CurrencyUpdateSource.WelcomeGift));
            }
        }

        private void AtGiftModalClaimed(ShopChannel.GiftModalClaimed e)
        {
            if (e.giftType != GiftModal.GiftType.Welcome)
            {
                return;
            }

            switch (e.currency)
            {
                case CurrencyName.Magic:
                    int currentMagic = 0;
                    EventBus.Instance.Publish<CurrenciesChannel.GetAvailableCurrency<Currency.Magic>>(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(delegate (int magic, int timestamp) {
                        currentMagic = magic;
                    }));
                    // Because the currency was already added on open, the balance animates from
                    // the current amount minus the reward up to the current amount; for example, 2
                    // Magic now with a reward of 2 animates from 0 to 2.
                    EventBus.Instance.Publish<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>>(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>(currentMagic - e.currencyQuantity, currentMagic, CurrencyUpdateSource.WelcomeGift));
                    break;
            }
        }

        public void Reset()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }

            ftueStorage.SetStepFor(0, "welcome_gift");
            ftueStorage.SetFinished(false, "welcome_gift");
        }
        #endregion
    }
}
