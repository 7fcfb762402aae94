/*
 * At app start, builds a Diamonds-to-Magic converter from the configured conversion rate and a
 * logging dictionary parsed from the default tracking-steps string, and keeps it in the inherited
 * currencyConverter field.
 */
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.Modules;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;

public class ConverterDiamondsToMagicMHModule : CurrencyConverterMHModule
{
	public override void AtStartApp ()
	{
		currencyConverter = new CurrencyConverter<Currency.Diamonds, Currency.Magic> (conversion_rate.AsFloat, new CurrencyConverterLoggingDictionary(conversion_tracking_steps_dictionary.AsString) );

		if (currencyConverter == null) {
			throw new UnityException ("CurrencyConverter not instantiated!");
		}
	}
}
