/// <summary>
/// How a game ended for the local user.
/// </summary>
public enum ResultType
{
	Won,
	// The same result: the board reports a plain win as Won, the AI level reads it as Won1K.
	Won1K = Won,
	Won4K,
	WonPoints,
	Lost,
	Lost4K,
	Draw,
	Forfeit,
	Abandon,
	LosePower,
	PreReshuffle
}

/// <summary>
/// The result of a finished game, as the end-game flow hands it on.
/// </summary>
public interface IEndGameResult
{
	ResultType GetResult();
	long GetLocalUserScore();
	bool IsAnyWin();
	bool IsAnyLose();
	int GetLocalUserCardsSent();
	int GetLocalUserCardsSentFirst();
}
