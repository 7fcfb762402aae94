/*
 * In debug builds only, adds three debug menu entries that publish TournamentWithoutCooldown
 * quantity updates of -10000000, +1 and +10.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Currencies;

public class TournamentWithoutCooldownDebug : LanmeLia {
	void Start () {
		// Outside debug builds it returns before base.Start, so nothing is registered.
		if (!Debug. isDebugBuild) { return; }
		
		base.Start ();
		AddDebug ();
	}

	protected void AddDebug () {
		eventBus.Publish (new DebugChannel.AddDebugFunction {
			name = "TWNCD/Clear TWNCD",
			function = () => eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(-10000000, CurrencyUpdateSource.Debug))
		});
		eventBus.Publish (new DebugChannel.AddDebugFunction {
			name = "TWNCD/TWNCD +1",
			function = () => eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(1, CurrencyUpdateSource.Debug))
		});
		// Despite its TWC label, this entry publishes the TournamentWithoutCooldown currency like
		// the others.
		eventBus.Publish (new DebugChannel.AddDebugFunction {
			name = "TWNCD/TWC +10",
			function = () => eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(10, CurrencyUpdateSource.Debug))
		});
	}
}
