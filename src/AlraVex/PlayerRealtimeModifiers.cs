using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Events = Jalbelio.Events;

namespace AlraVex
{
	/// <summary>
	/// Listens for generic events and make adjustments to the player skill level
	/// </summary>
	public class PlayerRealtimeModifiers : PlayerRealtimeModifiersBase
	{
		/// <summary>
		/// We need to cache the user manager instance from the request
		/// AS LONG AS the scene stay loaded
		/// </summary>
		private UserManager userManager;

		public PlayerRealtimeModifiers()
		{
			
		}

		/// <summary>
		/// Add listeners.
		/// </summary>
		protected override void AddListeners()
		{
			base.AddListeners();

			// global scope
			Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);

			Events.EventBus.Instance.AddListener<Jalbelio.BoardV2.BoardV2Channel.BoardReadyAfterInitPlayer>(this, AtBoardV2ReadyAfterInitPlayer);
			Events.EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
			Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, (Events.StickyChannel.ProviderRequestAsync<UserManager> ev) => { userManager = ev.instance; });

			Events.EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic>>(this, AtUseMagic);
			Events.EventBus.Instance.AddListener<TournamentChannel.TournamentMultiplierRestored>(this, AtKeepMultiplier);
		}

		/// <summary>
		/// At the game has finished.
		/// </summary>
		/// <param name="e">E.</param>
		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
		{
			if (localPlayer != null)
			{
				ResultType result = e.gameResult.GetResult();

				if (e.gameResult.IsAnyWin())
				{
					// remove all temporary modifier when local player won in round 4
					if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null && tournamentManager.GetCurrentTournamentModel().GetRoundNumber() == 3)
					{
						localPlayer.gameData.SetLevelTemporaryModifier(0);
					}

					this.Log("PRM", "Increasing AI level for player");

					if (result == ResultType.Won1K)
					{
						PlayerAILevelHelper.UpdatePlayerRealLevelAtWon(localPlayer);
					}
					else if (result == ResultType.Won4K)
					{
						PlayerAILevelHelper.UpdatePlayerRealLevelAtWon4K(localPlayer);
					}
					else
					{
						// Only Won1K and Won4K adjust the level after a win; any other win result
						// is logged and left as it is.
						Logger.Error("Unknown win result : " + result);
					}
				}
				else
				{
					// player lost this round
					// remove the temporary modifiers
					localPlayer.gameData.SetLevelTemporaryModifier(0);

					this.Log("PRM", "Lowering AI level for player");

					if (result == ResultType.Lost4K)
					{
						PlayerAILevelHelper.UpdatePlayerRealLevelAtLose4K(localPlayer);
					}
					else
					{
						PlayerAILevelHelper.UpdatePlayerRealLevelAtLose(localPlayer);
					}
				}
			}
			else
			{
				this.Log("PRM", "no localPlayer");
			}
		}

		private void AtBoardV2ReadyAfterInitPlayer(Jalbelio.BoardV2.BoardV2Channel.BoardReadyAfterInitPlayer e)
		{
			if (e.boardModel.player.isLocalPlayer) // Ai level is adjusted at beginning for local player
			{
				// The local player gets a temporary modifier for the current round, while
				// opponents copy the user's level.
				if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null)
				{
					e.boardModel.managers.playerGameData.SetLevelTemporaryModifier(PlayerAILevelHelper.GetModifierForRound(tournamentManager.GetCurrentTournamentModel().GetRoundNumber()));
				}
			}
			else // Ai level is uploaded at beginning for AI player because it has already shuffled its cards at previous game, dig player has not, so its level will upload only at games start
			{
				// This path copies the user's level without the modifier, unlike the GameChannel
				// handler, which includes it.
				e.boardModel.player.SetLevel(userManager.userPlayer.GetLevel(false));
			}
		}

		private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e)
		{
			if (e.board.player.isLocalPlayer) // Ai level is adjusted at beginning for local player
			{
				if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel() != null)
				{
					// Like the BoardV2 handler, this checks the current tournament model
					// for null.
					e.board.player.gameData.SetLevelTemporaryModifier(PlayerAILevelHelper.GetModifierForRound(tournamentManager.GetCurrentTournamentModel().GetRoundNumber()));
				}
			}
			else // Ai level is uploaded at beginning for AI player because it has already shuffled its cards at previous game, dig player has not, so its level will upload only at games start
			{
				e.board.player.SetLevel(userManager.userPlayer.GetLevel());
			}
		}

		private void AtUseMagic(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic> e)
		{
			// Only in-game spending of Magic counts; purchases, rewards and other sources are
			// ignored.
			if (e.GetDifference() < 0 && e.source == Jalbelio.Currencies.CurrencyUpdateSource.InGame)
			{
				PlayerAILevelHelper.UpdatePlayerRealLevelAtUseMagic(localPlayer);
			}
		}

		/// <summary>
		/// At the player used extra multipliers
		/// </summary>
		private void AtKeepMultiplier(TournamentChannel.TournamentMultiplierRestored e)
		{
			if (localPlayer == null)
			{
				// Falls back to the cached user player when no game has started.
				localPlayer = userManager.userPlayer;
			}

			PlayerAILevelHelper.UpdatePlayerRealLevelAtRestoreMultiplier(localPlayer);
		}
	}

	public class PlayerRealtimeModifiersBase : BelriLin
	{
		protected BaseTournamentManager tournamentManager;

		// Current players
		protected List<Player> currentGamePlayers;
		protected Player localPlayer;
		protected Player otherRandomPlayer;

		public PlayerRealtimeModifiersBase()
		{
			// The constructor calls the virtual AddListeners, so subclass listeners are added
			// before the subclass constructor body runs.
			Events.EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(
				this,
				(Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) => { tournamentManager = ev.instance; }
			);

			AddListeners();
		}
		protected virtual void AddListeners()
		{
			Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
		}

		private void AtStartGame(GameChannel.StartGame e)
		{
			currentGamePlayers = e.players;
			// Cleared first, so a game without a local player leaves it null and does not keep the
			// previous one.
			localPlayer = null;

			// Find local player
			foreach (var player in currentGamePlayers)
			{
				if (player.isLocalPlayer)
				{
					// If local, keep reference
					localPlayer = player;
					break;
				}
			}
		}
	}
}
