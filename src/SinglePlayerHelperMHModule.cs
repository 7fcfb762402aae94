/*
 * Configurable settings for the single-player helper. Each property pairs a config key with a
 * default, for example 3 for magic_count and -1 for fixed_ai_level.
 */
using System;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Framework.Modules;
using UnityEngine;

[Serializable]
public class SinglePlayerHelperMHModule : MHModule
{
	public MHModuleProperty use_magic = new MHModuleProperty("use_magic", false);
	public MHModuleProperty magic_count = new MHModuleProperty("magic_count", 3);
	public MHModuleProperty magic_use_operations = new MHModuleProperty("magic_use_operations", 50);
	public MHModuleProperty max_operation_count = new MHModuleProperty("max_operation_count", 100);
	public MHModuleProperty fixed_ai_level = new MHModuleProperty("fixed_ai_level", -1);
	public MHModuleProperty level_chance = new MHModuleProperty("level_chance", "default_mobile");
	/// <summary>
	/// The default is held as one comma-separated string.
	/// </summary>
	public MHModuleProperty extra_magic_level_chance = new MHModuleProperty("extra_magic_level_chance","100, 50");
	public MHModuleProperty extra_magic_operations = new MHModuleProperty("extra_magic_operations","0");
    public MHModuleProperty reset_deck_at_end = new MHModuleProperty("reset_deck_at_end", false);
    public MHModuleProperty player_level_modifier = new MHModuleProperty("player_level_modifier", 1);
	public MHModuleProperty puzzle_modifier_enabled = new MHModuleProperty("puzzle_modifier_enabled", false);
}
