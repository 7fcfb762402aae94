/*
 * Displays a running tournament score that includes the current game's points. Start hides the
 * leaderboard copy, finds the score module and attaches listeners once. The StartGame handler then
 * subscribes to the user board's score updates, and each update recomputes the displayed total
 * from the stored tournament score and the multiplier. The value is only shown and never written
 * back.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.BoardV2;
using Jalbelio.Utils;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.Solitaire.Championships;

public class GameTournamentScoreView : LanmeLia 
{
	public Text tournamentScoreText;
    public Text tournamentScoreTextForLeaderboard;
    public GameObject containerForLeaderboard;

	private LeaderboardTournamentScoreMHModule scoreModule;
	private LeaderboardTournamentScore tournamentScore;
	private GameCHA1BoardV2 game;

	/// <summary>
	/// Guards AttachListeners so that a second call does not add duplicate listeners.
	/// </summary>
	private bool listenersAttached = false;

	void Start()
	{
		base.Start ();

        containerForLeaderboard.SetActive(false);

		if (scoreModule == null) {
			scoreModule = GetMHModule<LeaderboardTournamentScoreMHModule> ();
		}

		if (scoreModule == null) {
			throw new UnityException("Cound not find LeaderboardTournamentScoreMHModule!");
		}

		AttachListeners ();
	}

	private void AttachListeners()
	{
		if (listenersAttached) {
			return;
		}

		tournamentScore = scoreModule.GetLdbTournamentScore ();
		SetTournamentScore(tournamentScore.GetTournamentScore());

		EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => {
			if (GameKlondikeBase.Instance != null) {
				game = GameKlondikeBase.Instance as GameCHA1BoardV2;
				game.GetUserBoard().myBus.AddListener<BoardV2Channel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);
			}
		});

		listenersAttached = true;
	}

	private void AtScoreUpdateEvent(BoardV2Channel.ScoreUpdateEvent e)
	{
		if (e.score != 0) 
		{
			// Example: a stored score of 1000, e.score of 50 and a multiplier of 2 show 1100; each
			// update starts from the stored score, so the totals do not accumulate.
			SetTournamentScore(tournamentScore.GetTournamentScore() + e.score * tournamentScore.GetScoreMultiplier ());
		} 
		else 
		{
			// A zero in the event falls back to the board's current player score.
			SetTournamentScore (tournamentScore.GetTournamentScore () + game.GetUserBoard().managers.playerGameData.Score * tournamentScore.GetScoreMultiplier());
		}
		AnimationHelper.StartAllAnimationsInChildren (gameObject, "SCORE_UPDATE");
	}

	private void SetTournamentScore(long score)
	{
		tournamentScoreText.text = FormattingUtils.GetFormattedNumberLocalized (score, FormattingUtils.EN_US);
        tournamentScoreTextForLeaderboard.text = tournamentScoreText.text;
	}

	void OnDestroy()
	{
		if (game != null && game.GetUserBoard() != null) {
			game.GetUserBoard().myBus.RemoveAllListeners(this);
		}
		EventBus.Instance.RemoveAllListeners (this);
	}
}
