/*
 * Maps an event's functionality bundle string to what other code needs: a localisation key for its
 * title, a reward name, a prefab id, and membership tests for the basement, trick-or-treat and
 * cross-promotion groups. Basement and trick-or-treat bundles come in four variants that differ
 * only by suffix, and the helpers fold them together. Adding a variant therefore means updating
 * every switch and predicate that lists its siblings.
 */
using System;
using UnityEngine;

public static class DashboardEventsBundles
{
    /// <summary>
    /// Bundle values as they arrive on events; every mapping below compares against these exact
    /// lowercase strings.
    /// </summary>
    public const string MIGHTY_MULTIPLIER = "mighty_multiplier";
    public const string SPECIAL_SALE = "special_sale";
    public const string MAGIC_ALMIGHTY = "magic_almighty";
	public const string MAKE_YOUR_FAME = "make_your_fame";
	public const string MULTIBOOST = "multiboost";
	public const string SPECIAL_SALE_LIMITED = "special_sale_limited"; 
	public const string THE_ELEVATOR = "the_elevator";
	public const string BABYLON_TOWER = "babylon_tower";
	public const string WINTER_HOLIDAYS = "winter_holidays";
	public const string SPEED_CLIMBER = "speed_climber";
	public const string WIN_STREAK = "win_streak";
	public const string MAGIC_DISCOVER = "magic_discover";
	public const string XPROMO_BIS_TOW = "xpromo_challenge_bis_tow";
	public const string XPROMO_TOW_BIS = "xpromo_challenge_tow_bis";
	public const string BASEMENT_1_FLASH = "basement_1_flash";
	public const string BASEMENT_1_QUICK = "basement_1_quick";
	public const string BASEMENT_1_REGULAR = "basement_1_regular";
	public const string BASEMENT_1_SLOW = "basement_1_slow";
	public const string BASEMENT_2_FLASH = "basement_2_flash";
	public const string BASEMENT_2_QUICK = "basement_2_quick";
	public const string BASEMENT_2_REGULAR = "basement_2_regular";
	public const string BASEMENT_2_SLOW = "basement_2_slow";
	public const string TRICK_OR_TREAT_FLASH = "trick_or_treat_flash";
	public const string TRICK_OR_TREAT_QUICK = "trick_or_treat_quick";
	public const string TRICK_OR_TREAT_REGULAR = "trick_or_treat_regular";
	public const string TRICK_OR_TREAT_SLOW = "trick_or_treat_slow";

    /// <summary>
    /// Returns the localisation key that the popup passes to Language.Get. Variants collapse:
    /// basement_2_slow gives BASEMENT and trick_or_treat_quick gives TRICK_OR_TREAT.
    /// </summary>
    public static string GetNameLocalizationKey(string functionalityBundle)
    {
        switch (functionalityBundle)
        {
            case MIGHTY_MULTIPLIER:
	            return "MIGHTY_MULTIPLIER";
            case SPECIAL_SALE:
	            return "SPECIAL_SALE";
            case MAGIC_ALMIGHTY:
	            return "MAGIC_ALMIGHTY";
            case SPECIAL_SALE_LIMITED:
	            return "SPECIAL_SALE_LIMITED";
            case THE_ELEVATOR:
	            return "THE_ELEVATOR";
			case MAKE_YOUR_FAME:
				return "MAKE_YOUR_FAME";
			case MULTIBOOST:
				return "MULTIBOOST";
			case WINTER_HOLIDAYS:
				return "WINTER_HOLIDAYS";
			case BABYLON_TOWER:
				return "BABYLON_TOWER";
			case SPEED_CLIMBER:
				return "SPEED_CLIMBER";
			case WIN_STREAK:
				return "WIN_STREAK";
			case BASEMENT_1_FLASH:
			case BASEMENT_1_QUICK:
			case BASEMENT_1_REGULAR:
			case BASEMENT_1_SLOW:
			case BASEMENT_2_FLASH:
			case BASEMENT_2_QUICK:
			case BASEMENT_2_REGULAR:
			case BASEMENT_2_SLOW:
	            return "BASEMENT";
			case XPROMO_BIS_TOW:
				return "THE_TOWER";
			case XPROMO_TOW_BIS:
				return "THE_BISTRO";
			case TRICK_OR_TREAT_FLASH:
			case TRICK_OR_TREAT_QUICK:
			case TRICK_OR_TREAT_REGULAR:
			case TRICK_OR_TREAT_SLOW:
				return "TRICK_OR_TREAT";
			case MAGIC_DISCOVER:
				return "DETECTIVE_MAGIC";
		}
        // Reached by any bundle without a case above, including null, because a switch on a null
        // string matches no case label.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Only multiboost has a reward name. Null, empty and every other bundle give an empty string,
    /// so an empty result means no reward name is defined.
    /// </summary>
    public static string GetRewardNameForEventBundle(string functionalityBundle)
    {
	    if (string.IsNullOrEmpty(functionalityBundle))
	    {
			return string.Empty;
	    }
	    
	    switch (functionalityBundle)
	    {
			case MULTIBOOST:
				return "multiplier";
			default:
				return string.Empty;
	    }
	}

    /// <summary>
    /// True for all eight basement bundles and all four trick-or-treat bundles, so trick-or-treat
    /// events also take the basement-only completed path in the attacher's GetPrefabSlugForEvent.
    /// </summary>
    public static bool IsBasementEvent(string functionalityBundle)
    {
	    return functionalityBundle == DashboardEventsBundles.BASEMENT_1_FLASH ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_1_QUICK ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_1_REGULAR ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_1_SLOW ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_FLASH ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_QUICK ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_REGULAR ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_SLOW ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_FLASH ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_QUICK ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_REGULAR ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_SLOW;
    }
    
    /// <summary>
    /// Excludes the basement_1 bundles, covering only the basement_2 and trick-or-treat variants.
    /// </summary>
    public static bool IsBasementWithScrapsEvent(string functionalityBundle)
    {
	    return functionalityBundle == DashboardEventsBundles.BASEMENT_2_FLASH ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_QUICK ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_REGULAR ||
	           functionalityBundle == DashboardEventsBundles.BASEMENT_2_SLOW ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_FLASH ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_QUICK ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_REGULAR ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_SLOW;
    }
    
    public static bool IsTrickOrTreatEvent(string functionalityBundle)
    {
	    // A subset of both basement predicates above.
	    return functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_FLASH ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_QUICK ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_REGULAR ||
	           functionalityBundle == DashboardEventsBundles.TRICK_OR_TREAT_SLOW;
    }

    public static bool IsXpromoEvent(string functionalityBundle)
    {
	    return functionalityBundle == DashboardEventsBundles.XPROMO_BIS_TOW ||
	           functionalityBundle == DashboardEventsBundles.XPROMO_TOW_BIS;
    }

    /// <summary>
    /// Gives the prefab id used in slot slugs. Basement variants collapse to basement and
    /// trick-or-treat variants to trick_or_treat. Any other bundle comes back unchanged, so
    /// magic_discover yields magic_discover and null yields null.
    /// </summary>
    public static string GetPrefabId(string functionalityBundle)
    {
	    switch (functionalityBundle)
	    {
		    case BASEMENT_1_FLASH:
		    case BASEMENT_1_QUICK:
		    case BASEMENT_1_REGULAR:
		    case BASEMENT_1_SLOW:
		    case BASEMENT_2_FLASH:
		    case BASEMENT_2_QUICK:
		    case BASEMENT_2_REGULAR:
		    case BASEMENT_2_SLOW:
			    return "basement";

		    case TRICK_OR_TREAT_FLASH:
		    case TRICK_OR_TREAT_QUICK:
		    case TRICK_OR_TREAT_REGULAR:
		    case TRICK_OR_TREAT_SLOW:
			    return "trick_or_treat";
	    }

	    // A null or empty bundle passes straight through; the attachers then return no slugs,
	    // because their final check sees an empty bundle.
	    return functionalityBundle;
    }
}
