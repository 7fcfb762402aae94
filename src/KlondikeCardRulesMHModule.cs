using Jalbelio.BoardV2;
using Jalbelio.Framework.Modules;

public class KlondikeCardRulesMHModule : MHModule
{
    public MHModuleProperty one_way_foundations = new MHModuleProperty("one_way_foundations", false);
    public MHModuleProperty has_default_value_for_platform = new MHModuleProperty("has_default_value_for_platform", true);
    public MHModuleProperty owf_undo_disabled = new MHModuleProperty("owf_undo_disabled", true);

    public KlondikeCardRulesMHModule() : base()
    {
    }

    public override void AtStartApp()
    {
        if (has_default_value_for_platform.AsBool && one_way_foundations.IsDefaultValue)
        {
            one_way_foundations.OverwriteValue(GetDefaultValueBasedOnPlatform().ToString());
        }
    }

    private static bool GetDefaultValueBasedOnPlatform()
    {
#if UNITY_ANDROID || UNITY_IOS
        return false;
#else
    return true;
#endif
    }
}
