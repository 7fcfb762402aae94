/*
 * Defines the currency identifiers and one nested marker class per currency, used as type
 * arguments such as CurrencyConverter<Currency.Diamonds, Currency.Magic>. Each marker reports its
 * enum value through a static GetCurrencyType, and most carry an itemId string. GetCurrencyLabel
 * maps an enum value to localized display text, and CurrenciesHelper maps text back to an enum
 * value.
 */
using UnityEngine;
using Jalbelio.Base;

namespace Jalbelio.Currencies{
	/// <summary>
	/// Members take implicit values from 0 (None) upward, so inserting a member shifts the numeric
	/// value of every later one.
	/// </summary>
	public enum CurrencyName{
		None,
		Magic,
		InGameTime,
		TournamentWithoutCooldown,
		#pragma warning disable 0618
		[System.Obsolete("This was used by VER1, need to reimplement if used in another project")]
		Coins,
		#pragma warning restore 0618
		Diamonds, PiggyBank, Reshuffle, Power, Scraps, KeepMultiplier, Multiplier, Candy
	}
	public class Currency : BelriLin 
	{
		public Currency(){
		}

		/// <summary>
		/// Static, so each nested class hides it with new rather than overriding it; the result
		/// depends on the class named at the call site, and Currency itself gives None.
		/// </summary>
		public static CurrencyName GetCurrencyType()
		{
					return CurrencyName.None;
		}
			
		/// <summary>
		/// Returns the singular text unless plural is true; Magic and Multiplier use one text for
		/// both. PiggyBank shares the Diamonds texts. Any value without a case, such as None, Power
		/// or KeepMultiplier, throws NotImplementedException.
		/// </summary>
		public static string GetCurrencyLabel (CurrencyName currencyName, bool plural = false)
		{
			switch (currencyName) {
			case CurrencyName.Magic:
				return Language.Get ("MAGIC_TEXT");
			case CurrencyName.Diamonds:
				return plural ? Language.Get("DIAMONDS_TEXT") : Language.Get ("DIAMONDS_TEXT_SINGULAR");
			case CurrencyName.Reshuffle:
				return plural ? Language.Get("RESHUFFLES_TEXT") : Language.Get ("RESHUFFLE_TEXT");
			case CurrencyName.PiggyBank:
				return plural ? Language.Get ("DIAMONDS_TEXT") : Language.Get ("DIAMONDS_TEXT_SINGULAR");
			case CurrencyName.Multiplier:
				return Language.Get ("MULTIPLIER_LABEL");
			case CurrencyName.Scraps:
				return plural ? Language.Get ("SCRAPS_TEXT") : Language.Get ("SCRAP_TEXT");
			case CurrencyName.Candy:
				return plural ? Language.Get ("TRICK_OR_TREAT_CANDIES") : Language.Get ("TRICK_OR_TREAT_CANDY");
			}
			throw new System.NotImplementedException ();
		}	

		public class Magic:Currency{

			public new const string itemId = "magic";

			public Magic(){
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Magic;
			}

		}

		/// <summary>
		/// Unlike most siblings, InGameTime and TournamentWithoutCooldown declare no itemId.
		/// </summary>
		public class InGameTime:Currency{

			public InGameTime(){
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.InGameTime;
			}

		}

		public class TournamentWithoutCooldown:Currency{

			public TournamentWithoutCooldown(){
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.TournamentWithoutCooldown;
			}

		}

		/// <summary>
		/// The true flag on this attribute turns any reference to Coins into a compile error rather
		/// than a warning.
		/// </summary>
		[System.ObsoleteAttribute("This was used by VER1, need to reimplement if used in another project", true)]
		public class Coins:Currency{

			public new const string itemId = "coins";

			public Coins(){
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Coins;
			}

		}

		public class Diamonds:Currency{

			public new const string itemId = "diamonds";

			public Diamonds() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Diamonds;
			}

		}

		public class PiggyBank:Currency{

			public new const string itemId = "piggybank";

			public PiggyBank() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.PiggyBank;
			}

		}
			
		public class Reshuffle:Currency{

			public new const string itemId = "reshuffle";

			public Reshuffle () : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Reshuffle;
			}

		}

		public class Power:Currency{

			public new const string itemId = "power";

			public Power() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Power;
			}

		}

		public class Scraps:Currency{

			public new const string itemId = "scraps";

			public Scraps() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Scraps;
			}

		}
	
		public class KeepMultiplier:Currency{
			public new const string itemId = "keep_multiplier";

			public KeepMultiplier() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.KeepMultiplier;
			}


		}

		public class Multiplier:Currency{

			public new const string itemId = "multiplier";

			public Multiplier() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Multiplier;
			}

		}
	
		public class Candy:Currency{

			public new const string itemId = "candy";

			public Candy() : base() {
			}

			new public static CurrencyName GetCurrencyType()
			{
				return CurrencyName.Candy;
			}

		}

	}

	public static class CurrenciesHelper {

		/// <summary>
		/// Filled with all enum values on the first GetCurrencyName call and reused afterwards.
		/// </summary>
		static System.Array allCurrencies = null;

		/// <summary>
		/// Compares lower-cased text, so "DIAMONDS" and "diamonds" both give CurrencyName.Diamonds.
		/// Text matching no member throws, and a null argument fails at its ToLower call.
		/// </summary>
		public static CurrencyName GetCurrencyName(string currencyName){
			if (allCurrencies == null) {
				allCurrencies = System.Enum.GetValues (typeof(CurrencyName));
			}
			foreach (CurrencyName item in allCurrencies) {
				if (item.ToString ().ToLower () == currencyName.ToLower ()) {
					return item;
				}
			}
			throw new System.Exception ("Unkwon currency "+currencyName);
		}

	}

}
