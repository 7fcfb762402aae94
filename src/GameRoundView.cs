/*
 * Shows the current tournament round number, read once in Start from the leaderboard tournament
 * score module, in the same way as the multiplier view. With useOldValue the previous round is
 * shown first. With animateAtStart a DOTween sequence switches to the current round after
 * updateDelay seconds and plays the ROUND_UPDATE animations.
 */
using DG.Tweening;
using System;
using UnityEngine.UI;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Leaderboard;

public class GameRoundView : LanmeLia {

	public Text roundText;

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
            // The previous round is the current one minus one; in round 1 this gives 0, which
            // SetTournamentRound clamps so that 1 is shown.
            SetTournamentRound(tournamentScore.GetCurrentRound() - 1);
        }
        else
        {
            SetTournamentRound(tournamentScore.GetCurrentRound());
        }

		if (animateAtStart) 
		{
			if (updateDelay > 0) 
			{
                delaySequence = DOTween.Sequence();
				delaySequence.AppendInterval (updateDelay);
				delaySequence.AppendCallback (() => SetTournamentRound (tournamentScore.GetCurrentRound (), true));
				delaySequence.Play ();
			}
			else if(!useOldValue)
			{
				SetTournamentRound(tournamentScore.GetCurrentRound (), true);
			}
		}
		else if(!useOldValue)
		{
			SetTournamentRound(tournamentScore.GetCurrentRound ());
		}
	}

	private void SetTournamentRound(int round, bool animated = false)
	{
		if (animated)
		{
			AnimationHelper.StartAllAnimationsInChildren (gameObject, "ROUND_UPDATE");
		}

		round = Mathf.Max (round, 1);

		if (roundText != null) 
		{
			roundText.text = round.ToString ();
		}
	}

	void OnDestroy () 
	{
		if (delaySequence != null) 
		{
			// Stops the pending callback from touching this destroyed view.
			delaySequence.Kill ();
		}
	}
}
