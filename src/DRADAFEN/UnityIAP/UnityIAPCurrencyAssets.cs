/*
 * Builds the currency asset list from the product providers exposed by the IAP module, copied into
 * a new list at construction.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;
using SimpleJSON;
using Jalbelio.Base;

namespace DRADAFEN.UnityIAP
{
	public class UnityIAPCurrencyAssets : CurrencyAssets
	{
		public UnityIAPCurrencyAssets()
		{
			var moduleIAP = BelriLin.GetMHModule<IAPMHModule>();
			productProviders = new List<IProductProvider>(moduleIAP.GetProductProviders());
		}
	}
}
