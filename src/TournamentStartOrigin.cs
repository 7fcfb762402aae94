/// <summary>
/// Where the player started a tournament from; Undef when unknown.
/// </summary>
public enum TournamentStartOrigin
{
	Undef,
	MainMenu,
	AfterPractice,
	Leaderboard,
	TournamentCooldown,
	TournamentCooldownAfterLoss,
	TournamentLost,
	TournamentWin,
	TournamentWithoutCooldown,
	GPGQuest
}
