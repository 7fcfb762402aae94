/*
 * Diamond-priced version of the cooldown skip button. The cost label shows the diamond amount from
 * the diamonds module. A paid skip first publishes the tournament start origin, then asks whether
 * the player holds enough diamonds. Only when they do does it reset the cooldown, deduct that same
 * amount and publish CooldownFinished.
 */
using Jalbelio.Events;
using UnityEngine.UI;
using Jalbelio.Currencies;
using Jalbelio.Base;

namespace Jalbelio.Diamonds
{
	public class TournamentCooldownStartButtonDiamonds : TournamentCooldownStartButton
	{
		/// <summary>
		/// Picks which start origin is published: TournamentCooldownAfterLoss when true,
		/// TournamentCooldown otherwise.
		/// </summary>
		public bool tournamentCooldownAfterLoss;

		private DiamondsMHModule diamondsModule;

		protected override void CostInfo()
		{
			// The module is cached here and read again at payment time, so CostInfo must run
			// before StartTournamentWithPrimaryCurrency; the base Start calls it.
			diamondsModule = GetMHModule<DiamondsMHModule>();
			costText.text = Language.Get("COSTS_TEXT",
				new System.Collections.Generic.Dictionary<string, string>()
				{
					{"quantity", diamondsModule.cooldownQuantity.AsString }
				});
		}

		protected override void StartTournamentWithPrimaryCurrency()
		{
			if (tournamentCooldownAfterLoss)
			{
				// The origin is published before the diamond check, so it goes out even when the
				// player cannot pay.
				EventBus.Instance.Publish<TournamentChannel.TournamentOriginChanged>(
					new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentCooldownAfterLoss));
			}
			else
			{
				EventBus.Instance.Publish<TournamentChannel.TournamentOriginChanged>(
					new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentCooldown));
			}

			EventBus.Instance.Publish<CurrenciesChannel.CheckAvailableCurrency<Currency.Diamonds>>(
				new CurrenciesChannel.CheckAvailableCurrency<Currency.Diamonds>(diamondsModule.cooldownQuantity.AsInt,
					new CurrenciesChannel.UserHasCurrency(
						delegate(bool gotEnoughDiamonds)
						{
							if (gotEnoughDiamonds)
							{
								tm.ResetCooldown();
								// The deduction is the negative of the checked quantity; for
								// example, a cooldownQuantity of 5 publishes an update of -5.
								EventBus.Instance.Publish<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>>(
									new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(-(diamondsModule.cooldownQuantity.AsInt),
										CurrencyUpdateSource.ClearCooldown));
								EventBus.Instance.Publish<TournamentChannel.CooldownFinished>(new TournamentChannel.CooldownFinished());
							}
						})));
		}
	}
}
