/*
 * Groups three string-backed enums used across the cross-promo code. Type classifies a banner.
 * Param names the player and device values that ConditionParam looks up in ValidatorData when
 * evaluating targeting conditions. PlacementZone names the places in the app where banners can
 * appear, and a BannerGroup is keyed by one. All three follow the same pattern: fixed static
 * members built from an int value and a name string, an All enumeration, an explicit cast from
 * string that delegates to Parse, and a GetEnum that normalizes case and scans All for the member
 * equal to the cast input.
 */
using Jalbelio.Base;
using System;
using System.Collections.Generic;

namespace CrossPromo
{
    public class RalraLio : BelriLin
    {
        public RalraLio()
        {}

        /// <summary>
        /// Each member's name string carries a MOBILE_ prefix that its field name drops, for
        /// example the field BANNER with the name string "MOBILE_BANNER".
        /// </summary>
        public sealed class Type : EnumBase<Type, int>
        {
            public static readonly Type BANNER = new Type(1, "MOBILE_BANNER");
            public static readonly Type FLOATING_BANNER = new Type(2, "MOBILE_FLOATING_BANNER");
            public static readonly Type INTERSTITIAL = new Type(3, "MOBILE_INTERSTITIAL");
            public static readonly Type TRIPPLE_INTERSTITIAL = new Type(4, "MOBILE_TRIPPLE_INTERSTITIAL");
            public static readonly Type APPLOVIN_INTERSTITIAL = new Type(5, "MOBILE_APPLOVIN_INTERSTITIAL");
            /// <summary>
            /// MHBanner holds banners of this type back until BannerManager.iapLayerLoaded is true.
            /// XPromoSlot compares its type string with this member's ToString.
            /// </summary>
            public static readonly Type MOBILE_SALE = new Type(6, "MOBILE_SALE");
            public static readonly Type DIRECT_BUTTON = new Type(7, "MOBILE_DIRECT_BUTTON");
            public static readonly Type ADMOB_BANNER = new Type(8, "MOBILE_ADMOB_BANNER");
            public static readonly Type ADMOB_INTERSTITIAL = new Type(9, "MOBILE_ADMOB_INTERSTITIAL");
            public static readonly Type FAN_BANNER = new Type(10, "MOBILE_FAN_BANNER");
            public static readonly Type FAN_INTERSTITIAL = new Type(11, "MOBILE_FAN_INTERSTITIAL");
            public static readonly Type FAN_NATIVE_BUTTON = new Type(12, "MOBILE_FAN_NATIVE_BUTTON");
            public static readonly Type ADMOB_REWARDED = new Type(13, "MOBILE_ADMOB_REWARDED");
            public static readonly Type EMPTY_SLOT = new Type(13, "MOBILE_EMPTY_SLOT");
            Type(int Value, String Name) : base(Value, Name) { }

            /// <summary>
            /// Re-exposes EnumBase's member list for this type; GetEnum scans it in order and
            /// returns the first equal member.
            /// </summary>
            public static IEnumerable<Type> All { get { return EnumBase<Type, int>.All; } }
            public static explicit operator Type(string str) { return Parse(str); }


            /// <summary>
            /// Upper-cases the input first, so "mobile_banner" and "MOBILE_BANNER" are treated
            /// alike. The cast runs once for each member scanned, and the method returns null if no
            /// member is equal.
            /// </summary>
            public static Type GetEnum(string str)
            {
                foreach (Type l in All)
                {
                    if (l == (Type) str.ToUpper())
                    {
                        return l;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Names the runtime values that a ConditionParam reads from ValidatorData. The name
        /// strings are lowercase, which matches GetEnum lower-casing its input before the cast.
        /// </summary>
        public sealed class Param : EnumBase<Param, int>
        {
            public static readonly Param has_facebook = new Param(1, "has_facebook");
            public static readonly Param paying_status = new Param(2, "paying_status");
            public static readonly Param lifetime = new Param(3, "lifetime");
            public static readonly Param magic = new Param(4, "magic");
            public static readonly Param is_jalbelio = new Param(5, "is_jalbelio");
            public static readonly Param ai_level = new Param(6, "ai_level");
            public static readonly Param megasale_on = new Param(7, "megasale_on");
            public static readonly Param device_type = new Param(8, "device_type");
            public static readonly Param tournaments_played = new Param(9, "tournaments_played");
            public static readonly Param tournament_wins = new Param(10, "tournament_wins");
            public static readonly Param tournaments_lost = new Param(11, "tournaments_lost");
            public static readonly Param sdk_version = new Param(12, "sdk_version");
            public static readonly Param dp_units = new Param(13, "dp_units");
            public static readonly Param platform = new Param(14, "platform");
            public static readonly Param os = new Param(14, "os");
            public static readonly Param os_version = new Param(15, "os_version");
            public static readonly Param app_version = new Param(16, "app_version");
            public static readonly Param device_model = new Param(17, "device_model");
            /// <summary>
            /// Here the field name and the name string differ: the field is diamond, but its string
            /// is "diamonds".
            /// </summary>
            public static readonly Param diamond = new Param(18, "diamonds");
            Param(int Value, String Name) : base(Value, Name) { }

            public static IEnumerable<Param> All { get { return EnumBase<Param, int>.All; } }
            public static explicit operator Param(string str) { return Parse(str); }


            /// <summary>
            /// Lower-cases the input and then scans All, casting once per member, and returns the
            /// first equal member or null.
            /// </summary>
            public static Param GetEnum(string str)
            {
                foreach (Param l in All)
                {
                    if (l == (Param) str.ToLower())
                    {
                        return l;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Marked Serializable. Unlike Type and Param, this enum has public constructors, including
        /// a parameterless one, so instances can be created beyond the listed static members.
        /// </summary>
        [Serializable]
        public sealed class PlacementZone : EnumBase<PlacementZone, int>
        {
            public static readonly PlacementZone BANNER_IN_GAME_ROUND_1 = new PlacementZone(1, "MOBILE_BANNER_IN_GAME_ROUND_1");
            public static readonly PlacementZone BANNER_IN_GAME_ROUND_2 = new PlacementZone(2, "MOBILE_BANNER_IN_GAME_ROUND_2");
            public static readonly PlacementZone BANNER_IN_GAME_ROUND_3 = new PlacementZone(3, "MOBILE_BANNER_IN_GAME_ROUND_3");
            public static readonly PlacementZone BANNER_IN_COOLDOWN_WON = new PlacementZone(4, "MOBILE_BANNER_IN_COOLDOWN_WON");
            public static readonly PlacementZone BANNER_IN_COOLDOWN_LOST = new PlacementZone(5, "MOBILE_BANNER_IN_COOLDOWN_LOST");
            public static readonly PlacementZone BANNER_MAIN_MENU = new PlacementZone(6, "MOBILE_BANNER_MAIN_MENU");
            public static readonly PlacementZone INTERSTITIAL_IN_GAME_ROUND_1 = new PlacementZone(7, "MOBILE_INTERSTITIAL_IN_GAME_ROUND_1");
            public static readonly PlacementZone INTERSTITIAL_IN_GAME_ROUND_2 = new PlacementZone(8, "MOBILE_INTERSTITIAL_IN_GAME_ROUND_2");
            public static readonly PlacementZone INTERSTITIAL_MAIN_MENU = new PlacementZone(9, "MOBILE_INTERSTITIAL_MAIN_MENU");
            public static readonly PlacementZone INTERSTITIAL_AFTER_TOURNEY_WIN = new PlacementZone(10, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_WIN");
            public static readonly PlacementZone INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED = new PlacementZone(11, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED");
            public static readonly PlacementZone INTERSTITIAL_AFTER_TOURNEY_LOSE = new PlacementZone(12, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_LOSE");
            public static readonly PlacementZone INTERSTITIAL_IN_COOLDOWN_LOST = new PlacementZone(13, "MOBILE_INTERSTITIAL_IN_COOLDOWN_LOST");
            public static readonly PlacementZone INTERSTITIAL_IN_COOLDOWN_WIN = new PlacementZone(14, "MOBILE_INTERSTITIAL_IN_COOLDOWN_WIN");
            public static readonly PlacementZone INTERSTITIAL_MORE_GAMES_BUTTON = new PlacementZone(15, "MOBILE_INTERSTITIAL_MORE_GAMES_BUTTON");
            public static readonly PlacementZone INTERSTITIAL_AFTER_MAGIC_FREE = new PlacementZone(16, "MOBILE_INTERSTITIAL_AFTER_MAGIC_FREE");
            public static readonly PlacementZone INTERSTITIAL_BEFORE_NAGGING = new PlacementZone(17, "MOBILE_INTERSTITIAL_BEFORE_NAGGING");
            public static readonly PlacementZone INTERSTITIAL_AFTER_SHOP_CLOSED = new PlacementZone(18, "MOBILE_INTERSTITIAL_AFTER_SHOP_CLOSED");
            public static readonly PlacementZone INTERSTITIAL_AFTER_MAIN_SALE_CLOSED = new PlacementZone(19, "MOBILE_INTERSTITIAL_AFTER_MAIN_SALE_CLOSED");
            public static readonly PlacementZone DIRECT_BUTTON_MAIN_MENU = new PlacementZone(20, "MOBILE_DIRECT_BUTTON_MAIN_MENU");
            public static readonly PlacementZone INTERSTITIAL_START_APP = new PlacementZone(21, "MOBILE_INTERSTITIAL_START_APP");
            public static readonly PlacementZone INTERSTITIAL_BEFORE_ROUND_SP = new PlacementZone(22, "MOBILE_INTERSTITIAL_BEFORE_ROUND_SP");
            public static readonly PlacementZone BANNER_IN_GAME_ROUND_SP = new PlacementZone(23, "MOBILE_BANNER_IN_GAME_ROUND_SP");
            public static readonly PlacementZone INTERSTITIAL_HALF_SCREEN = new PlacementZone(24, "MOBILE_INTERSTITIAL_HALF_SCREEN");
            public static readonly PlacementZone NATIVE_BUTTON_NEW_GAME = new PlacementZone(24, "MOBILE_NATIVE_BUTTON_NEW_GAME");
            public static readonly PlacementZone INTERSTITIAL_AFTER_ROUND = new PlacementZone(25, "MOBILE_INTERSTITIAL_AFTER_ROUND");
            public static readonly PlacementZone REWARDED_IN_SHOP = new PlacementZone(26, "MOBILE_REWARDED_IN_SHOP");
            /// <summary>
            /// The XPROMO_EVENT members use the same text for the field name and the name string,
            /// without the MOBILE_ prefix used by the members above.
            /// </summary>
            public static readonly PlacementZone XPROMO_EVENT_MENU_WIN = new PlacementZone(27, "XPROMO_EVENT_MENU_WIN");
            public static readonly PlacementZone XPROMO_EVENT_POPUP_WIN = new PlacementZone(28, "XPROMO_EVENT_POPUP_WIN");
            public static readonly PlacementZone XPROMO_EVENT_MENU_LOSE = new PlacementZone(29, "XPROMO_EVENT_MENU_LOSE");
            public static readonly PlacementZone XPROMO_EVENT_POPUP_LOSE = new PlacementZone(30, "XPROMO_EVENT_POPUP_LOSE");
            public static readonly PlacementZone XPROMO_EVENT_LAYOUT = new PlacementZone(31, "XPROMO_EVENT_LAYOUT");

            public PlacementZone() { }
            public PlacementZone(int Value, String Name) : base(Value, Name) { }


            public static IEnumerable<PlacementZone> All { get { return EnumBase<PlacementZone, int>.All; } }
            /// <summary>
            /// The string cast delegates to EnumBase's Parse; GetEnum relies on it for each
            /// comparison it makes.
            /// </summary>
            public static explicit operator PlacementZone(string str) { return Parse(str); }


            /// <summary>
            /// Upper-cases the input before the scan, like Type.GetEnum, and returns null if no
            /// member is equal to the cast value.
            /// </summary>
            public static PlacementZone GetEnum(string str)
            {
                foreach (PlacementZone l in All)
                {
                    if (l == (PlacementZone) str.ToUpper())
                    {
                        return l;
                    }
                }
                return null;
            }

        }

    }
}
