/*
 * Sends error reports to Loggly as JSON. Start subscribes to the event bus for the stats, modal,
 * user and FTUE providers and stores each instance as it arrives; it can also throw a test
 * exception on a random share of starts. Report builds a JSON object with the severity, message,
 * stack trace and error class, plus nested Device, User, Build, Solitaire and Game objects. It
 * then posts the object to the configured URL after putting the token and tags into it. A missing
 * token disables the component at the first report.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Jalbelio.Events;
using Jalbelio.Currencies;
using Jalbelio.Base;

namespace Jalbelio.Crash
{
	[DisallowMultipleComponent]
	public class CrashReporterLoggly : LanmeLia, ICrashReporter
	{
		/// <summary>
		/// Provider references stay null until their bus events arrive, and the dictionary builders
		/// leave out the related keys while they are null.
		/// </summary>
		private StatsManager statsManager;
		private Framework.FTUE.IFtueStorage ftueManager;
		private NodeTransitionsViewModel modalManager;
		private AlraVex.UserManager userManager;

		/// <summary>
		/// Device, build and user details are built at first use and reused for later reports;
		/// solitaire and game details are built again each time.
		/// </summary>
		private Dictionary<string, string> device;
		private Dictionary<string, string> build;
		private Dictionary<string, string> user;

		/// <summary>
		/// Percentage of starts, from 0 to 100, that raise a test error; 0 turns it off.
		/// </summary>
		[Range(0, 100)]
		public sbyte generateTestExceptionAtStart;

		void Start()
		{
			base.Start();

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, (StickyChannel.ProviderRequestAsync<StatsManager> ev) => {
				this.statsManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel>>(this, (StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel> ev) => {
				this.modalManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (ev) => {
				userManager = ev.instance;
			});

			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Framework.FTUE.IFtueStorage>>(this, (ev) => {
				ftueManager = ev.instance;
			});


			// Random.Range(0, 100) gives 0 to 99, so a value of 10 fires on 0 through 10, which is
			// 11 of 100 outcomes. The throw ends Start after all listeners are registered.
			if (generateTestExceptionAtStart > 0 && Random.Range(0, 100) <= generateTestExceptionAtStart)
			{
				Debug.LogError("Test Custom Error for loggly");
				throw new UnityException("Test Custom Exception for loggly");
			}
		}

		/// <summary>
		/// Accepted parameters:
		/// - errorClass: can either be one of [Log, Warning, Error, Assert, Log_Once, Warning_Once, Error_Once, Assert_Once, Exception] or it can be a custom error type
		/// - message: exception.Message
		/// - severity: can either be one of [Log, Warning, Error, Assert, Exception] or it can be a custom severity type
		/// </summary>
		public void Report(string errorClass, string message, string severity, string stackTrace)
		{
			// if we somehow got deleted but our reference is reused
			if (this == null || !this.enabled) { return; }

			string token = ConfigManager.ConfigApiKeys.Loggly;
			// A null or empty key disables the component, so later Report calls return at the
			// enabled check and post nothing.
			if (token == null || token.Length == 0)
			{
				Debug.Log("CrashReporterLoggly shutting down, no token found.");
				this.enabled = false;
				return;
			}

			Log("CrashReporterLoggly", "Crash - Report");

			// Each section has its own try block, so an exception while gathering one section
			// loses only that section and the report is still posted.
			SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse("{}");

			// add error info
			try
			{
				json.Add("LEVEL", severity);
				json.Add("Message", message);
				json.Add("Stack_Trace", stackTrace);
				json.Add("errorClass", errorClass);
			}
			catch (System.Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (1)" + e.ToString());
			}

			// add all tags
			try
			{
				json.Add("Device", GetJSONFromDictionary(GetDeviceDictionary()));
				
			}
			catch (System.Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (2)" + e.ToString());
			}
			try
			{
				json.Add("User", GetJSONFromDictionary(GetUserDictionary()));
			}
			catch (System.Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (3)" + e.ToString());
			}
			try
			{
				json.Add("Build", GetJSONFromDictionary(GetBuildDictionary()));
			}
			catch (System.Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (4)" + e.ToString());
			}
            try
            {
                // Solitaire and Game share one try block, so an exception in
                // GetSolitaireDictionary also drops the Game section.
                json.Add("Solitaire", GetJSONFromDictionary(GetSolitaireDictionary()));
                json.Add("Game", GetJSONFromDictionary(GetGameDictionary()));
            }
            catch (System.Exception e)
            {
                Debug.Log("Exception in CrashReporterLoggly (5)" + e.ToString());
            }

            try
            {
                List<string> tags = new List<string>(3);
                tags.Add("unity_error");
                // The tags are joined with commas, giving unity_error,project_ followed by the
                // game ID, and replace the {TAG} placeholder.
                tags.Add("project_" + GameUtils.GetGameID());

                string logglyUrl = ConfigManager.ConfigUrls.Loggly_errors;
                logglyUrl = logglyUrl.Replace("{TOKEN}", token);
                logglyUrl = logglyUrl.Replace("{TAG}", string.Join(",", tags.ToArray()));

                // Giving WWW body bytes makes it send a POST; the request object is not kept, so
                // its result is not read here.
                new WWW(logglyUrl, Encoding.UTF8.GetBytes(json.ToString()));
            }
            catch (System.Exception e)
            {
                Debug.Log("Exception in CrashReporterLoggly (6)" + e.ToString());
            }
        }

		public string GetName()
		{
			return "Loggly";
		}

		protected Dictionary<string, string> GetSolitaireDictionary()
		{
			Dictionary<string, string> solitaireInfo = new Dictionary<string, string>(6);

			// add magic amount
			EventBus.Instance.Publish<CurrenciesChannel.GetAvailableCurrency<Currencies.Currency.Magic>>(
				new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>((int currentMagic, int timestamp) =>
				{
					// The key is added inside the callback, so it is in this report only if the
					// handler runs before the method returns.
					solitaireInfo.Add("MagicAmount", currentMagic.ToString());
				}));

			// add FTUEstep
			if (ftueManager != null)
			{
				solitaireInfo.Add("FTUEStep", ftueManager.GetStepFor("main").ToString());
			}

			// add total played games
			if (statsManager != null)
			{
				solitaireInfo.Add("PlayedGames", statsManager.GetNumPlayedGames().ToString());
				solitaireInfo.Add("TournPlayed", statsManager.GetTournamentsPlayed().ToString());
				solitaireInfo.Add("TourWins", statsManager.GetTournamentWins().ToString());
			}

			// add paying status
			if (userManager != null)
			{
				solitaireInfo.Add("PayingStatus", userManager.UserPayingStatus.ToString());
			}

			return solitaireInfo;
		}

		protected Dictionary<string, string> GetGameDictionary()
		{
			Dictionary<string, string> gameInfo = new Dictionary<string, string>(6);

			// add current modal
			if (modalManager != null)
			{
				// Records only the type name of the top node.
				gameInfo.Add("CurrentModal", modalManager.GetTopNode().GetType().Name);
			}

			return gameInfo;
		}

		protected Dictionary<string, string> GetDeviceDictionary()
		{
			if (device == null)
			{
				device = new Dictionary<string, string>(7);
				// Dictionary.Add throws on a duplicate key; each key here is added once, and the
				// dictionary is built only while the field is null.
				device.Add("ID", MHDeviceID.deviceUniqueIdentifier);
				device.Add("Model", SystemInfo.deviceModel);
				// The screen size is taken at the first report, so later changes in resolution do
				// not show in reports.
				device.Add("Screen", Screen.width + "x" + Screen.height);
				device.Add("OS", SystemInfo.operatingSystem.ToString());
				device.Add("Editor", Application.isEditor ? "1" : "0");
				device.Add("Platform", Application.platform.ToString());

			}

			return device;
		}
		protected Dictionary<string, string> GetBuildDictionary()
		{
			if (build == null)
			{
				build = new Dictionary<string, string>(3);
				build.Add("Type", Debug.isDebugBuild ? "Debug" : "Release");
				build.Add("Version", ConfigManager.ConfigVersion.GetFullVersion());
				build.Add("BaseUrls", ConfigManager.ConfigUrls.configBaseUrls.configType.ToString());
				build.Add("ConfigBundle", GameUtils.GetGameID());
			}

			return build;
		}
		
		protected Dictionary<string, string> GetUserDictionary()
		{
            if (user == null)
            {
                user = new Dictionary<string, string>(3);
                user.Add("SessionID", MHSessionID.Get());
                user.Add("Lifetime", MHSessionID.GetUserLifetime().ToString());
                user.Add("Language", Language.CurrentLanguage().ToString());
            }


			return user;
		}

		private SimpleJSON.JSONNode GetJSONFromDictionary(Dictionary<string, string> dict)
		{
			// Copies each pair into a new JSON object as a string value; an empty dictionary gives
			// an empty object.
			SimpleJSON.JSONNode obj = SimpleJSON.JSON.Parse("{}");
			foreach (KeyValuePair<string, string> kvp in dict)
			{
				obj.Add(kvp.Key, kvp.Value);
			}
			return obj;
		}
	}
}
