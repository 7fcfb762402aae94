/*
 * Configuration module for the automated opponent. It declares tunable properties with defaults:
 * level bounds, per-outcome level modifiers, hint-strategy parameter sets, per-paying-status
 * minimum levels and dynamic level buffs. At app start it builds the realtime-modifiers object
 * chosen by player_realtime_modifiers. This class reads only enabled and
 * player_realtime_modifiers; the other values are public fields for other code to read.
 */
using System;
using Jalbelio.Framework.Modules;
using UnityEngine;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Tower;

[System.Serializable]
public class AutoOpponentMHModule : MHModule
{
	private PlayerRealtimeModifiersBase playerRealTimeModifiers;

	// player_realtime_modifiers = default
	// Available options are: 
	// 'default' - fixed delay between player moves for all levels
	// 'tower' 	 - sped up delay between player moves for tower
	public MHModuleProperty player_realtime_modifiers = new MHModuleProperty("player_realtime_modifiers", "default");

	/// <summary>
	/// The default level of 17 sits inside the configured range of 1 to 50.
	/// </summary>
	public MHModuleProperty default_level = new MHModuleProperty("default_level", 17);
	public MHModuleProperty min_level = new MHModuleProperty("min_level", 1);
	public MHModuleProperty max_level = new MHModuleProperty("max_level", 50);
	/// <summary>
	/// Signed defaults are +1 for both win entries, -2 for both lose entries and -7 for magic use.
	/// lose_modifier_divide_by defaults to 1.
	/// </summary>
	public MHModuleProperty win_modifier = new MHModuleProperty("win_modifier", 1);
	public MHModuleProperty win_4k_modifier = new MHModuleProperty("win_4k_modifier", 1);
	public MHModuleProperty lose_modifier = new MHModuleProperty("lose_modifier", -2);
	public MHModuleProperty lose_4k_modifier = new MHModuleProperty("lose_4k_modifier", -2);
	public MHModuleProperty use_magic_modifier = new MHModuleProperty("use_magic_modifier", -7);
	public MHModuleProperty lose_modifier_divide_by = new MHModuleProperty("lose_modifier_divide_by", 1);
	public MHModuleProperty hint_strategy_default_params = new MHModuleProperty("hint_strategy_default_params", "default_mobile");
	public MHModuleProperty hint_strategy_level_timings = new MHModuleProperty("hint_strategy_level_timings", "default_mobile");
	public MHModuleProperty hint_strategy_magic_quantity = new MHModuleProperty("hint_strategy_magic_quantity", 2);
	public MHModuleProperty hint_strategy_magic_operations = new MHModuleProperty("hint_strategy_magic_operations", 50);
	public MHModuleProperty hint_strategy_chance_score = new MHModuleProperty("hint_strategy_chance_score", "default_mobile");
	/// <summary>
	/// Off by default. The four per-status minimums all default to 1, the same as min_level.
	/// </summary>
	public MHModuleProperty min_level_per_paying_status = new MHModuleProperty("min_level_per_paying_status", false);
	public MHModuleProperty min_level_non_payer = new MHModuleProperty("min_level_non_payer", 1);
	public MHModuleProperty min_level_regular = new MHModuleProperty("min_level_regular", 1);
	public MHModuleProperty min_level_dolphin = new MHModuleProperty("min_level_dolphin", 1);
	public MHModuleProperty min_level_whale = new MHModuleProperty("min_level_whale", 1);
	public MHModuleProperty database = new MHModuleProperty("database", "sqllite");

	public MHModuleProperty use_real_avatars = new MHModuleProperty("use_real_avatars", true);

	/// <summary>
	/// Off by default. Buff and debuff are symmetric at +8 and -8, each with a lead of 12 to apply
	/// and 0 to remove.
	/// </summary>
	public MHModuleProperty dynamic_ai_level = new MHModuleProperty("dynamic_ai_level", false);
	public MHModuleProperty ai_level_buff = new MHModuleProperty("ai_level_buff", 8);
	public MHModuleProperty lead_for_buff = new MHModuleProperty("lead_for_buff", 12);
	public MHModuleProperty lead_for_remove_buff = new MHModuleProperty("lead_for_remove_buff", 0);
	public MHModuleProperty ai_level_debuff = new MHModuleProperty("ai_level_debuff", -8);
	public MHModuleProperty lead_for_debuff = new MHModuleProperty("lead_for_debuff", 12);
	public MHModuleProperty lead_for_remove_debuff = new MHModuleProperty("lead_for_remove_debuff", 0);
	/// <summary>
	/// The per-round modifiers default to -3, 3 and 12.
	/// </summary>
	public MHModuleProperty ai_level_modifier_round_1 = new MHModuleProperty("ai_level_modifier_round_1", -3);
	public MHModuleProperty ai_level_modifier_round_2 = new MHModuleProperty("ai_level_modifier_round_2", 3);
	public MHModuleProperty ai_level_modifier_round_3 = new MHModuleProperty("ai_level_modifier_round_3", 12);

	public MHModuleProperty keep_multiplier_modifier = new MHModuleProperty("keep_multiplier_modifier", 0);

	public AutoOpponentMHModule(){}

	public override void AtStartApp()
	{
		// When the module is disabled nothing is created, and playerRealTimeModifiers stays null.
		if(enabled.AsBool) 
		{
			// The string is matched exactly and case-sensitively. Both "instant" and any unknown
			// value throw, so a bad config fails at app start.
			switch(player_realtime_modifiers.AsString)
			{
				case "default":
					playerRealTimeModifiers = new PlayerRealtimeModifiers();
					break;
				case "tower":
					playerRealTimeModifiers = new TowerPlayerRealtimeModifiers();
					break;
				case "instant":
					throw new UnityException("instant realtime modifiers no longer supported!");
				default:
					throw new UnityException("Unknown PlayerRealtimeModifiers type");
			}

			if(playerRealTimeModifiers == null)
			{
				throw new UnityException("Cound not create PlayerRealtimeModifiers!");
			}
		}
	}

}
