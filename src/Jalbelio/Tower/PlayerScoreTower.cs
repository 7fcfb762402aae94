/*
 * Keeps a player's tower score by reacting to events on the global bus and on the board's own bus.
 * Storage and the tournament manager arrive later through provider-request events. When storage
 * arrives, it seeds the displayed score and runs a one-time migration of the lifetime sum. Board
 * ready restores the live score from the cache and pauses scoring. Game start or a history replay
 * turns scoring back on with a new bonus tracker. Each card's first arrival at a foundation adds
 * the base score times the multiplier, and finishing the game copies the live score back to the
 * cache.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.Tower
{
	public class PlayerScoreTower : BelriLin, IPlayerScore
	{
		const string scoringVersionPPKey = "towerScoringVersionPPKey";
		const int scoringVersion = 2;

		protected int currentVersion;
		protected Player player;
		protected TowerScoreMHModule module;
		protected TowerTournamentManager tourneyChief;
		protected PlayerStorageTowerBase storage;
		protected PlayerScoreBonusCards bonusCards;

		bool scoreEnabled;
		bool gameStarted;
		bool disSendAllCardsBefore;

		public PlayerScoreTower(Player player)
		{
			this.player = player;
			module = GetMHModule<TowerScoreMHModule>();

			AttachListeners();
		}

		/// <summary>
		/// Reads the stored scoring version, which is 1 if none is saved. Moving up from version 1
		/// adds the current score to the lifetime sum once. The new version is then saved so the
		/// migration does not run again. This runs only after storage arrives, because it writes to
		/// storage.
		/// </summary>
		private void CheckVersioningConversion()
		{
			currentVersion = MHPlayerPrefs.GetPref(scoringVersionPPKey, 1);

			if (IsOlderVersion())
			{
				if (currentVersion == 1)
				{
					// Log Sum parameter update
					storage.ScoreLifetimeSumCache += storage.ScoreCurrentMemory;
				}

				UpdateVersioning();
			}
		}

		bool IsOlderVersion()
		{
			return currentVersion < scoringVersion;
		}

		void UpdateVersioning()
		{
			MHPlayerPrefs.SetPref(scoringVersionPPKey, scoringVersion);
		}

		void AttachListeners()
		{
			EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReady);
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
			EventBus.Instance.AddListener<MoveHistoryChannel.MoveFromHistoryStarted>(this, AtMoveFromHistoryStarted);

			EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e =>
			{
				tourneyChief = (TowerTournamentManager) e.instance;
			});

			EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => 
			{
				// The handlers below that read storage depend on this having fired first.
				storage = e.instance;
				player.gameData.SetPlayerScore(storage.ScoreCurrentMemory);
				
				CheckVersioningConversion();
			});
		}

		void AtBoardReady(GameChannel.BoardReadyAfterInitPlayer e)
		{
			player.gameData.board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardReachedDestination);

			// Memory holds the score on screen. Copying the cache back into it drops any points
			// earned in a game that never raised the finish event.
			storage.ScoreCurrentMemory = storage.ScoreCurrentCache;
			storage.ScoreThisRound = 0;

			player.gameData.SetPlayerScore(storage.ScoreCurrentMemory);
			player.gameData.CardsSent = 0;

			// Scoring stays off until start or a history replay, so cards that reach foundations
			// before then earn nothing.
			scoreEnabled = false;
		}

		void AtMoveFromHistoryStarted(MoveHistoryChannel.MoveFromHistoryStarted e)
		{
			scoreEnabled = true;
			storage.ScoreThisRound = 0;
			// The tracker is built from the board as it stands now, so cards already on
			// foundations earn no bonus.
			this.bonusCards = new PlayerScoreBonusCards(player.gameData.board);
		}

		void AtStartGame(GameChannel.StartGame e)
		{
			gameStarted = true;

			// If a history replay already turned scoring on, its tracker and round score are kept
			// rather than rebuilt.
			if (scoreEnabled == false)
			{
				scoreEnabled = true;
				storage.ScoreThisRound = 0;
				this.bonusCards = new PlayerScoreBonusCards(player.gameData.board);
			}

			CheckIfSendAllCardsBeforeStartGame();
		}

		void AtAfterCardReachedDestination(BoardChannel.AfterCardsReachedDestination e)
		{
			// Moving a card off a foundation lowers the count and moving one onto a foundation
			// raises it, so a move between two foundations leaves it unchanged.
			if (e.GetOriginalFrom().pileType == CardPileType.Foundation)
			{
				player.gameData.CardsSent--;
			}

			if (e.pileTo.pileType == CardPileType.Foundation)
			{
				player.gameData.CardsSent++;
				// Only the first card of the moved group goes to bonus scoring.
				AfterMoveCardUpToFoundation(e.cards[0]);
			}

			// With a deck of 52 items, this fires when the count reaches 52. Before the game
			// starts, the event is held in disSendAllCardsBefore and published by
			// CheckIfSendAllCardsBeforeStartGame at start.
			if (player.gameData.CardsSent == player.gameData.board.deckModel.GetItemsCount())
			{
				if (gameStarted == true)
				{
					this.Log("Score", "Sent all cards to foundation, trigger end game");
					player.gameData.board.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
				}
				else
				{
					disSendAllCardsBefore = true;
				}
			}
		}

		void CheckIfSendAllCardsBeforeStartGame()
		{
			if (disSendAllCardsBefore == true)
			{
				disSendAllCardsBefore = false;
				this.Log("Score", "Sent all cards to foundation, trigger end game");
				player.gameData.board.myBus.Publish(new BoardChannel.PlayerSentAllCards(player));
			}
		}

		void AfterMoveCardUpToFoundation(Card c)
		{
			if (scoreEnabled == false)
			{
				return;
			}

			// A successful claim removes the card from the tracker, so a card moved off a
			// foundation and back scores only once.
			if (bonusCards.GetOneTimeBonusFor(c))
			{
				var oldScore = storage.ScoreCurrentMemory;
				// For example, a base score of 10 with a multiplier of 3 adds 30 to both the live
				// score and this round's score.
				var clicks = module.fundation_base_score.AsInt * storage.ScoreMultiplier;

				storage.ScoreCurrentMemory += clicks;
				storage.ScoreThisRound += clicks;

				AfterUpdatePlayerScore(oldScore, c);
			}
		}

		void AfterUpdatePlayerScore(long oldScore, Card c)
		{
			// An unchanged score, such as when the product is 0, updates nothing and publishes no
			// event.
			if (storage.ScoreCurrentMemory == oldScore)
			{
				this.Log("Score", "Ignoring score - is the same" + storage.ScoreCurrentMemory);
				return;
			}

			player.gameData.SetPlayerScore(storage.ScoreCurrentMemory);

			if (player.gameData.board != null && player.gameData.board.myBus != null)
			{
				player.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(storage.ScoreCurrentMemory, oldScore, player, new System.Collections.Generic.List<Card> {c}, false));
			}
			else
			{
				Logger.Warn("Player score updated but no board !?");
			}
		}

		void AtStopGame(GameChannel.StopGame e)
		{
			try
			{
				// Clearing the held flag keeps an all-cards-sent state from carrying into the next
				// game. The board-bus listener is added again on the next board ready.
				gameStarted = false;
				disSendAllCardsBefore = false;
				player.gameData.board.myBus.RemoveAllListeners(this);
			}
			catch (System.Exception xc)
			{
				UnityEngine.Debug.LogException(xc);
			}
		}

		void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
		{
			// Saving the score here is what lets the next board ready restore it.
			storage.ScoreCurrentCache = storage.ScoreCurrentMemory;
		}
	}
}
