/*
 * Configuration module for the tower animation modal, holding three settable thresholds with
 * defaults of 5, 10 and 5; it does no work at app start.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using System;

/// <summary>
/// Module for Tower Animation Modal.
/// </summary>
[Serializable]
public class TowerAnimationModalMHModule : MHModule
{
    public MHModuleProperty minimum_win_streak_count = new MHModuleProperty("minimum_win_streak_count", 5);
    public MHModuleProperty minimum_floor = new MHModuleProperty("minimum_floor", 10);
    public MHModuleProperty not_appeared_in_last_floors = new MHModuleProperty("not_appeared_in_last_floors", 5);

    public TowerAnimationModalMHModule()
    {
    }

    public override void AtStartApp()
    {
    }
}
