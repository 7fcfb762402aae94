/*
 * Keeps a count of tournaments without cooldown in MHPlayerPrefs and answers currency requests for
 * it over the global EventBus. Start registers the currency listeners, plus one that captures the
 * ITimestampManager when a provider event delivers it, and then publishes this instance as a
 * provider. Each query reads the stored count through GetAvailableFreeTournaments, which writes
 * zero to the key on first read. Replies go through the event's callback with the count and a
 * timestamp.
 */
using UnityEngine;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.TimestampManager;
using Jalbelio.Events;

namespace AlraVex
{
    public class TournamentWithoutCooldownManager : LanmeLia
    {
        /// <summary>
        /// Storage key for the count; every read and write in this class goes through it.
        /// </summary>
        public const string freeTournamentsQuantityKey = "ppKeyTournamentWithoutCooldownQuantity";
        private const int startingFreeTournamentsQuantity = 0;
        private ITimestampManager timestampManager;

        private void Start()
        {
            base.Start();
            AttachListeners();
            // Announces this manager as a provider only after its own listeners are in place.
            eventBus.Publish(new StickyChannel.ProviderRequestAsync<TournamentWithoutCooldownManager>(this));
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown>>(this, AtVerifyFreeTournaments);
            EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(this, AtUpdateFreeTournaments);
            EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrency<Currency.TournamentWithoutCooldown>>(this, AtGetFreeTournaments);
            EventBus.Instance.AddListener<CurrenciesChannel.GetAvailableCurrencyByName>(this, AtGetFreeTournamentsByName);

            // Until this event arrives, timestampManager stays null and GetCurrentTimestamp falls
            // back to the local UTC clock.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ITimestampManager>>(this, (e) => {
                timestampManager = e.instance;
            });
        }

        private void AtVerifyFreeTournaments(CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown> e)
        {
            if (e.callback != null)
            {
                e.callback.Invoke(CheckAvailableFreeTournaments());
            }
            else
            {
                // With no callback the check still runs, which writes the starting value if the
                // count was never stored.
                CheckAvailableFreeTournaments();
            }
        }

        private void AtUpdateFreeTournaments(CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> e)
        {
            // The quantity is added before the callback runs, so the reply reports the updated
            // count.
            AddFreeTournaments(e.quantity);
            if (e.callback != null)
            {
                e.callback.Invoke(GetAvailableFreeTournaments(), GetCurrentTimestamp());
            }
        }

        private void AtGetFreeTournaments(CurrenciesChannel.GetAvailableCurrency<Currency.TournamentWithoutCooldown> e)
        {
            if (e.callback != null)
            {
                e.callback.Invoke(GetAvailableFreeTournaments(), GetCurrentTimestamp());
            }
        }

        private void AtGetFreeTournamentsByName(CurrenciesChannel.GetAvailableCurrencyByName ev)
        {
            // This listener receives requests for every currency name, so any name other than
            // TournamentWithoutCooldown is ignored.
            if (ev.callback != null && ev.currency == CurrencyName.TournamentWithoutCooldown)
            {
                ev.callback.Invoke(GetAvailableFreeTournaments(), GetCurrentTimestamp());
            }
        }

        public bool CheckAvailableFreeTournaments()
        {
            int availableTournaments = GetAvailableFreeTournaments();
            return availableTournaments > 0;
        }

        protected void AddFreeTournaments(int quantity)
        {
            int availableTournaments = GetAvailableFreeTournaments();
            availableTournaments += quantity;
            // Negative quantities spend tournaments, and the total is clamped at zero: 2 plus -5
            // gives 0, not -3.
            availableTournaments = Mathf.Max(0, availableTournaments);

            MHPlayerPrefs.SetPref(freeTournamentsQuantityKey, availableTournaments);
        }

        public int GetAvailableFreeTournaments()
        {
            // -1 is the default when the key is absent; that case stores the starting value of 0
            // and returns it, and a stored -1 is handled the same way.
            int availableTournaments = MHPlayerPrefs.GetPref(freeTournamentsQuantityKey, -1);
            if (availableTournaments == -1)
            {
                MHPlayerPrefs.SetPref(freeTournamentsQuantityKey, startingFreeTournamentsQuantity);
                return startingFreeTournamentsQuantity;
            }
            return availableTournaments;
        }

        private int GetCurrentTimestamp()
        {
            // Uses the server timestamp when a timestamp manager has been received, otherwise
            // DateTimeUtil's Unix UTC time.
            return (timestampManager != null)
                ? timestampManager.GetServerTimestamp()
                : DateTimeUtil.GetUnixTimestampUtc();
        }
    }
}
