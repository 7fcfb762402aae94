/*
 * A module of tunable scoring numbers and the arithmetic for multipliers, scores and floors after
 * wins and resets. Each method reads its divisor from a property when it is called.
 */
using System;
using Jalbelio.Framework.Modules;
using UnityEngine;

[Serializable]
public class TowerScoreMHModule : MHModule
{
	public MHModuleProperty fundation_base_score = new MHModuleProperty("fundation_base_score", 10);
	public MHModuleProperty rounds_multiplier = new MHModuleProperty("rounds_multiplier", 1);
	public MHModuleProperty score_multiplier_start_divider = new MHModuleProperty("score_multiplier_start_divider", 1);
	public MHModuleProperty reset_floor_divider = new MHModuleProperty("reset_floor_divider", 2);
	public MHModuleProperty reset_score_divider = new MHModuleProperty("reset_score_divider", 2);
	public MHModuleProperty multiplier_divider = new MHModuleProperty("multiplier_divider", 3);
	public MHModuleProperty multiplier_event_divider = new MHModuleProperty("multiplier_event_divider", 2);

	public TowerScoreMHModule()
	{
	}

	public override void AtStartApp()
	{
	}

	[Obsolete("Use storage.ScoreMultiplier instead.")]
	public int GetRelativeMultiplier(int towerLevel, int scoreMultiplierAfterReset)
	{
		// towerLevel / 3 is integer division before the floor. For example, level 7 with a rounds
		// multiplier of 1 and a reset multiplier of 2 gives 2 + 1 × (1 + 2) = 5.
		return scoreMultiplierAfterReset + (rounds_multiplier.AsInt * (1 + Mathf.FloorToInt(towerLevel / 3)));
	}

	// This is the cumulated multiplier, ex: 100 x 3
	public int GetMultiplierAfterWin(int newTowerLevel, int currentMultiplier, bool multiplierEventActive = false)
	{
		// During a multiplier event, the event divider (default 2) replaces the normal one
		// (default 3). Level 6 raises the multiplier by 1 in both modes, but level 4 does so only
		// during an event. A divider of 0 throws.
		if (multiplierEventActive == true)
		{
			if (newTowerLevel % multiplier_event_divider.AsInt == 0)
			{
				return currentMultiplier + 1;
			}

			return currentMultiplier;
		}

		if (newTowerLevel % multiplier_divider.AsInt == 0)
		{
			return currentMultiplier + 1;
		}

		return currentMultiplier;
	}

	// This is the cumulated multiplier, ex: 100 x 3
	public int GetMultiplierAfterReset(int currentMultiplier)
	{
		// With the default divider of 1 the multiplier is unchanged. With a divider of 2, a
		// multiplier of 5 becomes 2. Any result below 1 is raised to 1.
		var resultMultiplier = Mathf.FloorToInt(currentMultiplier / score_multiplier_start_divider.AsFloat);

		return resultMultiplier > 1 ? resultMultiplier : 1;
	}

	// Return value will be the next game starting score
	public long GetScoreAfterReset(long currentScore)
	{
		// The input is ignored, so every reset starts the next game at 0.
		return 0;
	}

	public long GetScoreAfterHOFReset(long currentScore)
	{
		// For example, 1,001 with a divider of 2 gives 500.
		long r = Convert.ToInt64(Math.Floor((double)currentScore / reset_score_divider.AsInt));

		return r;
	}

	public int GetFloorAfterReset(int currentFloor)
	{
		// For example, floor 7 with a divider of 2 gives 3, and floor 3 gives 1. Floor 1 gives 0,
		// which is then raised to 1.
		var resultFloor = Mathf.FloorToInt(currentFloor / (float) reset_floor_divider.AsInt);

		return resultFloor > 1 ? resultFloor : 1;
	}
}
