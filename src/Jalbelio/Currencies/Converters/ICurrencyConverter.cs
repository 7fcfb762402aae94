/*
 * Contract for converting a currency quantity. It gives a float rate, checks a quantity with
 * CanConvert or CanConvertAtLeastOne, converts, gives the maximum convertible value, and exposes a
 * log dictionary.
 */
using UnityEngine;

namespace Jalbelio.Currencies.Converters
{
    public interface ICurrencyConverter
    {
        float GetConversionRate();

        bool CanConvert(int quantity);

        bool CanConvertAtLeastOne(int quantity);

		bool Convert(int quantity);

        int GetMaximumConvertableValue(int quantity);

		CurrencyConverterLoggingDictionary GetLogDictionary();
	} 
}
