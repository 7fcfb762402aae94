/*
 * Defines tracking events that inherit a sticky buffer length of 50 from StickyChannel, plus JSON
 * helpers built on Unity's JsonUtility. LogEvent holds a category, action, label, value,
 * timestamp, ai_level and optional currency and extras maps. It renders them as a dotted key, two
 * readable strings or a compact JSON object. Every text part goes through FormatString, which
 * turns spaces into underscores and lowercases the result.
 */
using System;
using System.Diagnostics;
using Jalbelio.Currencies;
using AlraVex;
using Jalbelio.Events;

namespace Jalbelio.Events
{
    public class TrackingChannel : StickyChannel
    {

		/// <summary>
		/// A separate field; the inherited channelName stays "StickyChannel".
		/// </summary>
		public string newChannelName = "TrackingChannel";

		[Serializable]
		public class CurrenciesDictionary : SerializableDictionary<CurrencyName,int> { }

		[Serializable]
		public class LogEvent : TrackingChannel {
			public string category;
			public string action;
			public string label;
			public long value;
			public int ai_level;
			public long timestamp;
			public CurrenciesDictionary currencies;
			public TrackingExtrasSerializableDictionary extras;

			/// <summary>
			/// The currency map is created on the first AddCurrency call.
			/// </summary>
			public void AddCurrency(CurrencyName name, int quantity){
				if(currencies == null)
				{
					currencies = new CurrenciesDictionary();
				}
				currencies.Add(name, quantity);
			}

            public void AddExtras(TrackingBase.Extras keyData, string valueData)
			{
				if(extras == null)
				{
                    extras = new TrackingExtrasSerializableDictionary();
				}
				// A null value is stored as an empty string.
				extras.Add(keyData, (valueData == null ? string.Empty : valueData));
			}

			public override string ToString ()
			{
				// Example: category "Game Over", action "Win" and label "Level 3" give
				// "game_over.win.level_3".
				return FormatString(category) + "." + FormatString(action) + "." + FormatString(label);
			}

			public string GetGAEventToString()
			{
				return "category: " + FormatString(category) +
					" | action: " + FormatString(action) +
					" | label: " + FormatString(label) +
					" | value: " + FormatString(value.ToString());
			}

			public string GetMHEventToString()
			{
				var resultString = "category: " + FormatString(category) +
					" | action: " + FormatString(action) +
					" | label: " + FormatString(label) +
					" | value: " + FormatString(value.ToString()) +
					" | timestamp: " + FormatString(timestamp.ToString()) +
					" | ai_level: " + FormatString(ai_level.ToString());

				if (currencies!= null)
				{
					foreach (var currencyName in currencies.Keys())
					{
						resultString += " | " + GetCurrencyNameSimpleString(currencyName) + ": " +
							FormatString(currencies[currencyName].ToString());
					}
				}
				return resultString;
			}
			
			/// <summary>
			/// Calls Replace on value, so category, action and label must be non-null before any of
			/// the string methods is used.
			/// </summary>
			public static string FormatString(string value)
			{
				return value.Replace(" ", "_").ToLower();
			}

			/// <summary>
			/// Uses one-letter keys (v, c, a, l, i, t) and short currency keys. Extras use the
			/// enum's name as the key and keep their value unformatted. Example: value 5 becomes
			/// "v":"5".
			/// </summary>
			public virtual SimpleJSON.JSONNode GetAsJsonForMhAnalytics()
			{
				SimpleJSON.JSONClass newEvent = new SimpleJSON.JSONClass();
                newEvent.Add("v", FormatString(value.ToString()));
                newEvent.Add("c", FormatString(category));
                newEvent.Add("a", FormatString(action));
                newEvent.Add("l", FormatString(label));
                newEvent.Add("i", FormatString(ai_level.ToString()));
                newEvent.Add("t", FormatString(timestamp.ToString()));
				if (currencies != null)
				{
					foreach (var currencyName in currencies.Keys())
					{
                        newEvent.Add(GetCurrencyNameSimpleString(currencyName), FormatString(currencies[currencyName].ToString()));
					}
				}

				if (extras != null)
				{
					foreach (var extraName in extras.Keys())
					{
                        newEvent.Add(extraName.ToString(), extras[extraName]);
					}
				}

				return newEvent;
			}

			/// <summary>
			/// Maps Magic, Reshuffle, Diamonds and PiggyBank to "m", "r", "d" and "pb". Any other
			/// currency logs an error and returns string.Empty.
			/// </summary>
			public static string GetCurrencyNameSimpleString(CurrencyName currencyName)
			{
				if (currencyName == CurrencyName.Magic)
				{
					return "m";
				}
				else if (currencyName == CurrencyName.Reshuffle)
				{
					return "r";
				}
				else if (currencyName == CurrencyName.Diamonds)
				{
					return "d";
				}
				else if (currencyName == CurrencyName.PiggyBank)
				{
					return "pb";
				}
				else
				{
					UnityEngine.Debug.LogError("Currency name: " + currencyName + " unknown!");
					return string.Empty;
				}
			}
		}



        #region Public static methods
        /// <summary>
        /// Exceptions from FromJson propagate to the caller.
        /// </summary>
        public static T Deserialize<T>(string text)
		{
           return UnityEngine.JsonUtility.FromJson<T>(text);
        }

		/// <summary>
		/// Exceptions are logged and turned into false, with t set to default(T).
		/// </summary>
		public static bool TryDeserialize<T>(string text, out T t)
		{
			try
			{
				t = UnityEngine.JsonUtility.FromJson<T>(text);
				return true;
			}
			catch (Exception e)
			{
                UnityEngine.Debug.LogException(e);
				t = default(T);
				return false;
            }
        }

        public static string Serialize<T>(T toSerialize)
        {
            return UnityEngine.JsonUtility.ToJson(toSerialize);
        }
        #endregion
    }
}
