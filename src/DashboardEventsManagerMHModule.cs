/*
 * Holds the remotely tunable settings for dashboard events and answers lookups about them: whether
 * an event bundle is supported or has an action button, and which reward amount and currency it
 * pays. AtStartApp builds the DashboardEventsManager only when the module is enabled and passes
 * this module in, so the manager can read these properties; GetDashboardEventsManager hands that
 * instance out. The list lookups split a comma-separated property on each call. The two reward
 * methods branch on the same five bundle names, so a bundle known to one is known to the other.
 */
using System;
using System.Linq;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Framework.Modules;

public class DashboardEventsManagerMHModule : MHModule {

    // events manager
    private DashboardEventsManager dashboardEventsManager;

    // properties
    public MHModuleProperty events_manager_version = new MHModuleProperty("events_manager_version", 1);
    public MHModuleProperty events_time_out_duration = new MHModuleProperty("events_time_out_duration", 30000);
    public MHModuleProperty minutes_retry_after_fail = new MHModuleProperty("minutes_retry_after_fail", 3);
    public MHModuleProperty request_at_init = new MHModuleProperty("request_at_init", true);
    public MHModuleProperty splash_screen_wait_duration = new MHModuleProperty("splash_screen_wait_duration", 6);
    public MHModuleProperty send_local_notifications = new MHModuleProperty("send_local_notifications", true);
    public MHModuleProperty make_your_fame_top_players = new MHModuleProperty("make_your_fame_top_players", 5);

    // events
    public MHModuleProperty supported_events = new MHModuleProperty("supported_events", "mighty_multiplier,special_sale,special_sale_limited,magic_almighty,make_your_fame,the_elevator,multiboost,winter_holidays,babylon_tower,speed_climber,win_streak,basement_1_flash,basement_1_quick,basement_1_regular,basement_1_slow");
    /// <summary>
    /// EventHasAction checks only this list. If it and supported_events are configured apart, a
    /// bundle can have an action while IsSuportedEvent rejects it.
    /// </summary>
    public MHModuleProperty events_with_action_button = new MHModuleProperty("events_with_action_button", "special_sale,special_sale_limited,basement_1_flash,basement_1_quick,basement_1_regular,basement_1_slow");

    // events default values
    public MHModuleProperty babylon_tower_magic_reward = new MHModuleProperty("babylon_tower_magic_reward", 3);
    public MHModuleProperty winter_holidays_chance_default = new MHModuleProperty("winter_holidays_chance_default", 20);
    public MHModuleProperty winter_holidays_chance_max = new MHModuleProperty("winter_holidays_chance_max", 100);
    public MHModuleProperty winter_holidays_chance_increment = new MHModuleProperty("winter_holidays_chance_increment", 1);
    public MHModuleProperty speed_climber_rounds_to_win = new MHModuleProperty("speed_climber_rounds_to_win", 5);
    public MHModuleProperty speed_climber_minutes_left = new MHModuleProperty("speed_climber_minutes_left", 10);
    /// <summary>
    /// The remote key is speed_climber_reward_amount, not the field name. GetRewardForEvent returns
    /// this value for speed_climber.
    /// </summary>
    public MHModuleProperty speed_climber_magic_reward = new MHModuleProperty("speed_climber_reward_amount", 1);
    public MHModuleProperty speed_climber_time_penalty = new MHModuleProperty("speed_climber_time_penalty", 2);
    public MHModuleProperty win_streak_rounds_to_win = new MHModuleProperty("win_streak_rounds_to_win", 10);
    public MHModuleProperty win_streak_reward = new MHModuleProperty("win_streak_reward", 1);
    /// <summary>
    /// These remote keys are the_tower_rounds_to_win and the_tower_reward. The opposite direction
    /// below uses keys that match its field names.
    /// </summary>
    public MHModuleProperty xpromo_rounds_to_win_bis_to_tow = new MHModuleProperty("the_tower_rounds_to_win", 20);
    public MHModuleProperty xpromo_reward_bis_to_tow = new MHModuleProperty("the_tower_reward", 10);
    public MHModuleProperty xpromo_rounds_to_win_tow_to_bis = new MHModuleProperty("xpromo_rounds_to_win_tow_to_bis", 20);
    public MHModuleProperty xpromo_reward_tow_to_bis = new MHModuleProperty("xpromo_reward_tow_to_bis", 10);
    /// <summary>
    /// Parsed by CurrenciesHelper.GetCurrencyName only to pick win_streak's reward currency. The
    /// other rewarded bundles use a fixed currency.
    /// </summary>
    public MHModuleProperty generic_secondary_reward_type = new MHModuleProperty("generic_secondary_reward_type", "reshuffle");

    public override void AtStartApp() {
        // No manager is built when the module is disabled, so GetDashboardEventsManager returns
        // null until AtStartApp runs with the module enabled.
        if (!this.enabled.AsBool)
            return;
        dashboardEventsManager = new DashboardEventsManager(this);
        this.dashboardEventsManager.ToString();
    }


    public DashboardEventsManager GetDashboardEventsManager() {
        return dashboardEventsManager;
    }

    /// <summary>
    /// Re-splits the property on every call, so the current value is always used. Entries must
    /// match exactly and case-sensitively, and spaces after commas are not trimmed. With the
    /// defaults, basement_1_quick returns true and basement_2_quick returns false.
    /// </summary>
    public bool IsSuportedEvent(string functionalityBundle) {
        var eventsList = supported_events.AsString.Split(',').Cast<string>().ToList();
        if (eventsList.Contains(functionalityBundle))
            return true;
        return false;
    }

    /// <summary>
    /// Same exact-match rule as IsSuportedEvent, applied to events_with_action_button. With the
    /// defaults, special_sale gives true and mighty_multiplier gives false.
    /// </summary>
    public bool EventHasAction(string functionalityBundle) {
        var eventsList = events_with_action_button.AsString.Split(',').Cast<string>().ToList();
        if (eventsList.Contains(functionalityBundle))
            return true;
        return false;
    }

    /// <summary>
    /// Returns -1 for any event without a configured reward. Each xpromo direction pays the
    /// reward its challenge manager shows.
    /// </summary>
    public int GetRewardForEvent(string functionalityBundle) {
	    if (functionalityBundle == "babylon_tower") {
		    return babylon_tower_magic_reward.AsInt;
	    }
	    if (functionalityBundle == "speed_climber") {
		    return speed_climber_magic_reward.AsInt;
	    }
	    if (functionalityBundle == "win_streak") {
		    return win_streak_reward.AsInt;
	    }
	    if (functionalityBundle == "xpromo_challenge_bis_tow") {
		    return xpromo_reward_bis_to_tow.AsInt;
	    }
	    if (functionalityBundle == "xpromo_challenge_tow_bis") {
		    return xpromo_reward_tow_to_bis.AsInt;
	    }

	    // Bundles such as mighty_multiplier, special_sale or the basement ones reach this line.
	    return -1;
    }

    public int GetRewardForEvent(DashboardEvent dashboardEvent) {
	    // A null event throws NullReferenceException on the field access.
	    return GetRewardForEvent(dashboardEvent.functionalityBundle);
    }

    public CurrencyName GetRewardTypeForEvent(string functionalityBundle) {
	    if (functionalityBundle == "babylon_tower") {
		    return CurrencyName.Magic;
	    }
	    if (functionalityBundle == "speed_climber") {
		    return CurrencyName.Magic;
	    }
	    if (functionalityBundle == "win_streak") {
		    return CurrenciesHelper.GetCurrencyName(generic_secondary_reward_type.AsString);
	    }
	    if (functionalityBundle == "xpromo_challenge_bis_tow" || functionalityBundle == "xpromo_challenge_tow_bis") {
		    return CurrencyName.Multiplier;
	    }

	    // An unknown bundle throws here instead of getting a sentinel. This method and
	    // GetRewardForEvent recognise the same five bundles, so a -1 reward there means this call
	    // will throw.
	    throw new NotImplementedException("Event " + functionalityBundle + " does not have reward type!");
    }

    public CurrencyName GetRewardTypeForEvent(DashboardEvent dashboardEvent) {
	    return GetRewardTypeForEvent(dashboardEvent.functionalityBundle);
    }
}
