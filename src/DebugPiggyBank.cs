/*
 * In debug builds, adds debug-menu entries for the piggy bank by publishing AddDebugFunction
 * events on the inherited eventBus. Amount entries publish a CurrencyPackReceived on the global
 * bus and then an UpdateCurrencyQuantity with source Debug. The purchase-number entries write one
 * player pref key. Start adds the entries only if the PiggyBankManager provider handler has
 * already stored the manager when it checks, right after subscribing; otherwise the component
 * disables itself.
 */
using Jalbelio.Events;
using Jalbelio.PiggyBank;
using System;

public class DebugPiggyBank : Jalbelio.Base.LanmeLia
{
    private PiggyBankManager piggyBankManager;

    void Start()
    {
        // Returns before base.Start, so in other builds nothing subscribes or registers.
        if (!UnityEngine.Debug.isDebugBuild) { return; }

        base.Start();

        Jalbelio.Events.EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PiggyBankManager>>(this, delegate (StickyChannel.ProviderRequestAsync<PiggyBankManager> ev)
        {
            piggyBankManager = ev.instance;
        });

        // Checked straight after AddListener, so this passes only if the handler has already run
        // by now.
        if (piggyBankManager != null)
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
        // Clearing subtracts a fixed 10,000,000 instead of setting zero, and no pack event is sent
        // for it.
        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Clear Piggy Bank", function = () => {				
			eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.PiggyBank>(-10000000, Jalbelio.Currencies.CurrencyUpdateSource.Debug, null));
		} });

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Piggy Bank +1", function = () => {				
			// The pack event goes first, then the quantity change of 1.
			Jalbelio.Events.EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Jalbelio.Currencies.Currency.PiggyBank>(UnityEngine.Vector3.zero));
			eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.PiggyBank>(1, Jalbelio.Currencies.CurrencyUpdateSource.Debug, null));
		} });

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Piggy Bank +10", function = () => {				
			Jalbelio.Events.EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Jalbelio.Currencies.Currency.PiggyBank>(UnityEngine.Vector3.zero));
			eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.PiggyBank>(10, Jalbelio.Currencies.CurrencyUpdateSource.Debug, null));
		} });

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Piggy Bank +100", function = () => {				
			Jalbelio.Events.EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Jalbelio.Currencies.Currency.PiggyBank>(UnityEngine.Vector3.zero));
			eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.PiggyBank>(100, Jalbelio.Currencies.CurrencyUpdateSource.Debug, null));
		} });

        // Takes text from the debug field. Int32.TryParse accepts a sign, so a negative value
        // subtracts, and text that doesn't parse or overflows Int32 does nothing.
        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunctionWithParam() { name = "Piggy Bank/Piggy Bank +input", functionWithParam = (value) => {
            int number = 0;
            if(Int32.TryParse(value, out number))
            {
                Jalbelio.Events.EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Jalbelio.Currencies.Currency.PiggyBank>(UnityEngine.Vector3.zero));
			    eventBus.Publish(new Jalbelio.Currencies.CurrenciesChannel.UpdateCurrencyQuantity<Jalbelio.Currencies.Currency.PiggyBank>(number, Jalbelio.Currencies.CurrencyUpdateSource.Debug, null));
            }
		} });

        // The five purchase-number entries and the reset all write the same key, with values 1 to
        // 5 and 0.
        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Purchase Number 1", function = () => {
			string piggybankPurchaseNumber = "ppKeyPiggyBankPurchaseNumber";
            MHPlayerPrefs.SetPref(piggybankPurchaseNumber, 1); } });

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Purchase Number 2", function = () => {
			string piggybankPurchaseNumber = "ppKeyPiggyBankPurchaseNumber";
            MHPlayerPrefs.SetPref(piggybankPurchaseNumber, 2); }});

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Purchase Number 3", function = () => {
			string piggybankPurchaseNumber = "ppKeyPiggyBankPurchaseNumber";
            MHPlayerPrefs.SetPref(piggybankPurchaseNumber, 3); } });

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Purchase Number 4", function = () => {
			string piggybankPurchaseNumber = "ppKeyPiggyBankPurchaseNumber";
            MHPlayerPrefs.SetPref(piggybankPurchaseNumber, 4); }});

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Purchase Number 5", function = () => {
			string piggybankPurchaseNumber = "ppKeyPiggyBankPurchaseNumber";
            MHPlayerPrefs.SetPref(piggybankPurchaseNumber, 5); }});

        eventBus.Publish(new Jalbelio.Events.DebugChannel.AddDebugFunction() { name = "Piggy Bank/Reset Purchase Number", function = () => {
			string piggybankPurchaseNumber = "ppKeyPiggyBankPurchaseNumber";
            MHPlayerPrefs.SetPref(piggybankPurchaseNumber, 0); }});
    }
}
