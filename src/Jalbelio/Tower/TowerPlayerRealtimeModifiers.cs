/*
 * Adjusts the local player's AI level from tower game results and from in-game magic spending. The
 * base constructor calls AddListeners, and the base StartGame handler finds the local player that
 * these handlers update.
 */
using AlraVex;

namespace Jalbelio.Tower
{
	/// <summary>
	/// Listens for generic events and make adjustments to the player skill level
	/// </summary>
	public class TowerPlayerRealtimeModifiers : PlayerRealtimeModifiersBase
	{
		public TowerPlayerRealtimeModifiers()
		{
			
		}

		/// <summary>
		/// Add listeners.
		/// </summary>
		protected override void AddListeners()
		{
			// The base registration sets localPlayer when a game starts; without it, localPlayer
			// stays null.
			base.AddListeners();

			// global scope
			Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);

			Events.EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic>>(this, AtUseMagic);
		}

		/// <summary>
		/// At the game has finished.
		/// </summary>
		/// <param name="e">E.</param>
		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
		{
			// The cast throws if the finished game's result is not an EndGameResultTower.
			EndGameResultTower result = (EndGameResultTower) e.gameResult;

			// PreReshuffle is checked before the win test, so it takes precedence.
			if (result.GetResult() == ResultType.PreReshuffle)
			{
				PlayerAILevelHelper.UpdatePlayerRealLevelAtUseReshuffle(localPlayer);
			}
			else if (result.IsAnyWin())
			{
				PlayerAILevelHelper.UpdatePlayerRealLevelAtWon(localPlayer);
			}
			else if (tournamentManager.GetCurrentTournamentModel().IsFinishedWithFinalePlayed())
			{
				PlayerAILevelHelper.UpdatePlayerRealLevelAtLose_Divide(localPlayer);
			}
		}

		private void AtUseMagic(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic> e)
		{
			// Only a decrease in magic that comes from in-game use counts.
			if (e.GetDifference() < 0 && e.source == Jalbelio.Currencies.CurrencyUpdateSource.InGame)
			{
				PlayerAILevelHelper.UpdatePlayerRealLevelAtUseMagic(localPlayer);
			}
		}
	}
}
