/*
 * Turns a Unity IAP purchase event into store-specific data for receipt validation. Parse reads
 * the Store and Payload fields of the receipt JSON and picks a subclass. Google Play splits the
 * payload into its json and signature, Apple keeps the whole payload as the base64 receipt, and
 * the fake store yields an object with no validation data. The Google Play and Apple variants also
 * record the order id, currency code and price of the purchased product, and their
 * GetValidationData packs these into a string map.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using SimpleJSON;

namespace DRADAFEN.UnityIAP
{
	public abstract class UnityIAPPurchaseEventData
	{
		public string orderId;
		public string currency;
		public float price;
		public abstract Dictionary<string, string> GetValidationData();

		const string googlePlayStore = "googleplay";
		const string appleAppStore = "appleappstore";
		const string fakeStore = "fake";

		protected UnityIAPPurchaseEventData(){ }

		public static UnityIAPPurchaseEventData Parse(PurchaseEventArgs e)
		{
			JSONNode json = JSON.Parse(e.purchasedProduct.receipt);
			// Lowercased so the match ignores case; for example, "GooglePlay" becomes
			// "googleplay".
			string store = json["Store"].Value.ToLower();
			string payload = json["Payload"].Value;

			switch(store)
			{
			case googlePlayStore:
				return GooglePlay.ParseData(e, payload);
			case appleAppStore:
				return AppleAppStore.ParseData(e, payload);
			case fakeStore:
				return new UnityEditor();
			// Any store not listed above falls back to Google Play parsing of the payload.
			default:
				Debug.LogError("UnityIAP unknown store " + store + ", assyming its google-like store!");
				return GooglePlay.ParseData(e, payload);
			}		
		}

		public class GooglePlay : UnityIAPPurchaseEventData
		{
			string json;
			string signature;

			public GooglePlay(){ }

			public override Dictionary<string, string> GetValidationData()
			{
				Dictionary<string, string> map = new Dictionary<string, string>();
				map.Add("data", json);
				map.Add("signature", signature);
				map.Add("currency", currency);
				map.Add("price", price.ToString());
				return map;
			}

			/// <summary>
			/// The payload is itself JSON holding json and signature fields. The transaction id
			/// becomes the order id, and the localized price is narrowed to float.
			/// </summary>
			public static GooglePlay ParseData(PurchaseEventArgs e, string payload)
			{
				JSONNode json = JSON.Parse(payload);		

				return new GooglePlay()
				{
					json = json["json"],
					signature = json["signature"],
					currency = e.purchasedProduct.metadata.isoCurrencyCode,
					price = (float)e.purchasedProduct.metadata.localizedPrice,
					orderId = e.purchasedProduct.transactionID
				};    
			}
		}

		public class AppleAppStore : UnityIAPPurchaseEventData
		{
			string receiptBase64;

			public AppleAppStore(){ }

			public override Dictionary<string, string> GetValidationData()
			{
				Dictionary<string, string> map = new Dictionary<string, string>();
				map.Add("data", receiptBase64);				
				map.Add("currency", currency);
				map.Add("price", price.ToString());
				return map;
			}

			/// <summary>
			/// The Apple payload is stored unparsed as the receipt.
			/// </summary>
			public static AppleAppStore ParseData(PurchaseEventArgs e, string payload)
			{				
				return new AppleAppStore()
				{
					receiptBase64 = payload,					
					currency = e.purchasedProduct.metadata.isoCurrencyCode,
					price = (float)e.purchasedProduct.metadata.localizedPrice,
					orderId = e.purchasedProduct.transactionID
				};    
			}
		}

		public class UnityEditor : UnityIAPPurchaseEventData
		{
			public UnityEditor(){ }

			/// <summary>
			/// Returns null, so callers must handle a missing map for the fake store.
			/// </summary>
			public override Dictionary<string, string> GetValidationData()
			{
				return null;
			}
		}
	}	
}
