using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Currencies;

namespace Jalbelio.Currencies.Converters
{
	/// <summary>
	/// A currency converter that converts from one currency to another. Logs the amount 
	/// of conversions that the player makes.
	/// </summary>
	public class CurrencyConverter<From, To> : BelriLin, ICurrencyConverter 
		where To : Currency 
		where From : Currency
	{
		protected float conversionRate;
		protected CurrencyConverterLoggingDictionary logDictionary;
		public CurrencyConverter(float conversionRate)
		{
			this.conversionRate = conversionRate;
			EventBus.Instance.Publish (new ProviderRequestAsync<CurrencyConverter<From,To>> (this));
		}
		public CurrencyConverter(float conversionRate,CurrencyConverterLoggingDictionary logDictionary )
		{
			this.conversionRate = conversionRate;
			this.logDictionary = logDictionary;
			EventBus.Instance.Publish (new ProviderRequestAsync<CurrencyConverter<From,To>> (this));
		}
		public float GetConversionRate()
		{
			return conversionRate;
		}
		public CurrencyConverterLoggingDictionary GetLogDictionary()
		{
			return logDictionary;
		}
		/// <summary>
		/// Zero is refused outright. The balance check only works if the currency handler answers
		/// synchronously, since isValid is read right after Publish.
		/// </summary>
		public bool CanConvert(int quantity)
		{
			if (quantity == 0)
				return false;
			
			bool isValid = true;
			EventBus.Instance.Publish (new CurrenciesChannel.GetAvailableCurrency<From> (
				new CurrenciesChannel.UserAvailableCurrency ((availableCurrency,timestamp) => {
					if (availableCurrency < quantity) { //cannot convert
						isValid = false;
						LogError(quantity, "Not enough "+typeof(From).Name);
					}
				})
				)
			);

			// A quantity is rejected when quantity times rate is not a whole number, so no
			// currency is lost to rounding. With a rate of 0.1, 25 fails (2.5) and 20 passes (2).
			if (isValid) {
				//check if the fraction rounding will happen
				var toConvert = (float)quantity * conversionRate;
				var rounded = Mathf.RoundToInt(toConvert);
				if (toConvert != rounded) {
					//converting this value would result in a loss of currency
					isValid = false;
				}
			}

			return isValid;

		}
		public bool CanConvertAtLeastOne(int quantity)
		{
			if (GetMaximumConvertableValue (quantity) > 0) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Subtracts the source first and adds the target only inside the subtract callback. The
		/// result is true only if both callbacks ran before Publish returned.
		/// </summary>
		public bool Convert(int quantity)
		{
			if (!CanConvert (quantity)) {
				return false;
			}

			// Negative amount, so the same update event subtracts from the source currency.
			int toSubtract = -quantity;
			int quantityToAdd = Mathf.RoundToInt( (float)quantity * conversionRate);
			bool success = false;
			var subtractResult = new CurrenciesChannel.UserAvailableCurrency( (newFromQuantity, timestamp ) => {
				Log ("Currency Converter : subtract success. Now adding "+typeof(From).Name);
				EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<To>(quantityToAdd, CurrencyUpdateSource.Conversion, new CurrenciesChannel.UserAvailableCurrency( (newToQuantity,newTimestamp) => {
						LogSuccess (quantity);
						success = true;
						EventBus.Instance.Publish (new CurrenciesChannel.CurrencyWasConverted<From,To>(quantity, quantityToAdd, logDictionary ));
					} )
					));
			} );

			EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<From>(toSubtract, CurrencyUpdateSource.Conversion, subtractResult )	);
		
			return success;
		}
		/// <summary>
		/// Returns the converted amount of the largest whole conversion up to quantity, not the
		/// source quantity. With a rate of 0.1 and quantity 25, it returns 2 (from 20).
		/// </summary>
		public int GetMaximumConvertableValue( int quantity )
		{
			//value cannot be zero, negative or higher than the quantity to convert
			if (quantity <= 0 ) {
				return 0;
			}
			//if conversion rate is higher than one, return the full quantity
			if(conversionRate >= 1)
			{
				return quantity;
			}
			//first we check wether it is enough to convert one currency
			if(quantity < Mathf.RoundToInt( 1.0f/conversionRate ))
			{
				return 0;
			}

			//go backwards from the nearest integer value
			float realConvertedValue = 0;
			int unknownTypeConvertedValue = 0;
			// Walks down one unit at a time, so the cost grows with quantity. The exact float
			// comparison decides what counts as whole.
			for(int i = quantity ; i>= 0; i-- ){
				realConvertedValue = i*conversionRate;
				unknownTypeConvertedValue = Mathf.RoundToInt (realConvertedValue);
				//when the original value does not have decimals anymore we retrun it
				if( realConvertedValue == unknownTypeConvertedValue ){
					return unknownTypeConvertedValue;
				}
			}
			//if we didn't find a "int number" just return 0
			return 0;
		} 
		void LogSuccess( int quantity){
			Log ("Success! Converted "+quantity+" "+typeof(From).Name+" to "+typeof(To).Name);
		}
		void LogError(int quantity, string errorMessage)
		{
			Log ("Cannont convert "+quantity +" "+typeof(From).Name+" to "+typeof(To).Name+". "+errorMessage);
		}
	}
}
