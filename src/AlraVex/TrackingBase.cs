/*
 * Turns tracking calls into LogEvent objects and publishes them on EventBus.Instance, with Extras
 * as the typed keys for each event's extra fields. Subclasses call LogEvent, which stamps the
 * event with the current Unix time in milliseconds, copies the extras and publishes. Failures
 * while building or publishing go to the Unity log instead of reaching the caller. Log renders an
 * event and its extras as JSON text for debug output. Subclasses supply currency totals and shop
 * tracking strings through the two abstract methods.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;
using DRADAFEN;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.TrackingChannel;
using SimpleJSON;

namespace AlraVex
{
	public abstract class TrackingBase : BelriLin
	{
		[System.Serializable]
		public sealed class Extras : EnumBase<Extras, int>
		{
			public static readonly Extras REF = new Extras(1, "ref");
			public static readonly Extras SOURCE_APP = new Extras(2, "s_app");
			public static readonly Extras TARGET_APP = new Extras(3, "t_app");

			public static readonly Extras BANNER = new Extras(4, "bn");
			public static readonly Extras BANNER_VERSION = new Extras(5, "bv");

			public static readonly Extras ZONE = new Extras(6, "zo");
			public static readonly Extras WWW_REQUEST_STATUS = new Extras(7, "req_stat");
			public static readonly Extras CONNECTION_TYPE = new Extras(8, "con_type");
			public static readonly Extras MEDIA_SOURCE = new Extras(9, "ms");
			public static readonly Extras CAMPAIGN_NAME = new Extras(10, "cn");
			public static readonly Extras ROUND_NUMBER = new Extras(11, "rn");
			public static readonly Extras EVENT_SLUG = new Extras(12, "es");
			public static readonly Extras ABTEST_VERSION = new Extras(13, "ab_v");
			public static readonly Extras PAYING_STATUS = new Extras(14, "ps");
			public static readonly Extras LDB_TYPE = new Extras(15, "ldb_t");
			public static readonly Extras CIL_ID = new Extras(16 , "cil");
			public static readonly Extras MULTIPLIER = new Extras(17, "mu");
			public static readonly Extras USER_LABEL = new Extras(18, "u_lbl");

			private Extras(int Value, string Name) : base(Value, Name)
			{
			}

			public static new IEnumerable<Extras> All{ get{ return EnumBase<Extras, int>.All; } }

			/// <summary>
			/// Deserialization converts each stored Name back through here, so Parse must accept
			/// the same string Name holds.
			/// </summary>
			public static explicit operator Extras(string str)
			{
				return Parse(str);
			}

			/// <summary>
			/// Maps the int value back to the member's identifier, e.g. 11 gives ROUND_NUMBER. Any
			/// value outside 1 to 18 throws.
			/// </summary>
			public string GetFullName()
			{
				switch (Value)
				{
					case 1: return "REF";
					case 2: return "SOURCE_APP";
					case 3: return "TARGET_APP";
					case 4: return "BANNER";
					case 5: return "BANNER_VERSION";
					case 6: return "ZONE";
					case 7: return "WWW_REQUEST_STATUS";
					case 8: return "CONNECTION_TYPE";
					case 9: return "MEDIA_SOURCE";
					case 10: return "CAMPAIGN_NAME";
					case 11: return "ROUND_NUMBER";
					case 12: return "EVENT_SLUG";
					case 13: return "ABTEST_VERSION";
					case 14: return "PAYING_STATUS";
					case 15: return "LDB_TYPE";
					case 16: return "CIL_ID";
					case 17: return "MULTIPLIER";
					case 18: return "USER_LABEL";
				}

				throw new System.InvalidOperationException("Unknown extra value: " + Value);
			}

			/// <summary>
			/// Compares by reference, so only the ROUND_NUMBER instance returns true and null
			/// returns false.
			/// </summary>
			public static bool IsNumericValue(Extras extra)
            {
                if (object.ReferenceEquals(extra, ROUND_NUMBER))
                {
                    return true;
                }
                return false;
			}
		}

		protected UserManager userManager = null;
		protected MagicManager magicManager = null;

		public abstract Dictionary<CurrencyName, int> GetAllCurrenciesFromProject();
		protected abstract string GetShopTrackingData(ShopType shopType, CurrencyName currenncy, bool isMissOut);

		protected TrackingBase()
		{
		}

		/// <summary>
		/// Shorthand for the overload below with value 0.
		/// </summary>
		protected void LogEvent(string category, string action, string label, Dictionary<Extras, string> extras = null)
		{
			LogEvent(category, action, label, 0, extras);
		}

		protected virtual void LogEvent(string category, string action, string label, long value, Dictionary<Extras, string> extras = null)
		{
			LogEvent e = new LogEvent();
			// If filling the event throws, the exception is logged and the event is dropped rather
			// than published half-built.
			try
			{
				e.category = category;
				e.action = action;
				e.label = label;
				e.value = value;
				e.timestamp = DateTimeUtil.GetUnixTimestampMillis();
				if (extras != null)
				{
					foreach (var key in extras.Keys)
					{
						e.AddExtras (key, extras [key]);
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
				return;
			}

			// Publishing is guarded separately, so an exception from Publish is logged and does
			// not reach the caller.
			try
			{
				EventBus.Instance.Publish(e);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		protected void Log(LogEvent e)
		{
			bool isDebugging = UnityEngine.Debug.isDebugBuild;
			// Output happens only when logging is enabled on this instance and the build is a
			// debug build.
			if (!this.enabledLogging || !isDebugging)
			{
				return;
			}


			var jsonObject = JSON.Parse("{}");
			if (e.extras != null)
			{
				foreach (var extrasType in e.extras.Keys())
				{
					var extrasValue = e.extras [extrasType];
					// Null extra values are written as empty strings, so every key still appears
					// in the JSON.
					jsonObject.Add(extrasType.ToString(), extrasValue != null ? extrasValue : string.Empty);
				}
			}

			Log (new string[] { "LogEvent " + e.GetGAEventToString() + " extras: " + jsonObject.ToString() });
		}
	}
}
