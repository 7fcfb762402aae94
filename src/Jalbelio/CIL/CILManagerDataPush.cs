/*
 * Fetches currency amounts pushed from a server for a given id and grants them in game.
 * CheckServer skips the call while a request is in flight or during the cooldown after the last
 * successful response. Otherwise it sends a request that retries up to five times. On success the
 * JSON "data" array is parsed, amounts are summed per currency, and one update event is published
 * per currency. On failure the response details go to an error-report tab and an error is logged.
 */
using Jalbelio.Base;
using System;
using System.Collections.Generic;
using SimpleJSON;
using Jalbelio.Events;
using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;

namespace Jalbelio.CIL
{
	public class CILManagerDataPush : BelriLin
	{
		/// <summary>
		/// Cooldown in the units of DateTimeUtil.GetUnixTimestamp. For example, with the last
		/// response at 1000, a call at 1500 gives 500 &lt; 600 and is skipped.
		/// </summary>
		const int minimumDelayBetweenCalls = 600;

		bool requestRunning;
		int lastRequestResponseTime;
	
		public CILManagerDataPush()
		{

		}

		bool IsInCooldown()
		{
			
			// Zero means no successful response yet, so the first check is never blocked.
			if (lastRequestResponseTime == 0)
			{
				return false;
			}

			return DateTimeUtil.GetUnixTimestamp() - lastRequestResponseTime < minimumDelayBetweenCalls;
		}

		public void CheckServer(string cilId)
		{
			// Both callbacks clear this flag, so only one request runs at a time.
			if (requestRunning)
			{
				return;
			}

			if (IsInCooldown())
			{
				return;
			}

			WebRequest.Options reqOptions = new WebRequest.Options();
			reqOptions.retryRequestOnFail = true;
			reqOptions.maxRetries = 5;

			/** REQUEST **/
			WebRequest.WebRequestCallback reqCallbacks = new WebRequest.WebRequestCallback(
				//Success
				delegate (WebRequest.Result result)
				{
					Log("Response success!");
					requestRunning = false;

					GiveAllCurrencies(result);
					// Set only on success, so a failed request can be retried immediately.
					lastRequestResponseTime = DateTimeUtil.GetUnixTimestamp();
				},
				//Fail
				delegate (WebRequest.Result result)
				{
					requestRunning = false;

					Bugsnag.ClearTab("webrequest");
					Bugsnag.AddToTab("webrequest", "response", result.response);
					Bugsnag.AddToTab("webrequest", "error", result.error);
					Bugsnag.AddToTab("webrequest", "code", result.statusCode.ToString());
					Logger.Error("Could not check server for push data!");
				}
			);

			Log("Getting server data for " + cilId);
			// Set before Execute so that repeat calls during the request return early.
			requestRunning = true;
			WebRequest reqSession = new WebRequest();
			Dictionary<string, string> reqParams = new Dictionary<string, string>();
			reqParams.Add("cil_id", cilId);
			reqSession.Execute(GetUrl(), reqParams, reqCallbacks, reqOptions);
		}

		int GetVersion()
		{
			return 1;
		}

		string GetUrl()
		{
			// Gives base + "/" + lowercased project code + "/v1/DataPush".
			return ConfigManager.ConfigUrls.Mhapi_base + "/" + ConfigManager.ConfigMain.projectCode.ToString().ToLower() + "/v" + GetVersion().ToString() + "/DataPush";
		}

		void GiveCurrency(CurrencyName currency, int quantity)
		{
			if (quantity == 0)
				return;

			Log("Giving " + quantity + " " + currency.ToString());
			EventBus.Instance.Publish<UpdateCurrencyByName>(new UpdateCurrencyByName(currency, quantity, CurrencyUpdateSource.CIL));
		}

		Dictionary<CurrencyName, int> ParseResult(JSONNode jsonResponse)
		{
			Dictionary<CurrencyName, int> currencies = new Dictionary<CurrencyName, int>();

			// If an exception is thrown partway through the array, the entries summed before it
			// are still returned and granted.
			try
			{
				JSONArray dataNodes = jsonResponse["data"].AsArray;
				foreach (JSONNode node in dataNodes)
				{
					string name = node["name"];
					int value = node["value"].AsInt;

					// Entries with no name or a zero value are skipped. Duplicate names are
					// summed, so entries of 5 and 3 for one currency give 8.
					if (string.IsNullOrEmpty(name)|| value == 0)
						continue;

					CurrencyName currencyName = CurrenciesHelper.GetCurrencyName(name);
					if (currencies.ContainsKey(currencyName))
						currencies[currencyName] += value;
					else
						currencies.Add(currencyName, value);
				}
			} catch (Exception ex)
			{
				Logger.Error("Could not parse DataPush response! " + ex.Message);
			}

			return currencies;
		}

		private void GiveAllCurrencies(WebRequest.Result requestResponse)
		{
			Dictionary<CurrencyName, int> currencies = ParseResult(requestResponse.GetResponseAsJSON());
			Log("Found " + currencies.Count + " currencies to give");

			foreach(KeyValuePair<CurrencyName, int> giveCurrency in currencies)
			{
				GiveCurrency(giveCurrency.Key, giveCurrency.Value);
			}
		}
	}
}
