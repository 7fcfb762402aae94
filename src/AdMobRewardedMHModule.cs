/*
 * Declares the configurable settings for rewarded AdMob ads as named properties with defaults:
 * unit ids per platform, whether to load at start, and wait times after load errors, network
 * errors and a closed ad. At app start it constructs an AdMobRewardedManager and keeps it in a
 * private field.
 */
using Jalbelio.AdMob.Rewarded;
using Jalbelio.Framework.Modules;

[System.Serializable]
public class AdMobRewardedMHModule : MHModule
{
	public MHModuleProperty android_rewarded_ad_unit_id = new MHModuleProperty("android_rewarded_ad_unit_id", "YOUR_ANDROID_REWARDED_AD_UNIT_ID");

	public MHModuleProperty ios_rewarded_ad_unit_id = new MHModuleProperty("ios_rewarded_ad_unit_id", "YOUR_IOS_REWARDED_AD_UNIT_ID");

	public MHModuleProperty load_rewared_video_at_start = new MHModuleProperty("load_rewared_video_at_start", true);

	public MHModuleProperty time_to_wait_after_load_error = new MHModuleProperty("time_to_wait_after_load_error", 5f);

	public MHModuleProperty time_to_wait_after_no_network_error = new MHModuleProperty("time_to_wait_after_no_network_error", 60f);

	public MHModuleProperty time_to_wait_after_ad_closed = new MHModuleProperty("time_to_wait_after_ad_closed", 1f);

	private AdMobRewardedManager adMobRewardedManager;

	public override void AtStartApp()
	{
		// The manager is created only here, so the field stays null until AtStartApp has run.
		adMobRewardedManager = new AdMobRewardedManager();
		adMobRewardedManager.ToString();
	}
}
