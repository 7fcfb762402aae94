using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.SplitTests
{
	/// <summary>
	/// Fetches the split tests the user is in from the game server, keeps the parsed data, stores
	/// their references under "split_tests_refs" and publishes SplitTestDataUpdate, which the
	/// module manager applies to module properties.
	/// </summary>
	public class SplitTestsManager : LanmeLia
	{
		protected const string SPLIT_TESTS_REFERENCES = "split_tests_refs";
		protected const int apiVersion = 1;

		protected SplitTestServerData currentData;

		protected override void Start()
		{
			base.Start();
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<SplitTestsManager>(this));
			FetchSplitTests();
		}

		public bool HasData()
		{
			return currentData != null;
		}

		public SplitTestServerData GetCurrentData()
		{
			return currentData;
		}

		/// <summary>
		/// The version of the first test the user is in, or null while there is none.
		/// </summary>
		public string GetCurrentActiveSplitTestVersion()
		{
			if (currentData == null)
			{
				return null;
			}
			SplitTest test = currentData.GetFirstOpenedSplitTest();
			return string.IsNullOrEmpty(test.slug) ? null : test.version.ToString();
		}

		public void FetchSplitTests()
		{
			string url = ConfigManager.ConfigUrls.Mhapi_base + "/" + ConfigManager.ConfigMain.projectCode.ToString().ToLower() + "/v" +
				apiVersion + "/SplitTests";
			new WebRequest().Execute(url, new Dictionary<string, string>(), new WebRequest.WebRequestCallback(
				(result) => AtSplitTestsResponse(result.response),
				(result) => Logger.Error("SplitTests request failed " + result.statusCode + " " + result.error)),
				new WebRequest.Options());
		}

		protected void AtSplitTestsResponse(string response)
		{
			SplitTestServerData data;
			try
			{
				data = new SplitTestServerData(JSON.Parse(response));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return;
			}
			currentData = data;
			MHPlayerPrefs.SetPref(SPLIT_TESTS_REFERENCES, data.allReferences.ToArray());
			EventBus.Instance.Publish(new SplitTestChannel.SplitTestDataUpdate(this, data));
		}
	}
}
