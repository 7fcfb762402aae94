using Jalbelio.Currencies.Converters;
using Jalbelio.Currencies;
using UnityEngine;

namespace Jalbelio.Framework.Modules{
	/// <summary>
	/// Currency converter mh module.
	/// </summary>
	public class CurrencyConverterMHModule : MHModule
	{
		/// <summary>
		/// Each concrete converter module assigns this in AtStartApp. It is null before that.
		/// </summary>
		public ICurrencyConverter currencyConverter;
		/// <summary>
		/// Units of the target currency given per unit of the source currency.
		/// </summary>
		public MHModuleProperty conversion_rate = new MHModuleProperty("conversion_rate", 0.0f);
		/// <summary>
		/// The minimum quantity necessary to convert currency.
		/// </summary>
		public MHModuleProperty conversion_min_value = new MHModuleProperty("conversion_min_value", 10);
		/// <summary>
		/// Describes conversion tracking steps so that they can be more meaningful and improve tracking granularity.
		/// Format : 0-1,2-5... the default value is used in all paying statuses
		/// </summary>
		public MHModuleProperty conversion_tracking_steps_dictionary = new MHModuleProperty("conversion_tracking_steps_dictionary", "1,2-5,6-10,11-20,21+");
		/// <summary>
		/// Conversion values for the regular paying status. If not defined the default dictionary is used.
		/// The format is the same as in the dictionary above.
		/// </summary>
		public MHModuleProperty conversion_tracking_steps_regular_dictionary = new MHModuleProperty("conversion_tracking_steps_regular_dictionary", "1,2-5,6-10,11-20,21+");

		/// <summary>
		/// Conversion values for the dolphin paying status. If not defined the default dictionary is used.
		/// The format is the same as in the dictionary above.
		/// </summary>
		public MHModuleProperty conversion_tracking_steps_dolphin_dictionary = new MHModuleProperty("conversion_tracking_steps_dolphin_dictionary", "0-49,50-159,160-399,400-1599,1600+");
		/// <summary>
		/// Gets the conversion value dictionary.
		/// </summary>
		/// <returns>The conversion value dictionary.</returns>
		public CurrencyConverterLoggingDictionary GetConversionLogDictionary ()
		{
			// Throws instead of returning null when this is called before AtStartApp has created
			// the converter.
			if (currencyConverter != null) {
				return currencyConverter.GetLogDictionary ();
			}
			throw new UnityException ("CurrencyConverter is null!");
		}
	}
}
