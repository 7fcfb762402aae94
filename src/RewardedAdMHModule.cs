/// <summary>
/// Holds the rewarded diamond-ad settings as MHModuleProperty values: both caps enabled, a session
/// cap of 5 and a daily cap of 10. When the app starts, it creates the RewardedAdCooldownDiamonds
/// that enforces them.
/// </summary>
[System.Serializable] 
public class RewardedAdMHModule : MHModule
{
    public Jalbelio.Framework.Modules.MHModuleProperty fallback_qty = new Jalbelio.Framework.Modules.MHModuleProperty("fallback_qty", 1);

    public Jalbelio.Framework.Modules.MHModuleProperty session_limit_enabled = new Jalbelio.Framework.Modules.MHModuleProperty("session_limit_enabled", true);
    /// <summary>
    /// The daily fields are read from the property keys hours_limit_enabled and
    /// hours_limit_max_count, which differ from the field names.
    /// </summary>
    public Jalbelio.Framework.Modules.MHModuleProperty daily_limit_enabled = new Jalbelio.Framework.Modules.MHModuleProperty("hours_limit_enabled", true);

    public Jalbelio.Framework.Modules.MHModuleProperty session_limit_max_count = new Jalbelio.Framework.Modules.MHModuleProperty("session_limit_max_count", 5);
    public Jalbelio.Framework.Modules.MHModuleProperty daily_limit_max_count = new Jalbelio.Framework.Modules.MHModuleProperty("hours_limit_max_count", 10);


    /// <summary>
    /// Null until AtStartApp runs. The debug menu reaches the cooldown through this property.
    /// </summary>
    public Jalbelio.AdsFree.RewardedAdCooldownDiamonds cooldown { get; private set; }
    #region MHModule API

    public override void AtStartApp()
    {
        cooldown = new Jalbelio.AdsFree.RewardedAdCooldownDiamonds();
    }

    #endregion
}
