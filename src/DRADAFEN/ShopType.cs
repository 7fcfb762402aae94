/*
 * Names a shop as a pair of shop kind and currency, with value equality, so two separately created
 * objects with the same pair compare equal. Ready-made instances are exposed as static properties
 * backed by private static fields. Several share a kind and differ only in currency; defaultShop,
 * defaultDiamondsShop and defaultReshuffleShop, for instance, all use Type.defaultShop. Equals,
 * GetHashCode and == all use the same two fields, so instances work as dictionary keys and in list
 * lookups.
 */
using System;
using Jalbelio.Currencies;

namespace DRADAFEN {
    public class ShopType {
        public enum Type {
            /// <summary>
            /// Marked obsolete with error set to true, so any code that uses `any` fails to
            /// compile; shop lists replace it.
            /// </summary>
            [Obsolete("Do not use, use lists of shop types!", true)]
            any = 0,
            defaultShop = 1,
            zeroShop = 2,
            welcomeShop = 3,
            upsell = 4,
            narrowLoss = 5,
            sale = 6,
            convertDuringRound = 7,
            newGameShop = 8,
            specialSaleEventShop = 9,
            upsaleShop = 10,
            menuShop = 11,
            leaderboardReward = 12
        }

        /// <summary>
        /// These fields are public and mutable; since hashing and equality come from them, they
        /// must not change while an instance is a key in a hashed collection.
        /// </summary>
        public Type type;
        public CurrencyName currency;

        public ShopType(Type type, CurrencyName currency) {
            this.type = type;
            this.currency = currency;
        }

        /// <summary>
        /// The `as` cast yields null for null or other types; casting to object for the null test
        /// avoids calling the overloaded == operator.
        /// </summary>
        public override bool Equals(object obj) {
            ShopType other = obj as ShopType;
            if ((object) other == null) {
                return false;
            }
            return type == other.type && currency == other.currency;
        }

        /// <summary>
        /// Hashes the enum's name string rather than its number; equal instances still hash alike
        /// because both parts come from the fields Equals compares.
        /// </summary>
        public override int GetHashCode() {
            return type.ToString().GetHashCode() ^ currency.GetHashCode();
        }

        /// <summary>
        /// ReferenceEquals returns true for the same instance and for two nulls; exactly one null
        /// gives false.
        /// </summary>
        public static bool operator ==(ShopType a, ShopType b) {
            if (ReferenceEquals(a, b)) {
                return true;
            }
            if ((object) a == null || (object) b == null) {
                return false;
            }
            return a.type == b.type && a.currency == b.currency;
        }

        public static bool operator !=(ShopType a, ShopType b) {
            return !(a == b);
        }

        /// <summary>
        /// For defaultDiamondsShop this gives "ShopType defaultShop, " followed by the currency's
        /// own ToString text.
        /// </summary>
        public override string ToString() {
            return "ShopType " + type.ToString() + ", " + currency.ToString();
        }

        /// <summary>
        /// Each property returns one shared static instance, so a change to its fields through one
        /// caller is seen by every other caller.
        /// </summary>
        public static ShopType defaultShop { get { return _defaultShop; } }
        public static ShopType zeroShop { get { return _zeroShop; } }
        public static ShopType welcomeShop { get { return _welcomeShop; } }
        public static ShopType upsell { get { return _upsell; } }
        public static ShopType narrowLoss { get { return _narrowLoss; } }
        public static ShopType sale { get { return _sale; } }
        public static ShopType convertDuringRound { get { return _convertDuringRound; } }
        public static ShopType newGameShop { get { return _newGameShop; } }
        public static ShopType upsaleShop { get { return _upsaleShop; } }
        public static ShopType specialSaleEventShop { get { return _specialSaleEventShop; } }
        public static ShopType menuShop { get { return _menuShop; } }
        public static ShopType defaultDiamondsShop { get { return _defaultDiamondsShop; } }
        public static ShopType zeroDiamondsShop { get { return _zeroDiamondsShop; } }
        public static ShopType welcomeDiamondsShop { get { return _welcomeDiamondsShop; } }
        public static ShopType defaultReshuffleShop { get { return _defaultReshuffleShop; } }
        public static ShopType defaultPowerShop { get { return _defaultPowerShop; } }
        public static ShopType defaultScrapsShop { get { return _defaultScrapsShop; } }
        public static ShopType leaderboardRewardShop { get { return _leaderboardRewardShop; } }
        public static ShopType keepMultiplierShop { get { return _keepMultiplierShop; } }

        private static ShopType _defaultShop = new ShopType(Type.defaultShop, CurrencyName.Magic);
        private static ShopType _zeroShop = new ShopType(Type.zeroShop, CurrencyName.Magic);
        private static ShopType _welcomeShop = new ShopType(Type.welcomeShop, CurrencyName.Magic);
        private static ShopType _upsell = new ShopType(Type.upsell, CurrencyName.Magic);
        private static ShopType _narrowLoss = new ShopType(Type.narrowLoss, CurrencyName.Magic);
        private static ShopType _sale = new ShopType(Type.sale, CurrencyName.Magic);
        private static ShopType _convertDuringRound = new ShopType(Type.convertDuringRound, CurrencyName.Magic);
        private static ShopType _newGameShop = new ShopType(Type.newGameShop, CurrencyName.Magic);
        private static ShopType _upsaleShop = new ShopType(Type.upsaleShop, CurrencyName.Magic);
        private static ShopType _specialSaleEventShop = new ShopType(Type.specialSaleEventShop, CurrencyName.Magic);
        private static ShopType _menuShop = new ShopType(Type.menuShop, CurrencyName.Magic);
        private static ShopType _defaultDiamondsShop = new ShopType(Type.defaultShop, CurrencyName.Diamonds);
        private static ShopType _zeroDiamondsShop = new ShopType(Type.zeroShop, CurrencyName.Diamonds);
        private static ShopType _welcomeDiamondsShop = new ShopType(Type.welcomeShop, CurrencyName.Diamonds);
        private static ShopType _defaultReshuffleShop = new ShopType(Type.defaultShop, CurrencyName.Reshuffle);
        private static ShopType _defaultPowerShop = new ShopType(Type.defaultShop, CurrencyName.Power);
        private static ShopType _defaultScrapsShop = new ShopType(Type.defaultShop, CurrencyName.Scraps);
        /// <summary>
        /// The only entry that uses Type.leaderboardReward and the PiggyBank currency; the piggy
        /// bank packages list it as one of their shops.
        /// </summary>
        private static ShopType _leaderboardRewardShop = new ShopType(Type.leaderboardReward, CurrencyName.PiggyBank);
        private static ShopType _keepMultiplierShop = new ShopType(Type.defaultShop, CurrencyName.KeepMultiplier);
    }
}
