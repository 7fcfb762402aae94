using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.FAN;

[System.Serializable]
public class FANMHModule : MHModule
{
    public MHModuleProperty  board_banner_ad_unit_and           = new MHModuleProperty("board_banner_ad_unit_and", "");
    public MHModuleProperty  inters_rounds_ad_unit_and          = new MHModuleProperty("inters_rounds_ad_unit_and", "");
    /// <summary>
    /// The field name says native, but the property key is "zen_new_game_ad_unit_and". Lookups use
    /// the key string.
    /// </summary>
    public MHModuleProperty  zen_new_game_native_ad_unit_and    = new MHModuleProperty("zen_new_game_ad_unit_and", "");
    public MHModuleProperty  board_banner_ad_unit_ios           = new MHModuleProperty("board_banner_ad_unit_ios", "");
    public MHModuleProperty  inters_rounds_ad_unit_ios          = new MHModuleProperty("inters_rounds_ad_unit_ios", "");
    public MHModuleProperty  zen_new_game_native_ad_unit_ios    = new MHModuleProperty("zen_new_game_ad_unit_ios", "");

    /// <summary>
    /// The default value is a placeholder text, not real device ids.
    /// </summary>
    public MHModuleProperty  test_device_ids                    = new MHModuleProperty("test_device_ids", "YOUR_TEST_DEVICE_IDS");

    /// <summary>
    /// Use this method to initialise any services that require to be initialised before the scene loads 
    /// and require a little time to initalise (eg. Ads)
    /// </summary>
    public override void AtStartApp()
    {
        new FANManager(this);
    }
}
