/*
 * Shows the piggy bank balance and animates gains toward the manager's available amount. It starts
 * from the balance minus the manager's pending reward, then reacts to quantity and visual updates
 * by animating gains and writing drops straight to the label; QuestsV2 updates animate without
 * waiting for a start position. In debug builds with fakePurchaseTest set, a 200 update is
 * replayed at start and after every icon animation.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.PiggyBank;
using AlraVex;
using UnityEngine;

public class PiggyBankBalanceVM : BaseCurrencyBalanceVM
{
	bool packReceived;
	PiggyBankManager piggyBankManager;

	protected override void AttachListenersAndGetAmount()
	{
		EventBus.Instance.AddListener<ProviderRequestAsync<PiggyBankManager>>(this, ev =>
			{
				piggyBankManager = ev.instance;
			});

		// A currentAmount of -1 marks no value yet; with 10 available and a pending reward of 3 it
		// starts at 7. The manager must already have been delivered here.
		if (currentAmount == -1)
		{
			currentAmount = Mathf.Max(0, piggyBankManager.GetAvailableCurrency() - piggyBankManager.GetLastPiggyBankRewardQuantity());
		}

		EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>>(this, AtPiggyBankQuantityUpdate);
		EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank>>(this, AtPiggyBankVisualQuantityUpdate);
		EventBus.Instance.AddListener<ShopChannel.CurrencyPackReceived<Currency.PiggyBank>>(this, AtPiggyBankPackReceived);

		if (fakePurchaseTest && Debug.isDebugBuild)
		{
			startPosition = Vector3.zero;
			isFromDailyFree = false;
			AtPiggyBankQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>(200, CurrencyUpdateSource.Debug));
		}
	}

	protected void AtPiggyBankPackReceived(ShopChannel.CurrencyPackReceived<Currency.PiggyBank> e)
	{
		// Lets the next gain animate from the pack's position.
		packReceived = true;
		startPosition = e.packPosition;
		isFromDailyFree = e.withDailyFree;
	}


	protected void AtPiggyBankQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank> updateEv)
	{
		// Updates are ignored while a purchase is in progress.
		if (purchaseInprogress)
		{
			return;
		}
		if (updateEv.source == CurrencyUpdateSource.QuestsV2)
		{
			UpdateTheCurrencyUI(false);
		}
		else
		{
			UpdateTheCurrencyUI(true);
		}
	}

	protected void AtPiggyBankVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.PiggyBank> updateEv)
	{
		if (purchaseInprogress)
		{
			return;
		}
		if (updateEv.source == CurrencyUpdateSource.QuestsV2)
		{
			UpdateTheCurrencyUI(false);
		}
		else
		{
			UpdateTheCurrencyUI(true);
		}
	}

	protected override void AnimationForIconsFinished()
	{
		isFromDailyFree = false;
		isFromConversion = false;
		EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.PiggyBank>(false));

		if (fakePurchaseTest && Debug.isDebugBuild)
		{
			AtPiggyBankQuantityUpdate(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>(200, CurrencyUpdateSource.Debug));
		}
	}

	protected override void UpdateTheCurrencyUI(bool waitForStartPosition)
	{
		// The label must hold an integer; toValue is the difference to the available amount, e.g.
		// label 7 and 10 available give +3.
		int fromValue = int.Parse(amount.text);
		int toValue = piggyBankManager.GetAvailableCurrency() - fromValue;

		if (toValue == 0)
		{
			return;
		}
		if (toValue > 0)
		{
			// An increase animates after a pack-received event has set the start position, or at once
			// when no start position is awaited; otherwise the label keeps its old value.
			if (packReceived || !waitForStartPosition)
			{
				packReceived = false;
				StartCoroutine(AddToQuantityText(toValue, fakePurchaseTest ? 200 : piggyBankManager.GetAvailableCurrency(), waitForStartPosition));
			}
		}
		else
		{
			// A drop skips the animation and sets the label directly.
			currentAmount = piggyBankManager.GetAvailableCurrency();
			amount.text = currentAmount.ToString();
		}
	}
	void OnDestroy()
	{
		RemoveListeners();
	}
}
