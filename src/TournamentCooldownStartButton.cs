/*
 * Button that lets the player skip the tournament cooldown. Start caches the tournament module and
 * manager and writes the cost label. Clicks go through a throttle into DoTheDo, which clears the
 * cooldown for free when cooldown is disabled or already over. Otherwise it spends a
 * free-tournament ticket, or else the primary currency. Every path that clears the cooldown ends
 * by publishing CooldownFinished, which the lose modal listens for to close.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Diamonds;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Currencies;

public class TournamentCooldownStartButton : LanmeLia, IPointerClickHandler
{
	protected TournamentManagerMHModule tournamentModule;
	protected ThrottleCallback eventTrigger;
	protected AlraVex.TournamentManager tm;
	public Text costText;

	void Start()
	{
		base.Start();

		tournamentModule = GetMHModule<TournamentManagerMHModule>();

		EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(
			this,
			delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager> ev)
			{
				tm = ev.instance as AlraVex.TournamentManager;
			});
		// Called after the subscription, so overrides can read modules cached above.
		CostInfo();
	}

	public void OnPointerClick(PointerEventData data)
	{
		// Created once and reused, so repeated clicks share one throttle.
		if (eventTrigger == null)
		{
			eventTrigger = new ThrottleCallback(DoTheDo, "TournamentCooldownStartButton");
		}
		eventTrigger.Trigger();
	}

	protected void DoTheDo()
	{
		if (tm == null)
		{
			throw new UnityEngine.UnityException("TournamentCooldownStartButton has no tournamentManager");
		}

		//cooldown disabled
		if (tournamentModule != null && !tournamentModule.cooldown_enabled.AsBool)
		{
			tm.ResetCooldown();
			EventBus.Instance.Publish<TournamentChannel.CooldownFinished>(new TournamentChannel.CooldownFinished());
		}
		//cooldown is over
		else if (tm.GetCooldownSecondsRemained() == 0)
		{
			tm.ResetCooldown();
			EventBus.Instance.Publish<TournamentChannel.CooldownFinished>(new TournamentChannel.CooldownFinished());
		}
		//starts with tournaments without cooldown, first
		else if (!StartTournamentWithTournamentWithoutCooldown())
		{
			StartTournamentWithPrimaryCurrency();
		}
	}

	protected virtual void CostInfo()
	{
		costText.text = Language.Get("COSTS_TEXT",
			new System.Collections.Generic.Dictionary<string, string>()
				{
					{"quantity", "1"}
				});
	}

	protected virtual void StartTournamentWithPrimaryCurrency()
	{
		EventBus.Instance.Publish<TournamentChannel.TournamentOriginChanged>(
			new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentCooldown));

		// The cost is one Magic, matching the "1" written by CostInfo; when the player lacks Magic
		// nothing happens.
		EventBus.Instance.Publish<CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>>(
			new CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>(
				delegate(bool gotMagic)
				{
					if (gotMagic)
					{
						tm.ResetCooldown();
						EventBus.Instance.Publish<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>>(
						new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(
							-1,
							CurrencyUpdateSource.ClearCooldown));
						EventBus.Instance.Publish<TournamentChannel.CooldownFinished>(new TournamentChannel.CooldownFinished());
					}
				}));
	}

	protected bool StartTournamentWithTournamentWithoutCooldown()
	{
		bool canStart = false;
		// canStart turns true only if the callback runs before Publish returns; otherwise this
		// returns false and the paid path runs as well.
		EventBus.Instance.Publish<CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown>>(
			new CurrenciesChannel.CheckAvailableCurrency<Currency.TournamentWithoutCooldown>(
				delegate(bool gotFreeTournaments)
				{
					if (gotFreeTournaments)
					{
						tm.ResetCooldown();
						EventBus.Instance.Publish<TournamentChannel.TournamentOriginChanged>(
							new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentWithoutCooldown));
						EventBus.Instance.Publish<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(
						new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(
							-1,
							CurrencyUpdateSource.ClearCooldown));
						EventBus.Instance.Publish<TournamentChannel.CooldownFinished>(new TournamentChannel.CooldownFinished());
						canStart = true;
					}
				}));
		return canStart;
	}
}
