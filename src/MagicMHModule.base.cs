/*
 * Holds the magic settings: the starting amount, the daily free cooldown in seconds and its
 * quantity, and whether timestamps are checked. Starting the app creates the MagicManager.
 */
using Jalbelio.Framework.Modules;
using System;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

[Serializable]
public class MagicMHModule : MHModule
{
    // Properties
    public MHModuleProperty install_quantity = new MHModuleProperty("install_quantity", 5);
    public MHModuleProperty dailySecondsCD = new MHModuleProperty("dailySecondsCD", 86400);
    public MHModuleProperty dailyQuantity = new MHModuleProperty("dailyQuantity", 1);
    public MHModuleProperty useTimestamp = new MHModuleProperty("useTimestamp", true);

    // Methods Overrides
    public override void AtStartApp()
    {
        AlraVex.MagicManager manager = new AlraVex.MagicManager();
        manager.ToString();
    }

    public bool IsFreeDailyActive()
    {
        // A dailyQuantity of 0 or less turns the free daily off even while the module is enabled.
        return enabled.AsBool && dailyQuantity.AsInt > 0;
    }
}
