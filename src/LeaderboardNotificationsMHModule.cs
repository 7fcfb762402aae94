/*
 * Module settings with one flag, use_last_login_times, which defaults to true.
 */
using Jalbelio.Framework.Modules;

[System.Serializable]
public class LeaderboardNotificationsMHModule : MHModule
{
	public MHModuleProperty use_last_login_times = new MHModuleProperty("use_last_login_times", true);
}
