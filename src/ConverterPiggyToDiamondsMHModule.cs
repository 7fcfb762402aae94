/*
 * At app start, builds a PiggyBank-to-Diamonds converter whose logging dictionary holds one step
 * table per key, so conversion-size labels can be looked up separately for each paying status.
 */
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.Modules;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;
using System.Collections.Generic;

public class ConverterPiggyToDiamondsMHModule : CurrencyConverterMHModule
{
	public override void AtStartApp ()
	{
		// Each key must be unique, and each string is parsed during construction, so an empty or
		// malformed one throws here.
		var dictionary = new Dictionary<string, string> ();
		dictionary.Add ("nonPayer", conversion_tracking_steps_dictionary.AsString);
		dictionary.Add ("regular", conversion_tracking_steps_regular_dictionary.AsString);
		dictionary.Add ("dolphin", conversion_tracking_steps_dolphin_dictionary.AsString);
		currencyConverter = new CurrencyConverter<Currency.PiggyBank, Currency.Diamonds> (conversion_rate.AsFloat, new CurrencyConverterLoggingDictionary( dictionary ));

		if (currencyConverter == null) {
			throw new UnityException ("CurrencyConverter not instantiated!");
		}
	}
}
