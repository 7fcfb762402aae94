/*
 * Adds diamond cheats to the debug menu, and only in debug builds: clear the balance, add ten, and
 * reset the daily free claim cooldown. Start gets the DiamondsManager through a provider request
 * on the event bus. If no manager arrives, the component disables itself. AddDebug publishes one
 * AddDebugFunction event per menu entry, and each entry's action publishes a currency update or
 * changes the cooldown.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;
using Jalbelio.Diamonds;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;
using UnityEngine.Events;

public class DebugDiamonds : LanmeLia
{
    private DiamondsManager diamondsManager;

    private void Start()
    {
        if (!Debug.isDebugBuild)
        {
            return;
        }

        base.Start();

        EventBus.Instance.AddListener<ProviderRequestAsync<DiamondsManager>>(this, (ProviderRequestAsync<DiamondsManager> ev) => {
            diamondsManager = ev.instance;
        });

        // The private field is only written by the listener above, so this check passes only if
        // the provider answered while AddListener ran.
        if (diamondsManager != null)
        {
            AddDebug();
        }
        else
        {
            enabled = false;
        }
    }

    protected void AddDebug()
    {
        eventBus.Publish(new AddDebugFunction() {
            name = "Diamonds/Clear diamonds",
            function = new UnityAction(() => {
                // The balance is cleared by subtracting a large fixed amount, not by reading the
                // current balance.
                eventBus.Publish(new UpdateCurrencyQuantity<Currency.Diamonds>(-10000000, CurrencyUpdateSource.Debug, null));
            })
        });

        eventBus.Publish(new AddDebugFunction() {
            name = "Diamonds/Diamonds +10",
            function = new UnityAction(() => {
                eventBus.Publish(new UpdateCurrencyQuantity<Currency.Diamonds>(10, CurrencyUpdateSource.Debug, null));
            })
        });

        // Whether daily free is active is checked once, at setup, so the cooldown entry is only
        // added if it was active then.
        if (GetMHModule<DiamondsMHModule>().IsFreeDailyActive()) {
            eventBus.Publish(new AddDebugFunction()
            {
                name = "Diamonds/Clear Diamonds DailyFree CD",
                function = new UnityAction(() => {
                    diamondsManager.GetDailyCooldown().SetLastClaim(90000);
                })
            });
        }
    }
}
