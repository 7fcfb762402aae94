/*
 * Abstract base for one item inside a purchasable package: subclasses set the currency name and
 * quantity and define how a purchase result is consumed.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;

using UnityEngine;

using static Jalbelio.Events.StickyChannel;

namespace DRADAFEN
{
	public abstract class IAPProduct : BelriLin
	{
		protected CurrencyName currencyName;
		protected string name;
		protected int quantity;

		public abstract void Consume (PurchaseResult purchaseResult);

		public IAPProduct (string name = "")
		{
			this.name = name;

		}

		public int GetQuantity ()
		{
			return quantity;
		}

		public string GetName ()
		{
			return name;
		}

		public CurrencyName GetCurrencyName ()
		{
			return currencyName;
		}

		public override string ToString ()
		{
		
			// For currencyName Magic and quantity 50 this gives "[Magic] 50"; name is not
			// included.
			return string.Format ("[" + currencyName + "] " + quantity);
		}
	}

	

}
