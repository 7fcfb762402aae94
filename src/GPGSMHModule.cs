/*
 * Declares a serializable module with three named MHModuleProperty flags for app start init,
 * sign-in and quest fetching, each created as true.
 */
using System;
using UnityEngine;
using Jalbelio.Framework.Modules;

[Serializable]
public class GPGSMHModule : MHModule
{
    public MHModuleProperty app_start_init = new MHModuleProperty("app_start_init", true);
    public MHModuleProperty app_start_sign_in = new MHModuleProperty("app_start_sign_in", true);
    public MHModuleProperty app_start_fetch_quests = new MHModuleProperty("app_start_fetch_quests", true);
}
