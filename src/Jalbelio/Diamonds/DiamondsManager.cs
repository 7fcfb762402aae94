/*
 * Manages the Diamonds currency on top of CurrencyWithTimestampManager, supplying its storage
 * keys, its starting amount from the module, and its timestamp rule. When the module is missing or
 * disabled, construction does nothing beyond the base constructor. Otherwise it converts any
 * stored tournament-without-cooldown quantity into diamonds, attaches listeners, and announces
 * itself through ProviderRequestAsync. It also waits for a Diamonds-to-Magic converter to be
 * provided the same way.
 */
using System;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Navigation;

namespace Jalbelio.Diamonds
{
    public class DiamondsManager : CurrencyWithTimestampManager<Currency.Diamonds>
    {
        public const string diamondsQuantityKey = "ppKeyDiamondsQuantity";
        private const string diamondsLastUpdateTimeKey = "ppKeyDiamondsLastUpdate";

        DiamondsMHModule module;
        public Jalbelio.Currencies.Converters.ICurrencyConverter converter;

        public DiamondsManager() : base ()
        {
            module = Jalbelio.Base.BelriLin.GetMHModule<DiamondsMHModule>();
            
            // Returning early leaves converter unset and skips the provider announcement.
            if (module == null || !module.enabled.AsBool)
                return;

            ConvertTWNCD();
            AttachListeners();
            
            EventBus.Instance.Publish(new ProviderRequestAsync<DiamondsManager>(this));

            EventBus.Instance.AddListener<ProviderRequestAsync<Jalbelio.Currencies.Converters.CurrencyConverter<Currency.Diamonds, Currency.Magic>>>(this, (e) =>
            {
                converter = e.instance;
            });
        }

        protected override CurrencyName GetCurrencyName()
        {
            return CurrencyName.Diamonds;
        }

        protected override string GetCurrencyKey()
        {
            return diamondsQuantityKey;
        }

        protected override string GetCurrencyTimestampKey()
        {
            return diamondsLastUpdateTimeKey;
        }

        protected override int GetStartingAmount()
        {
            return module.install_quantity.AsInt;
        }

		/// <summary>
		/// When the base class reports that there is not enough currency, the magic shop meta
		/// screen opens.
		/// </summary>
		protected override void CheckAvailableCurrencyFailed ()
		{
			EventBus.Instance.Publish (new NavigationChannel.Open (new AlraVex.DrabeLia.MagicShopMetaScreen()));
		}

        /// <summary>
        /// With useTimestamp off every incoming timestamp is accepted; with it on, the base class
        /// decides.
        /// </summary>
        protected override bool IsTimestampValid(int newTimestamp, int currentTimestamp)
        {
            if (module.useTimestamp.AsBool)
                return base.IsTimestampValid(newTimestamp, currentTimestamp);

            return true;
        }

        private void ConvertTWNCD()
        {
            try
            {
                if (module == null || !module.enabled.AsBool || !module.convertTWNCD.AsBool)
                    return;

                int tourNoCDQty = MHPlayerPrefs.GetPref("ppKeyTournamentWithoutCooldownQuantity", 0);

				if (tourNoCDQty > 0)
				{
					// Example: a stored quantity of 3 at the default rate of 5 adds 15 diamonds.
					// The pref is then zeroed, so a later run does not convert the same quantity
					// again.
					AddCurrency(tourNoCDQty * module.TWNCDToDiamondsConversionRate.AsInt, CurrencyUpdateSource.InstallConversion);
					MHPlayerPrefs.SetPref("ppKeyTournamentWithoutCooldownQuantity", 0);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        FreeDiamondsCooldown cooldown;
        /// <summary>
        /// Creates the cooldown on first use, but only while free daily diamonds are active.
        /// Otherwise it returns null or the cooldown created earlier, and any exception is logged
        /// before the current value is returned.
        /// </summary>
        public FreeDiamondsCooldown GetDailyCooldown()
        {
            try
            {
                if (cooldown == null && module.IsFreeDailyActive())
                {
                    cooldown = new FreeDiamondsCooldown();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return cooldown;
        }
    }
}
