using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

#if !CORE_BRANCH
#endif

namespace AlraVex {
	public class TournamentsWNCDBalanceVM : BaseCurrencyBalanceVM {
		protected TournamentWithoutCooldownManager manager;

		protected override void AttachListenersAndGetAmount () {
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TournamentWithoutCooldownManager>>(this, (ev) => {
				manager = ev.instance;
				currentAmount = manager.GetAvailableFreeTournaments();
			});

			// Listens to changes
			EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>>(this, AtFreeTournamentsQuantityUpdate);
			// Listen for free tows received, to trigger an animation
			EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.TournamentWithoutCooldown>>(this, AtTournamentsWithNoCooldownPackReceived);
			// To Test fake purchases
			if (fakePurchaseTest && Debug.isDebugBuild) {
				startPosition = Vector3.zero;
				isFromDailyFree = false;
				AtFreeTournamentsQuantityUpdate (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> (200, CurrencyUpdateSource.Debug));
			}
		}

		protected override void AnimationForIconsFinished () {
			EventBus.Instance.Publish (new ShopChannel.CurrencyAnimationFinished<Currency.TournamentWithoutCooldown> ());
			// To Test fake purchases
			if (fakePurchaseTest && Debug.isDebugBuild) {
				AtFreeTournamentsQuantityUpdate (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> (200, CurrencyUpdateSource.Debug));
			}
		}

		protected void AtFreeTournamentsQuantityUpdate (CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> ev) {
			if (ev.quantity > 0) {
				StartCoroutine (AddToQuantityText (ev.quantity, fakePurchaseTest ? 200 : manager.GetAvailableFreeTournaments (), true));
			} else {
				amount.text = manager.GetAvailableFreeTournaments ().ToString ();
			}
		}

		protected void AtTournamentsWithNoCooldownPackReceived (ShopChannel.CurrencyPackReceived<Currency.TournamentWithoutCooldown> ev) {
			startPosition = ev.packPosition;
			isFromDailyFree = ev.withDailyFree;
		}

		void OnDestroy () {
			RemoveListeners ();
		}
	}
}
