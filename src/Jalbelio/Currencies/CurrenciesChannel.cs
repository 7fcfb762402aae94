/*
 * Defines the currency events as classes nested in CurrenciesChannel, each a GameEvent subclass,
 * so the event type alone says what is asked or reported. Requests (update, check, get) carry a
 * delegate through which the answer comes back, and notifications carry the values that changed.
 * Generic events pick the currency through the type parameter T, while the ByName and custom
 * events pick it through a CurrencyName value or a string. Events are plain data holders; only
 * ShouldPlaySound, GetDifference and ShouldUpdateVisually compute anything.
 */
using Jalbelio.Currencies.Converters;
using Jalbelio.Currencies.Rewards;
using Jalbelio.Events;
using DRADAFEN;
using UnityEngine;


namespace Jalbelio.Currencies
{
    /// <summary>
    /// CurrenciesChannel - channel for events related with currencies
    /// </summary>
    public class CurrenciesChannel : GameEvent
    {
        /// <summary>
        /// Reply delegate for quantity queries and updates; it receives a quantity and an int
        /// timestamp.
        /// </summary>
        public delegate void UserAvailableCurrency(int quantity, int timestamp);
        /// <summary>
        /// Reply delegate for CheckAvailableCurrency, receiving only a yes or no answer.
        /// </summary>
        public delegate void UserHasCurrency(bool hasCurrency);
        
        #region Update currency

        /// <summary>
        /// Request CurrenciesManager to update {T} to {quantity}.
        /// </summary>
        public class UpdateCurrencyQuantity<T> : CurrenciesChannel where T : Currency
        {
            /// <summary>
            /// Null when the optional constructor argument is omitted, so whoever replies has to
            /// test it before invoking it.
            /// </summary>
            public UserAvailableCurrency callback;
            public int quantity { get; private set; }
            public CurrencyUpdateSource source { get; private set; }

            public UpdateCurrencyQuantity(int currencyToAdd, CurrencyUpdateSource source, UserAvailableCurrency callback = null)
            {
                this.quantity = currencyToAdd;
                this.callback = callback;
                this.source = source;
            }

            /// <summary>
            /// False for FTUEReward, UpdateReward, WelcomeGift, TournamentRoundWin and CIL, true
            /// for every other source; CurrencyQuantityHasBeenUpdated repeats the same rule, so a
            /// change to one list should be made in both.
            /// </summary>
            public bool ShouldPlaySound()
            {
                return (source != CurrencyUpdateSource.FTUEReward
                    && source != CurrencyUpdateSource.UpdateReward
                    && source != CurrencyUpdateSource.WelcomeGift
                    && source != CurrencyUpdateSource.TournamentRoundWin
                    && source != CurrencyUpdateSource.CIL);
            }
        }

        /// <summary>
        /// When {T} was updated. Event contains old and new value.
        /// </summary>
        public class CurrencyQuantityHasBeenUpdated<T> : CurrenciesChannel where T : Currency
        {
            /// <summary>
            /// Quantity before the update; newValue is the quantity after it.
            /// </summary>
            public int oldValue;
            public int newValue;
            public CurrencyUpdateSource source;

            public CurrencyQuantityHasBeenUpdated(int oldValue, int newValue, CurrencyUpdateSource source)
            {
                this.oldValue = oldValue;
                this.newValue = newValue;
                this.source = source;
            }

            /// <summary>
            /// Returns differences betwen old value and new value
            /// </summary>
            public int GetDifference()
            {
                // Positive for a gain and negative for a spend, e.g. oldValue 100 and newValue 70
                // give -30.
                return this.newValue - this.oldValue;
            }

            /// <summary>
            /// Should update visually.
            /// </summary>
            public bool ShouldUpdateVisually()
            {
                // base.GetType() still returns the runtime type, so this is true only for an exact
                // CurrencyQuantityHasBeenUpdated<T>, false for the CurrencyQuantityVisualUpdate<T>
                // subclass, and false whenever the source is UpdateReward.
                return (base.GetType() == typeof(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<T>)
                        && source != CurrencyUpdateSource.UpdateReward);
            }

            public bool ShouldPlaySound()
            {
                return (source != CurrencyUpdateSource.FTUEReward
                    && source != CurrencyUpdateSource.UpdateReward
                    && source != CurrencyUpdateSource.WelcomeGift
                    && source != CurrencyUpdateSource.TournamentRoundWin
                    && source != CurrencyUpdateSource.CIL);
            }
        }

        /// <summary>
        /// Same data as its base, but its own type makes ShouldUpdateVisually return false and lets
        /// a receiver tell it apart from a plain update.
        /// </summary>
        public class CurrencyQuantityVisualUpdate<T> : CurrencyQuantityHasBeenUpdated<T> where T : Currency
        {
            public CurrencyQuantityVisualUpdate(int oldValue, int newValue, CurrencyUpdateSource source) : base(oldValue, newValue, source)
            {
               
            }
        }
        #endregion

        #region user checkers
        /// <summary>
        /// Check currency amount. Returns true/false.
        /// </summary>
        public class CheckAvailableCurrency<T> : CurrenciesChannel where T : Currency
        {
            /// <summary>
            /// Answer arrives as a bool through UserHasCurrency rather than as a quantity.
            /// </summary>
            public UserHasCurrency callback;
            public int amountToCheck { get; private set; }

            /// <summary>
            /// Without an explicit amount, amountToCheck is set to 1.
            /// </summary>
            public CheckAvailableCurrency(UserHasCurrency callback)
            {
                this.callback = callback;
                this.amountToCheck = 1;
            }

            public CheckAvailableCurrency(int amountToCheck, UserHasCurrency callback)
            {
                this.callback = callback;
                this.amountToCheck = amountToCheck;
            }
        }

        /// <summary>
        /// Asks for the quantity of the currency chosen by T; the answer comes back through
        /// callback with a timestamp.
        /// </summary>
        public class GetAvailableCurrency<T> : CurrenciesChannel where T : Currency
        {
            public UserAvailableCurrency callback;
            public GetAvailableCurrency(UserAvailableCurrency callback)
            {
                this.callback = callback;
            }
        }

        /// <summary>
        /// Same query as GetAvailableCurrency, but the currency is chosen at run time by a
        /// CurrencyName value instead of a type parameter.
        /// </summary>
        public class GetAvailableCurrencyByName : CurrenciesChannel
        {
            public CurrencyName currency;
            public UserAvailableCurrency callback;
            public GetAvailableCurrencyByName(CurrencyName currency, UserAvailableCurrency callback)
            {
                this.currency = currency;
                this.callback = callback;
            }
        }

        /// <summary>
        /// Was used at the beginning of the game, not recommended to use in a middle of the game. Use UpdateCurrencyByName
        /// </summary>
        public class SetAvailableCurrencyByName : CurrenciesChannel
        {
            /// <summary>
            /// Passed through alongside the quantity; this event sets an absolute value instead of
            /// adding to one.
            /// </summary>
            public int timestamp;
            public CurrencyName currency;
            public int quantity;
            public CurrencyUpdateSource source;
            public SetAvailableCurrencyByName(CurrencyName currency, int quantity, int timestamp, CurrencyUpdateSource source)
            {
                this.currency = currency;
                this.quantity = quantity;
                this.timestamp = timestamp;
                this.source = source;
            }
        }

        /// <summary>
        /// Carries a quantity and a source for the named currency, plus optional animation data for
        /// the change.
        /// </summary>
        public class UpdateCurrencyByName : CurrenciesChannel
        {
            public CurrencyUpdateSource updateSource;
            public CurrencyName currency;
            public int quantity;
            public bool withAnimation;
            public Vector3 animationStartPos;
            
            public UpdateCurrencyByName(CurrencyName currency, int quantity, CurrencyUpdateSource updateSource, Vector3 animationStartPos, bool withAnimation)
            {
                this.currency = currency;
                this.quantity = quantity;
                this.updateSource = updateSource;
                this.withAnimation = withAnimation;
                this.animationStartPos = animationStartPos;
            }

            /// <summary>
            /// Leaves withAnimation false and animationStartPos at Vector3.zero, the field
            /// defaults, so this overload describes an update without animation.
            /// </summary>
            public UpdateCurrencyByName(CurrencyName currency, int quantity, CurrencyUpdateSource updateSource)
            {
                this.currency = currency;
                this.quantity = quantity;
                this.updateSource = updateSource;
            }

        }
        #endregion

        #region Free rewards

        /// <summary>
        /// When the player has claimed his weekly, daily etc. reward.
        /// </summary>
        public class RewardWasClaimed<T> : CurrenciesChannel where T : IFreeCurrencyReward
        {
            /// <summary>
            /// Holds whatever IFreeCurrencyReward T was passed as the constructor's what argument,
            /// not only daily rewards.
            /// </summary>
            public T daily { get; private set; }
            public CurrencyPackage package { get; private set; }

            public RewardWasClaimed(T what, CurrencyPackage package)
            {
                this.daily = what;
                this.package = package;
            }
        }
        #endregion

        #region Converters

        /// <summary>
        /// When the player has converted one currency into another.
        /// </summary>
        public class CurrencyWasConverted<From,To> : CurrenciesChannel where From : Currency where To : Currency
        {
            /// <summary>
            /// Amounts of the From currency and of the To currency in the conversion; the generic
            /// arguments name the two currencies.
            /// </summary>
            public int fromQuantity;
            public int toQuantity;
            /// <summary>
            /// Optional extra logging data; null when the constructor argument is omitted.
            /// </summary>
            public CurrencyConverterLoggingDictionary logDict;
            public CurrencyWasConverted(int fromQuantity, int toQuantity, CurrencyConverterLoggingDictionary logDict = null)
            {
                this.fromQuantity = fromQuantity;
                this.toQuantity = toQuantity;
                this.logDict = logDict;
            }

        }
        #endregion

        #region Custom Currency

        /// <summary>
        /// Request CurrenciesManager to update a custom currency by {currencyQuantity}.
        /// </summary>
        public class UpdateCustomCurrency : CurrenciesChannel
        {
            /// <summary>
            /// Identifies the currency by the currencyType string instead of a type parameter, so
            /// no compile-time check ties it to a Currency type; callback is null unless one is
            /// passed.
            /// </summary>
            public UserAvailableCurrency callback;
            public int currencyQuantity { get; private set; }
            public CurrencyUpdateSource source { get; private set; }
            public string currencyType { get; private set; }

            public UpdateCustomCurrency(int currencyToAdd, string currencyType, CurrencyUpdateSource source, UserAvailableCurrency callback = null)
            {
                this.currencyQuantity = currencyToAdd;
                this.currencyType = currencyType;
                this.callback = callback;
                this.source = source;
            }
        }
        #endregion
    }
}
