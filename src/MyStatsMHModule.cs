/*
 * Module that creates the stats manager when the app starts and holds its settings;
 * GetMyStatsManager returns null before AtStartApp has run.
 */
using Jalbelio.Framework.Modules;
using Jalbelio.MyStats;
using System;

[Serializable]
public class MyStatsMHModule : MHModule
{
    private MyStatsManager myStatsManager;

    public MHModuleProperty my_stats_version = new MHModuleProperty("my_stats_version", 1);
    /// <summary>
    /// The manager reads this as its page size for paging and page counts.
    /// </summary>
    public MHModuleProperty stats_per_page = new MHModuleProperty("stats_per_page", 6);

    public override void AtStartApp()
    {
        myStatsManager = new MyStatsManager(this);
        myStatsManager.ToString();
    }

    public MyStatsManager GetMyStatsManager()
    {
        return myStatsManager;
    }

}
