/*
 * Defines tournament events as nested subclasses of TournamentChannel. Listeners subscribe by the
 * concrete nested type and read its payload. Some events expose read-only properties set in the
 * constructor, others public fields, and several also carry a fixed functionName string.
 */
using Jalbelio.Events;
using AlraVex;

public class TournamentChannel : GameEvent
{
	public string channelName = "TournamentChannel";

	public class TournamentStarted : TournamentChannel
	{
		public TournamentStarted(TournamentType type)
		{
			this.type = type;
		}
		public TournamentType type { get; private set; }
	}

	public class TournamentEnded : TournamentChannel
	{
		/// <summary>
		/// This constructor leaves quitFromTree false and tournamentModel null.
		/// </summary>
		public TournamentEnded(bool userWon)
		{
			this.userWon = userWon;
		}
		/// <summary>
		/// TournamentManager passes the practice model here when it has no tournament model.
		/// </summary>
		public TournamentEnded(bool userWon, bool quitFromTree, ITournament tournamentModel)
		{
			this.userWon = userWon;
			this.quitFromTree = quitFromTree;
			this.tournamentModel = tournamentModel;
		}
		public bool userWon { get; private set; }
		public ITournament tournamentModel { get; private set; }
		public bool quitFromTree { get; private set; }
	}
	
	public class TournamentOriginChanged : TournamentChannel
	{
		public TournamentStartOrigin origin;
		public string functionName = "TournamentStartedFrom";

		public TournamentOriginChanged(TournamentStartOrigin p)
		{
			origin = p;
		}
	}

	public class CooldownStarted : TournamentChannel
	{
		public string functionName = "CooldownStarted";
	}

	public class CooldownFinished : TournamentChannel
	{
		public string functionName = "CooldownFinished";
	}

	public class GameResultsModalFinished : TournamentChannel
	{
		public string functionName = "GameResultsModalFinished";

		public GameResultsModalFinished(IEndGameResult result)
		{
			this.result = result;
		}

		public IEndGameResult result { get; private set; }
	}

	/// <summary>
	/// TournamentManager stores this timestamp as the cooldown start when the event arrives.
	/// </summary>
	public class SetCooldownStartTime : TournamentChannel
	{
		public int currentTimestamp;

		public SetCooldownStartTime(int timestamp)
		{
			currentTimestamp = timestamp;
		}
	}

	public class ShopHelpBubbleClicked : TournamentChannel
	{
		public bool open;
		public bool playSound;

		public ShopHelpBubbleClicked(bool open, bool playSound)
		{
			this.open = open;
			this.playSound = playSound;
		}
	}

	public class GameResultsModalAnimationInStarted : TournamentChannel
	{
	}

	public class GameResultsModalAnimationOutStarted : TournamentChannel
	{
	}

	public class GameStartModalAnimationInStarted : TournamentChannel
	{
	}

	public class GameStartModalAnimationOutStarted : TournamentChannel
	{
	}

	public class GameStartModalAnimationExited : TournamentChannel
	{
	}

	public class GameResultsModalScoreAnimationStarted : TournamentChannel
	{
		public GameResultsModalScoreAnimationStarted(ResultType resultType)
		{
			this.resultType = resultType;
		}

		public ResultType resultType;
	}

	public class GameResultsModalKingBonusAnimationStarted : TournamentChannel
	{
	}

	public class TournamentTreeCupAnimationStarted : TournamentChannel
	{
	}

	public class GameCountdownStarted : TournamentChannel
	{
		public GameCountdownStarted(TournamentType tournamentType)
		{
			this.tournamentType = tournamentType;
		}

		public TournamentType tournamentType;
	}

	public class AfterPracticeOpen : TournamentChannel
	{

	}

	public class AfterPracticeStartTournament : TournamentChannel
	{

	}

    public class AtNewGameSinglePlayerPressed : TournamentChannel
    {

    }

    /// <summary>
    /// These two derive from TournamentTreeChannel, not TournamentChannel, even though they are
    /// nested here.
    /// </summary>
    public class StartGameModalCountdownTick : TournamentTreeChannel { }

    public class StartGameModalCountdownFinished : TournamentTreeChannel{ }

    public class TournamentMultiplierRestored : TournamentChannel
    {
        public int currentMultiplier;

        public TournamentMultiplierRestored(int currentMultiplier)
        {
            this.currentMultiplier = currentMultiplier;
        }
    }

    public class AfterMultiplierRestoredAndParamsUpdated : TournamentChannel
    {

    }
}
