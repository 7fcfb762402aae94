/*
 * Stores the piggy bank quantity and purchase count in MHPlayerPrefs and, when the module is
 * enabled, registers itself as the storage provider. Read failures are logged and return 0.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;

public class PiggyBankPlayerPrefs : PiggyBankStorageBase
{
	public const string piggyBankQuantityKey = "ppKeyPiggyBankQuantity";
	public const string piggyBankPurchaseNumberKey = "ppKeyPiggyBankPurchaseNumber";
	PiggyBankMHModule module;

	public PiggyBankPlayerPrefs()
	{
		module = BelriLin.GetMHModule<PiggyBankMHModule>();

		if (module == null || !module.enabled.AsBool)
		{
			return;
		}

		EventBus.Instance.Publish(new ProviderRequestAsync<PiggyBankStorageBase>(this));
	}

	public override int PiggyBankQuantity
	{
		get
		{
			try
			{
				int quantity = MHPlayerPrefs.GetPref(piggyBankQuantityKey, -1);
				// -1 means never stored: the install quantity is saved (at least 0), logged and
				// announced as a change from 0.
				if (quantity == -1)
				{
					MHPlayerPrefs.SetPref(piggyBankQuantityKey, Mathf.Max(0, module.install_quantity.AsInt));
					this.Log("AddPiggyBank " + module.install_quantity.AsString + " from " + CurrencyUpdateSource.StartingAmount);
					EventBus.Instance.Publish(new CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank>(0, module.install_quantity.AsInt, CurrencyUpdateSource.StartingAmount));
					return module.install_quantity.AsInt;
				}
				return quantity;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return 0;
			}
		}
		set
		{
			// Negative values are stored as 0.
			MHPlayerPrefs.SetPref(piggyBankQuantityKey, Mathf.Max(0, value));
		}
	}

	public override int PiggyBankPurchaseNumber
	{
		get
		{
			try
			{
				int number = MHPlayerPrefs.GetPref(piggyBankPurchaseNumberKey, -1);
				// A missing or negative count is reset to 0.
				if (number < 0)
				{
					MHPlayerPrefs.SetPref(piggyBankPurchaseNumberKey, 0);
					return 0;
				}
				return number;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return 0;
			}
		}
		set
		{
			int storedNumber = MHPlayerPrefs.GetPref(piggyBankPurchaseNumberKey, 0);
			// The count never goes down: stored 5 and a new value 3 keep 5.
			int number = Mathf.Max(storedNumber, value);
			MHPlayerPrefs.SetPref(piggyBankPurchaseNumberKey, number);
		}
	}
}
