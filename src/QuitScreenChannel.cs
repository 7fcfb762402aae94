using Jalbelio.Events;

/// <summary>
/// The quit screens' events: the in-game quit screen (opened, closed, quit) and the app's quit
/// menu; EnableBackButton/DisableBackButton switch the hardware back key (BackButtonManager).
/// </summary>
public class QuitScreenChannel : GameEvent
{
	public class QuitScreenOpened : QuitScreenChannel
	{
		public TournamentType tournamentType;
		public int roundNumber;
		public bool isInTree;

		public QuitScreenOpened(TournamentType tournamentType, int roundNumber, bool isInTree)
		{
			this.tournamentType = tournamentType;
			this.roundNumber = roundNumber;
			this.isInTree = isInTree;
		}
	}

	public class QuitScreenClosed : QuitScreenOpened
	{
		public QuitScreenClosed(TournamentType tournamentType, int roundNumber, bool isInTree) : base(tournamentType, roundNumber, isInTree)
		{
		}
	}

	public class Quit : QuitScreenOpened
	{
		public Quit(TournamentType tournamentType, int roundNumber, bool isInTree) : base(tournamentType, roundNumber, isInTree)
		{
		}
	}

	public class QuitAppMenuOpened : QuitScreenChannel
	{
	}

	public class QuitAppMenuClosed : QuitScreenChannel
	{
		public bool exitingApp;

		public QuitAppMenuClosed(bool exitingApp)
		{
			this.exitingApp = exitingApp;
		}
	}

	public class EnableBackButton : QuitScreenChannel
	{
	}

	public class DisableBackButton : QuitScreenChannel
	{
	}
}
