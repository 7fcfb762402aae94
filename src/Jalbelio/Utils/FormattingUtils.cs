/*
 * Formats numbers as short strings with k, mil and bil suffixes, using the custom-format comma
 * scaling rule, and groups thousands under a named culture. The Small variants add the thousand
 * step, while DoubleToShortString stops at millions. Values below the lowest threshold use plain
 * ToString with the current culture.
 */
using System.Globalization;

namespace Jalbelio.Utils {
	public static class FormattingUtils {
		private const double thousand = 1000;
		private const double million = 1000000;
		private const double billion = 1000000000;

		private const string millionText = "mil";
		private const string billionText = "bil";
		private const string thousandText = "k";

		public static string EN_US = "en-US";

		
		public static string DoubleToShortString (double value) {
			if (value >= billion) {
				// Each comma before the point divides by 1000, so ",,," divides by a billion:
				// 2500000000 gives "2.5 bil".
				return value.ToString ("0,,,.## " + billionText, CultureInfo.InvariantCulture);
			}

			if (value >= million) {
				return value.ToString ("0,,.## " + millionText, CultureInfo.InvariantCulture);
			}
			
			// Negative values and those under a million land here, formatted with the current
			// culture.
			return value.ToString ();
		}
		
		public static string DoubleToShortStringSmall (double value) {
			if (value >= billion) {
				return value.ToString ("0,,,.## " + billionText, CultureInfo.InvariantCulture);
			}

			if (value >= million) {
				return value.ToString ("0,,.## " + millionText, CultureInfo.InvariantCulture);
			}

			if (value >= thousand) {
				// One comma divides by 1000, and this suffix has no space before it: 1234 gives
				// "1.23k".
				return value.ToString ("0,.##" + thousandText, CultureInfo.InvariantCulture);
			}

			return value.ToString ();
		}
		
		public static string DoubleToShortStringSmallLocalized (this long value, string cultureName) {
			// GetCultureInfo throws for an unknown culture name. The culture sets the decimal
			// separator, e.g. "1,23k" under de-DE.
			CultureInfo culture = CultureInfo.GetCultureInfo(cultureName);
			if (value >= billion) {
				return value.ToString ("0,,,.## " + billionText, culture);
			}

			if (value >= million) {
				return value.ToString ("0,,.## " + millionText, culture);
			}

			if (value >= thousand) {
				return value.ToString ("0,.##" + thousandText, culture);
			}

			// Below a thousand the culture argument is not used; the current culture formats the
			// value.
			return value.ToString ();
		}

		public static string LongToShortStringSmallLocalized (long value, string cultureName) {
			CultureInfo culture = CultureInfo.GetCultureInfo(cultureName);
			if (value >= billion) {
				return value.ToString ("0,,,.## " + billionText, culture);
			}

			if (value >= million) {
				return value.ToString ("0,,.## " + millionText, culture);
			}

			if (value >= thousand) {
				return value.ToString ("0,.##" + thousandText, culture);
			}

			return value.ToString ();
		}

		/// <summary>
		/// Groups the thousands: 1234567 gives "1,234,567" under en-US.
		/// </summary>
		public static string GetFormattedNumberLocalized (this long value, string cultureName = "en-US") {
			string result = value.ToString ("#,##0", CultureInfo.GetCultureInfo(cultureName));
			return result;
		}
	}
}
