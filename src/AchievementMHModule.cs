/*
 * Creates the tower stats manager and then the achievement manager when the app starts, handing
 * each this module, and exposes both through getters. It also declares properties for the
 * achievements version (1) and achievements per page (6).
 */
using Jalbelio.Achievements;
using Jalbelio.Framework.Modules;
using UnityEngine;

public class AchievementMHModule : MHModule
{
    private AchievementManager achievementManager;
    private StatsManagerTower statsManagerTower;
    public MHModuleProperty achievements_version = new MHModuleProperty("achievements_version", 1);
    public MHModuleProperty achievements_per_page = new MHModuleProperty("achievements_per_page", 6);

    /// <summary>
    /// The stats manager is built before the achievement manager, and both getters return null
    /// until this has run.
    /// </summary>
    public override void AtStartApp()
    {
        statsManagerTower = new StatsManagerTower(this);
        statsManagerTower.ToString();
        achievementManager = new AchievementManager(this);
        achievementManager.ToString();
    }

    public AchievementManager GetAchievementManager()
    {
        return achievementManager;
    }

    public StatsManagerTower GetStatsManagerTower()
    {
        return statsManagerTower;
    }
}
