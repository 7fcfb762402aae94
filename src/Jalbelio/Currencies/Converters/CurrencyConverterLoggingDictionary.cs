/*
 * Turns a step string such as "0-1,2-5,6-10,11+" into inclusive integer ranges, one table per key,
 * and maps a quantity to the text of the first range containing it. The single-string constructor
 * stores its table under "default"; the dictionary constructor stores one table per entry under
 * the entry's own key. The paying-status lookup uses that enum value's text as the key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Jalbelio.Currencies.Converters
{
	/// <summary>
	/// A Currency conversion logging dictionary.
	/// </summary>
	public class CurrencyConverterLoggingDictionary
	{
		const string labelSeparator = ",";
		const string finalLabelSign = "+";
		const string valueSeperator = "-";
		internal class CurrencyConverterLoggingDictionaryEntry
		{
			public string [] labels;
			/// <summary>
			/// Parallel to labels: x is the inclusive lower bound and y the inclusive upper bound
			/// of the step at the same index.
			/// </summary>
			public Vector2[] values;
		}

		Dictionary<string,CurrencyConverterLoggingDictionaryEntry> dictionary;
		/// <summary>
		/// Initializes a new instance of the <see cref="Jalbelio.Currencies.Converters.CurrencyConverterLoggingDictionary"/> class.
		/// </summary>
		/// <param name="conversionSteps">Conversion steps in the form of: "0-1,2-5,6-10,11+"</param>
		public CurrencyConverterLoggingDictionary (string conversionSteps)
		{
			dictionary = new Dictionary<string, CurrencyConverterLoggingDictionaryEntry> ();
			//default conversion
			UpdateConversionTrackingSteps ("default", conversionSteps);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Jalbelio.Currencies.Converters.CurrencyConverterLoggingDictionary"/> class.
		/// Creates a log dictionary for all conversionDict.
		/// </summary>
		/// <param name="conversionDict">Conversion dictionary key is the paying status, value is the dictionary string</param>
		public CurrencyConverterLoggingDictionary ( Dictionary<string, string> conversionDict )
		{
			foreach (var dict in conversionDict) {
				UpdateConversionTrackingSteps (dict.Key, dict.Value);
			}
		}

		private void UpdateConversionTrackingSteps(
			string key,
			string conversionSteps
		)
		{
			CurrencyConverterLoggingDictionaryEntry loggingDictionaryEntry = new CurrencyConverterLoggingDictionaryEntry ();
			if (dictionary == null) {
				// Created here because the dictionary-based constructor does not create it before
				// its first call.
				dictionary    = new Dictionary<string, CurrencyConverterLoggingDictionaryEntry> ();
			}
			// Dictionary.Add throws on a repeated key, so each key can be registered only once.
			dictionary.Add ( key, loggingDictionaryEntry );


			if (string.IsNullOrEmpty (conversionSteps)) {
				throw new UnityException ("CurrencyConverterLoggingDictionary init string null or empty!");
			}
			//example string "0-1,2-5,6-10,11+"

			loggingDictionaryEntry.labels = conversionSteps.Split (new string[] { labelSeparator }, StringSplitOptions.RemoveEmptyEntries);
			loggingDictionaryEntry.values = new Vector2[loggingDictionaryEntry.labels.Length];
			for (int i = 0; i < loggingDictionaryEntry.labels.Length; i++) {
				// A bare number such as "1" becomes the single-value range (1,1); text that fails
				// to parse leaves the value at 0.
				if( !loggingDictionaryEntry.labels [i].Contains (valueSeperator) && !loggingDictionaryEntry.labels[i].Contains(finalLabelSign)) {
					int value = 0;
					Int32.TryParse( loggingDictionaryEntry.labels[i], out value);
					loggingDictionaryEntry.values[i] = new Vector2(value, value);
				} else
				if (loggingDictionaryEntry.labels [i].Contains (valueSeperator)) {
					string[] splitValues = loggingDictionaryEntry.labels [i].Split (new string[] { valueSeperator }, StringSplitOptions.RemoveEmptyEntries);
					// Empty parts are dropped, so "5-" or "-3" yield one part and are rejected.
					if (splitValues.Length != 2) {
						throw new UnityException ("CurrencyConverterLoggingDictionary init string malformed!");
					}
					int from = 0;
					int to = 0;
					Int32.TryParse (splitValues [0], out from);
					Int32.TryParse (splitValues [1], out to);
					loggingDictionaryEntry.values [i] = new Vector2 (from, to);
				} else
				if (loggingDictionaryEntry.labels [i].Contains (finalLabelSign)) {
					// For "11+" the result is the range 11 through Int32.MaxValue, covering every
					// larger quantity.
					string withoutSign = loggingDictionaryEntry.labels [i].Replace (finalLabelSign, string.Empty);
					int value = 0;
					Int32.TryParse (withoutSign, out value);
					loggingDictionaryEntry.values [i] = new Vector2 (value, (int)Int32.MaxValue);
				} else {
					throw new UnityException ("CurrencyConverterLoggingDictionary init string malformed!");
				}

			}
		}

		/// <summary>
		/// Scans steps in string order and returns the first whose bounds contain value; with
		/// "0-1,2-5,6-10,11+", a value of 7 gives "6-10". Returns null if no step matches, such as
		/// 0 against "1,2-5,6-10,11-20,21+". It also returns null if the key is absent, which is
		/// logged.
		/// </summary>
		public string GetLabel(int value, string key)
		{
			if (dictionary.ContainsKey (key)) {
				for (int i = 0; i < dictionary [key].values.Length; i++) {
					if (value >= dictionary [key].values [i].x && value <= dictionary [key].values [i].y) {
						return dictionary [key].labels [i];
					}
				}
			} else {
				//has key not found!
				Logger.Error("Could not find key "+key+" in logging dictionary!");
			}
			return null;
		}
		public string GetLabel(int value)
		{
			// Only works after the single-string constructor, or if the dictionary constructor was
			// given a "default" entry.
			return GetLabel (value, "default");
		}
		public string GetLabel(int value, DRADAFEN.PayingStatus payingStatus)
		{
			return GetLabel (value, payingStatus.ToString());
		}

	}
}
