/*
 * Holds the diamonds currency settings as named properties with defaults. When the module is
 * enabled, AtStartApp creates the DiamondsManager, which reads these values back through
 * GetMHModule.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Framework.Modules;
using Jalbelio.Base;
using Jalbelio.Diamonds;

public class DiamondsMHModule : MHModule
{
	public MHModuleProperty install_quantity = new MHModuleProperty ("install_quantity", 0);
	/// <summary>
	/// The default of 86400 seconds equals one day.
	/// </summary>
	public MHModuleProperty dailySecondsCD = new MHModuleProperty ("dailySecondsCD", 86400);
	public MHModuleProperty dailyQuantity = new MHModuleProperty ("dailyQuantity", 10);
	public MHModuleProperty convertTWNCD = new MHModuleProperty ("convertTWNCD", true);
	public MHModuleProperty TWNCDToDiamondsConversionRate = new MHModuleProperty ("TWNCDToDiamondsConversionRate", 5);
    public MHModuleProperty cooldownQuantity = new MHModuleProperty("cooldownQuantity", 5);
    public MHModuleProperty useTimestamp = new MHModuleProperty("useTimestamp", false);

    DiamondsManager diamondsManager;
    public override void AtStartApp ()
    {
        if (!enabled.AsBool)
            return;
        diamondsManager = new DiamondsManager();
		diamondsManager.ToString();
    }

    public DiamondsManager GetDiamondsManager()
    {
        return diamondsManager;
    }

    public bool IsFreeDailyActive()
    {
        // Free daily diamonds count as active only when the module is enabled and the daily
        // quantity is positive.
        return enabled.AsBool && dailyQuantity.AsInt > 0; }
}
