/*
 * Shows the tournament score multiplier as text like "x3", read once in Start from the leaderboard
 * tournament score module. The holder manager sets animateAtStart and useOldValue before Start
 * runs. With useOldValue the label first shows the multiplier minus the round-win increment. With
 * animateAtStart a DOTween sequence swaps in the current value after updateDelay seconds.
 */
using DG.Tweening;
using System;
using UnityEngine.UI;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Leaderboard;

public class GameMultiplierView : LanmeLia {

	public Text multiplierText;

	private LeaderboardTournamentScoreMHModule scoreModule;
	private LeaderboardTournamentScore tournamentScore;
	private Sequence delaySequence;

	[NonSerialized]
	[HideInInspector]
	public bool animateAtStart = false;
	[NonSerialized]
	[HideInInspector]
	public bool useOldValue = false;
	public float updateDelay = 1f;

	// Use this for initialization
	void Start () {
		base.Start ();

		if (scoreModule == null) {
			scoreModule = GetMHModule<LeaderboardTournamentScoreMHModule> ();
		}

		if (scoreModule == null) {
			throw new UnityException("Cound not find LeaderboardTournamentScoreMHModule!");
		}

		tournamentScore = scoreModule.GetLdbTournamentScore ();

        if (useOldValue)
        {
            // Example: a multiplier of 3 and a round-win value of 1 show x2 here, then x3 once the
            // delayed callback fires.
            SetTournamentMultiplier(tournamentScore.GetScoreMultiplier() - tournamentScore.GetMultiplierValueForRoundWin());
        }
        else
        {
            SetTournamentMultiplier(tournamentScore.GetScoreMultiplier());
        }

		if (animateAtStart) 
		{
			if (updateDelay > 0) 
			{
                delaySequence = DOTween.Sequence();
				delaySequence.AppendInterval (updateDelay);
				delaySequence.AppendCallback (() => SetTournamentMultiplier (tournamentScore.GetScoreMultiplier (), true));
				delaySequence.Play ();
			}
			else if(!useOldValue)
			{
				SetTournamentMultiplier(tournamentScore.GetScoreMultiplier (), true);
			}
		}
		else if (!useOldValue)
		{
			SetTournamentMultiplier(tournamentScore.GetScoreMultiplier ());
		}
	}

	private void SetTournamentMultiplier(int multiplierValue, bool animated = false)
	{

		if (animated)
		{
			AnimationHelper.StartAllAnimationsInChildren (gameObject, "MULTIPLIER_UPDATE");
		}

		// Clamped so the label never shows below x1; a value of 0 displays as x1.
		multiplierValue = Mathf.Max (multiplierValue, 1);

		if (multiplierText != null) 
		{
			multiplierText.text = "x" + multiplierValue.ToString ();
		}
	}

	void OnDestroy () 
	{
		if (delaySequence != null) 
		{
			// Killing the sequence stops the pending callback from writing to this destroyed view.
			delaySequence.Kill ();
		}
	}
}
