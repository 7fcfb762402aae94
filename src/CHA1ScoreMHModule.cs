/*
 * Declares three integer scoring properties, each under its own key with a default value; the
 * start hook does nothing.
 */
using System;
using Jalbelio.Framework.Modules;
using UnityEngine;
using Math = System.Math;

[Serializable]
public class CHA1ScoreMHModule : MHModule
{
	public MHModuleProperty base_points = new MHModuleProperty("base_points", 1);
	public MHModuleProperty score_first_bonus = new MHModuleProperty("score_first_bonus", 1);
	public MHModuleProperty round_win_4k_bonus = new MHModuleProperty("round_win_4k_bonus", 50);

	public CHA1ScoreMHModule()
	{
	}

	public override void AtStartApp()
	{
	}
}
