/*
 * Keeps the piggy bank balance through a storage object supplied over the event bus instead of a
 * key, and credits a round-victory reward when a won game ends during a tournament. The last
 * reward is remembered so the balance display can start below it and animate the gain once the
 * tournament tree avatar animation finishes; opening the shop parks that pending reward and
 * closing it restores it. Storage, tournament manager, converter and timestamp manager all arrive
 * through ProviderRequestAsync events, so they stay null until published.
 */
namespace Jalbelio.PiggyBank
{
	using Jalbelio.Base;
	using Jalbelio.Currencies;
	using Jalbelio.Currencies.Converters;
	using Jalbelio.Events;
	using static Jalbelio.Events.StickyChannel;
	using Jalbelio.Navigation;
	using Jalbelio.Framework.Modules;
	using AlraVex;
	using UnityEngine;
	using JSONNode = SimpleJSON.JSONNode;

	public class PiggyBankManager : CurrencyWithTimestampManager<Currency.PiggyBank>
	{
		const string piggyBankLastUpdateTimeKey = "ppKeyPiggyBanlLastUpdate";
		PiggyBankMHModule module;
		PiggyBankStorageBase storage;
		BaseTournamentManager tournamentManager;
		public ICurrencyConverter converter;
		int lastPiggyBankRewardQuantity;
		int lastPiggyBankRewardQuantityBeforeShopOpened;

		public PiggyBankManager()
		{
			module = BelriLin.GetMHModule<PiggyBankMHModule>();

			// A missing or disabled module leaves the manager without listeners and unpublished,
			// so nothing can reach it.
			if (module == null || !module.enabled.AsBool)
			{
				return;
			}

			AttachListeners();

			EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(this, e => tournamentManager = e.instance);
			EventBus.Instance.AddListener<ProviderRequestAsync<PiggyBankStorageBase>>(this, e => storage = e.instance);
			EventBus.Instance.AddListener<ProviderRequestAsync<CurrencyConverter<Currency.PiggyBank, Currency.Diamonds>>>(this, e => converter = e.instance);
			EventBus.Instance.AddListener<ProviderRequestAsync<Jalbelio.TimestampManager.ITimestampManager>>(this, e => timestampManager = e.instance);

			// Publishes itself the same way, which is how PiggyBankBalanceVM obtains it.
			EventBus.Instance.Publish(new ProviderRequestAsync<PiggyBankManager>(this));
		}

		protected override CurrencyName GetCurrencyName()
		{
			return CurrencyName.PiggyBank;
		}

		protected override string GetCurrencyKey()
		{
			// The amount lives in the storage object, read and written through
			// GetCurrencyFromStorage and SetCurrencyOnStorage, so the key path throws.
			throw new UnityException("PiggyBank uses custom storage!");
		}

		protected override string GetCurrencyTimestampKey()
		{
			return piggyBankLastUpdateTimeKey;
		}

		protected override int GetStartingAmount()
		{
			return module.install_quantity.AsInt;
		}

		protected override void CheckAvailableCurrencyFailed()
		{
			EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
		}

		protected override int GetCurrencyFromStorage()
		{
			return storage.PiggyBankQuantity;
		}

		protected override void SetCurrencyOnStorage(int quantity)
		{
			storage.PiggyBankQuantity = quantity;
		}

		protected override bool IsTimestampValid(int newTimestamp, int currentTimestamp)
		{
			// With useTimestamp off, every timestamp is accepted.
			if (module.useTimestamp.AsBool)
			{
				return base.IsTimestampValid(newTimestamp, currentTimestamp);
			}

			return true;
		}

		protected override void AttachListeners()
		{
			base.AttachListeners();

			EventBus.Instance.AddListener<TournamentTreeChannel.LocalPlayerAvatarAnimationFinished>(this, AtTournamentTreePlayerAvatarAnimationFinished);
			EventBus.Instance.AddListener<QuitScreenChannel.Quit>(this, AtQuit);
			EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopModalOpened);
			EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
		}

		void AtShopModalOpened(ShopChannel.ShopModalOpened ev)
		{
			// While the shop is open the pending reward reads as 0; AtShopModalFinished puts it
			// back.
			lastPiggyBankRewardQuantityBeforeShopOpened = lastPiggyBankRewardQuantity;
			lastPiggyBankRewardQuantity = 0;
		}

		void AtShopModalFinished(ShopChannel.ShopModalFinished ev)
		{
			lastPiggyBankRewardQuantity = lastPiggyBankRewardQuantityBeforeShopOpened;
		}

		void AtQuit(QuitScreenChannel.Quit ev)
		{
			lastPiggyBankRewardQuantity = 0;
		}

		void AtGameFinished(GameChannel.TheGameHasFinished ev)
		{
			// A null result or one without any win pays nothing.
			if (ev.gameResult != null && ev.gameResult.IsAnyWin())
			{
				PayOutPiggyBank();
			}
		}

		void AtTournamentTreePlayerAvatarAnimationFinished(TournamentTreeChannel.LocalPlayerAvatarAnimationFinished ev)
		{
			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.PiggyBank>(ev.positionWhereFinished));

			int availableCurrency = GetAvailableCurrency();
			// Amount before this reward, never negative: 12 available with a last reward of 3
			// gives 9.
			int quantity = Mathf.Max(availableCurrency - lastPiggyBankRewardQuantity, 0);

			EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank>(quantity, availableCurrency, CurrencyUpdateSource.TournamentRoundWin));

			// Cleared so the same reward is not shown twice.
			lastPiggyBankRewardQuantity = 0;
		}

		void PayOutPiggyBank()
		{
			if (tournamentManager == null || tournamentManager.GetCurrentTournamentModel() == null)
			{
				return;
			}
			int round = tournamentManager.GetCurrentTournamentModel().GetRoundNumber();
			// Rounds other than 1 to 3 yield 0, which is still published.
			int quantity = module.GerRewardForRoundVictory(round);

			// Recorded before the update is published, so the reward is already known when the
			// balance changes.
			lastPiggyBankRewardQuantity = quantity;

			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>(quantity, CurrencyUpdateSource.TournamentRoundWin));
		}

		public int GetLastPiggyBankRewardQuantity()
		{
			return lastPiggyBankRewardQuantity;
		}

		public int GetPiggyBankPurchaseNumber()
		{
			var number = storage.PiggyBankPurchaseNumber;

			return number;
		}

		public PiggyBankStorageBase GetStorage()
		{
			return storage;
		}
	}
}
