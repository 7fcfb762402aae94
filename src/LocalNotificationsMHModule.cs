/*
 * Module settings holding three delays in minutes, with defaults of 15, 1440 (one day) and 1500.
 */
using Jalbelio.Framework.Modules;

[System.Serializable]
public class LocalNotificationsMHModule : MHModule
{
	public MHModuleProperty after_cooldown_minutes = new MHModuleProperty("after_cooldown_minutes", 15);
	public MHModuleProperty after_ftue_minutes = new MHModuleProperty("after_ftue_minutes", 1440);
	public MHModuleProperty after_free_magic_minutes = new MHModuleProperty("after_free_magic_minutes", 1500);
}
