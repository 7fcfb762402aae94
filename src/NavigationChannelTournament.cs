/*
 * Nests each round and tracking event as a subclass of this partial GameEvent class, so they all
 * share one channel type; the rate-us answer is added from another part of the same class.
 */
using AlraVex;
using Jalbelio.Events;

/// <summary>
/// Tournament round and tracking events published around the navigation flow.
/// </summary>
public partial class NavigationChannelTournament : GameEvent
{
	public class TournamentRoundStart : NavigationChannelTournament
	{
	}

	public class TournamentRoundEnd : NavigationChannelTournament
	{
		public IEndGameResult gameResult;
		/// <summary>
		/// The tower manager reads this before the model records the result, so after a win it is
		/// the floor just played, not the next one.
		/// </summary>
		public int lastPlayedRoundNumber;
		public ITournament tournament;

		public TournamentRoundEnd(IEndGameResult gameResult, int lastPlayedRoundNumber, ITournament tournament)
		{
			this.gameResult = gameResult;
			this.lastPlayedRoundNumber = lastPlayedRoundNumber;
			this.tournament = tournament;
		}

		/// <summary>
		/// False when no tournament came with the event; a tower round end gives Tower, so it never
		/// counts as practice.
		/// </summary>
		public bool WasPractice()
		{
			return tournament != null && tournament.GetTournamentType() == TournamentType.Practice;
		}
	}

	public class FirstAppOpenTracking : NavigationChannelTournament
	{
	}

	public class FTUETracking : NavigationChannelTournament
	{
		public int screenShown;
		public bool fromGame;

		public FTUETracking(int screenShown, bool fromGame)
		{
			this.screenShown = screenShown;
			this.fromGame = fromGame;
		}
	}
}
