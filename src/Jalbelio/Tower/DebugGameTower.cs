/*
 * Registers debug-menu commands for tower solitaire games and tracks the game state those commands
 * act on. In debug builds only, Start subscribes to game start, stop and finish events. It also
 * keeps the player storage and shuffle manager when their provider events arrive, and fetches the
 * basement singletons if that module is enabled. It then publishes one AddDebugFunction or
 * AddDebugFunctionWithParam per command. The game handlers fill and clear gameRunning, the player
 * list, the local player and the board model, and several commands check these fields before
 * acting.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AlraVex;
using Facebook.Unity;
using Jalbelio;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Testing;
using Jalbelio.Base;
using Jalbelio.Navigation;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Modals;
using Jalbelio.ToastNotifications;
using Jalbelio.Tower.Basement;
using Jalbelio.Framework.FTUE;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Navigation.Manager;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
using Card = Jalbelio.BoardV2.Card;

namespace Jalbelio.Tower
{
	public class DebugGameTower : LanmeLia
	{
		public GameObject floorMode;
		public GameObject elevatorMode;

		private bool gameRunning;
		private List<Player> currentGamePlayers;
		private Player localPlayer;
		private PlayerStorageTowerBase storage;
		private ShuffleManager shuffleManager;
		private SolitaireBoardModel boardModel;
		private BasementPlayerStorage basementPlayerStorage;
		private BasementPowerManager basementPowerManager;
		private BasementTutorialManager basementTutorialManager;

		void Start()
		{
			// Outside debug builds this returns before base.Start, so no listeners and no debug
			// commands are registered.
			if (!Debug.isDebugBuild)
			{
				return;
			}

			base.Start();

			Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
			Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);

			// storage and shuffleManager stay null until these provider events are published;
			// commands that use them depend on this.
			Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ProviderRequestAsync<PlayerStorageTowerBase> e) =>
			{
				storage = e.instance;
			});

			Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<ShuffleManager>>(this, (ProviderRequestAsync<ShuffleManager> ev) =>
			{
				shuffleManager = ev.instance;
			});

			var basementMHModule = GetMHModule<BasementMHModule>();
			// The basement singletons are fetched only when the module exists and is enabled;
			// otherwise they stay null and IsBasementActive returns false.
			if (basementMHModule != null && basementMHModule.enabled.AsBool)
			{
				basementPlayerStorage = BasementPlayerStorage.Instance;
				basementPowerManager = BasementPowerManager.Instance;
				basementTutorialManager = BasementTutorialManager.Instance;
			}

			AddDebug();
		}

		private void AtStartGame(GameChannel.StartGame e)
		{
			gameRunning = true;
			currentGamePlayers = e.players;
			// Cleared first, then set to the last player flagged isLocalPlayer; it stays null if
			// no player is local.
			localPlayer = null;
			boardModel = e.game.GetUserBoard();

			foreach (Player p in currentGamePlayers)
			{
				if (p.isLocalPlayer)
				{
					localPlayer = p;
				}
			}
		}

		private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
		{
			// After this, WinGame does nothing until the next StartGame.
			gameRunning = false;
		}

		private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
		{
			// boardModel is not cleared here, so score and AutoEnd commands still see the last
			// board.
			currentGamePlayers = null;
			localPlayer = null;
		}

		protected void AddDebug()
		{
			eventBus.Publish(new AddDebugFunction
			{
				name = "Win game",
				function = () =>
				{
					WinGame();
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Toggle auto end",
				function = () =>
				{
					ToggleAutoEnd();
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Show auto win",
				function = () =>
				{
					localPlayer.gameData.board.myBus.Publish(new BoardChannel.CheckFaceDownCards(false, 0, 0));
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Open Help",
				function = () =>
				{
					eventBus.Publish(new NavigationChannel.Open(new DrabeLia.FTUEScreen(ScreenType.Popup), true));
				}
			});
			eventBus.Publish(new AddDebugFunction
			{
				name = "Open Nagging",
				function = () =>
				{
					eventBus.Publish(new NavigationChannel.Open(new DrabeLia.NaggingScreen(ScreenType.Popup), true));
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Leaderboard/Show last ldb result",
				function = () =>
				{
					// Adds a listener that casts the provided manager to
					// TowerToastNotificationsManager and shows a leaderboard toast with zero
					// values and an empty string.
					Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<ToastNotificationsManager>>(this, e =>
					{
						((TowerToastNotificationsManager)(e.instance)).ShowLeaderboardResetToastNotification(0, 0, 0, 0, string.Empty);
					});
				}
			});

			eventBus.Publish(new AddDebugFunctionWithParam()
			{
				name = "Shuffle ID/Force shuffle ID",
				functionWithParam = (paramValue) =>
				{
					// int.Parse throws on non-numeric text; the default "-1" is what the menu
					// shows first.
					int forceShuffleID = int.Parse(paramValue);
					shuffleManager.forceShuffleId = forceShuffleID;
				},
				defaultParamvalue = "-1",
			});

			eventBus.Publish(new AddDebugFunctionWithParam()
			{
				name = "Shuffle ID/Force scenario",
				functionWithParam = (paramValue) =>
				{
					shuffleManager.forceScenario = paramValue.ToString();
				},
				defaultParamvalue = string.Empty,
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Shuffle ID/Random Easy ID",
				function = () =>
				{
					// The forced type is stored as the enum member's name string, not its numeric
					// value.
					shuffleManager.forcedShuffleType = ShuffleModel.ShuffleType.Solvable_Easy.ToString();
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Shuffle ID/Random Medium ID",
				function = () =>
				{
					shuffleManager.forcedShuffleType = ShuffleModel.ShuffleType.Solvable_Medium.ToString();
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Shuffle ID/Random Hard ID",
				function = () =>
				{
					shuffleManager.forcedShuffleType = ShuffleModel.ShuffleType.Solvable_Hard.ToString();
				}
			});

			eventBus.Publish(new AddDebugFunction
			{
				name = "Shuffle ID/Random Very Hard ID",
				function = () =>
				{
					shuffleManager.forcedShuffleType = ShuffleModel.ShuffleType.Solvable_Very_Hard.ToString();
				}
			});

			eventBus.Publish(new AddDebugFunctionWithParam()
			{
				name = "Tower Seed/Set forced tower seed",
				functionWithParam = (paramValue) =>
				{
					int forcedTowerSeed = int.Parse(paramValue);
					// Keeps the seed within 1 to 10000: the default -1 becomes 1, and 20000
					// becomes 10000.
					forcedTowerSeed = Mathf.Clamp(forcedTowerSeed, 1, 10000);
					MHPlayerPrefs.SetPref("debug_force_tower_seed", forcedTowerSeed);
					// The seed is saved to prefs before NewGameSinglePlayerPressed is published,
					// so the saved value is in place when that event is handled.
					Jalbelio.Events.EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(false));
				},
				defaultParamvalue = "-1",
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Scene: Floor generator",
				function = () =>
				{
					SceneManager.LoadScene("floor_generator");
				},
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Rebuild towers",
				function = () =>
				{
					// Each Floor G rebuild command calls FindObjectOfType on TowerDebugTowerBig,
					// so it needs that object in the loaded scene.
					FindObjectOfType<TowerDebugTowerBig>().LayoutsAll();
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Rebuild items",
				function = () =>
				{
					FindObjectOfType<TowerDebugTowerBig>().CollectionAll();
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Rebuild colors",
				function = () =>
				{
					FindObjectOfType<TowerDebugTowerBig>().ColorsAll();
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Mode: elevator",
				function = () =>
				{
					// The two mode objects are toggled as a pair, so only one of them is active
					// after either command.
					floorMode.SetActive(false);
					elevatorMode.SetActive(true);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Mode: floors",
				function = () =>
				{
					floorMode.SetActive(true);
					elevatorMode.SetActive(false);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Floor G/Screenshot",
				function = () =>
				{
					TowerDebugTowerBig.ScreenIt();
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Game/Print Locked Cards",
				function = () =>
				{
					GameKlondikeBase.Instance.GetUserBoard().boardAnimator.PrintLockedCards();
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Game/Print Locked Piles",
				function = () =>
				{
					GameKlondikeBase.Instance.GetUserBoard().boardAnimator.PrintLockedPiles();
				}
			});

			#region Allocate Score

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +10",
				function = () =>
				{
					IncreaseScore(10);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +50",
				function = () =>
				{
					IncreaseScore(50);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +100",
				function = () =>
				{
					IncreaseScore(100);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +500",
				function = () =>
				{
					IncreaseScore(500);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +1000",
				function = () =>
				{
					IncreaseScore(1000);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +5000",
				function = () =>
				{
					IncreaseScore(5000);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +10000",
				function = () =>
				{
					IncreaseScore(10000);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +50000",
				function = () =>
				{
					IncreaseScore(50000);
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Scores/Score +100000",
				function = () =>
				{
					IncreaseScore(100000);
				}
			});

			eventBus.Publish(new AddDebugFunctionWithParam()
			{
				name = "Scores/Score +manual",
				functionWithParam = (v) =>
				{
					long score = 0;
					// Text that is not a valid long is ignored and no score is added.
					if (long.TryParse(v, out score))
					{
						IncreaseScore(score);
					}
				},
			});

			#endregion

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Tower move up",
				function = () =>
				{
					// Does nothing unless GameKlondikeBase reports that a game has started.
					if (GameKlondikeBase.Instance.gameStarted == false)
					{
						return;
					}

					// The round counter moves in the basement storage only while the basement is
					// active; otherwise it moves in the tower storage.
					if (basementPlayerStorage == null || !basementPlayerStorage.IsActive())
					{
						storage.RoundCurrent++;
					}
					else
					{
						basementPlayerStorage.round++;
					}

					Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<Framework.FTUE.IFtueStorage>>(this, (e) =>
					{
						// Raises the achievements FTUE step to 2 only if it is lower, so a higher
						// step is never lowered.
						if (e.instance.GetStepFor("achievements") < 2)
						{
							e.instance.SetStepFor(2, "achievements", false);
						}

					});

					Jalbelio.Events.EventBus.Instance.Publish(new TowerChannel.BuildLastFloor() { isDebug = true });

					// Registered before StartElevatorUp is published so the finish event is
					// caught. It then removes its own ElevatorUpFinished subscription, which makes
					// it run once per command use.
					Jalbelio.Events.EventBus.Instance.AddListener<TowerChannel.ElevatorUpFinished>(this, (e) =>
					{
						Jalbelio.Events.EventBus.Instance.Publish(new TowerChannel.StartUnboxingAnimation());

						Jalbelio.Events.EventBus.Instance.AddListener<ProviderRequestAsync<TowerItemUnlockHistoryManager>>(this, ev =>
						{
							// Passes null as the event argument to AtBeforeStopGame.
							ev.instance.AtBeforeStopGame(null);
						});

						Jalbelio.Events.EventBus.Instance.RemoveAllListeners<TowerChannel.ElevatorUpFinished>(this);
					});

					Jalbelio.Events.EventBus.Instance.Publish(new TowerChannel.StartElevatorUp() { isDebug = true });
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Puzzle/Enable extra moves",
				function = () =>
				{
					SinglePlayerHelperMHModule spHelper = LanmeLia.GetMHModule<SinglePlayerHelperMHModule>();
					// The flag is overwritten with the string "true" or "false" through
					// OverwriteValue, and nothing happens if the module is missing.
					if (spHelper != null)
						spHelper.puzzle_modifier_enabled.OverwriteValue("true");
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Puzzle/Disable extra moves",
				function = () =>
				{
					SinglePlayerHelperMHModule spHelper = LanmeLia.GetMHModule<SinglePlayerHelperMHModule>();
					if (spHelper != null)
						spHelper.puzzle_modifier_enabled.OverwriteValue("false");
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Game/AutoEnd/Pause",
				function = () =>
				{
					if (boardModel != null)
					{
						// Pause and Resume act only while auto-win is running; otherwise they do
						// nothing.
						if (boardModel.managers.autoWin.isRunning)
						{
							boardModel.managers.autoWin.PauseAutoWin();
						}
					}
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Game/AutoEnd/Resume",
				function = () =>
				{
					if (boardModel != null)
					{
						if (boardModel.managers.autoWin.isRunning)
						{
							boardModel.managers.autoWin.ResumeAutoWin();
						}
					}
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Game/AutoPlay/ON",
				function = () =>
				{
					if (boardModel != null)
					{
						// Looks up the auto-end board player in the scene each time and does
						// nothing if none exists or no board was recorded.
						BoardPlayer_AutoEnd autoPlayer = FindObjectOfType(typeof(BoardPlayer_AutoEnd)) as BoardPlayer_AutoEnd;
						if (autoPlayer != null)
						{
							autoPlayer.Play();
						}
					}
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Game/AutoPlay/OFF",
				function = () =>
				{
					if (boardModel != null)
					{
						BoardPlayer_AutoEnd autoPlayer = FindObjectOfType(typeof(BoardPlayer_AutoEnd)) as BoardPlayer_AutoEnd;
						if (autoPlayer != null)
						{
							autoPlayer.Stop();
						}
					}
				}
			});

			eventBus.Publish(new AddDebugFunction()
			{
				name = "Trigger error",
				function = () =>
				{
					Logger.Error("Triggered an error on purpose!");
				}
			});
		}

		/// <summary>
		/// Adds the amount to both the round score and the current score, then publishes the new
		/// and old current score on the board bus. For example, a current score of 200 plus 50
		/// publishes 250 with previous 200. Returns early if no game has started yet, since
		/// boardModel is set only in AtStartGame.
		/// </summary>
		private void IncreaseScore(long amount)
		{
			if (boardModel == null)
			{
				return;
			}

			long previouScore = storage.ScoreCurrentMemory;
			storage.ScoreThisRound += amount;
			storage.ScoreCurrentMemory += amount;
			boardModel.myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(storage.ScoreCurrentMemory, previouScore, boardModel.player));
		}

		/// <summary>
		/// Flips the local player's auto-end manager between enabled and disabled.
		/// </summary>
		public void ToggleAutoEnd()
		{
			if (localPlayer.managers.autoEndManager.isEnabled)
			{
				localPlayer.managers.autoEndManager.Disable();
			}
			else
			{
				localPlayer.managers.autoEndManager.Enable();
			}
		}

		/// <summary>
		/// Marks every playing card on the board as sent, then publishes UserFinishedGame for the
		/// user's board player. When the basement is active, the light cards are consumed first and
		/// the publish runs as their callback. Does nothing unless a game is running.
		/// </summary>
		private void WinGame()
		{
			if (gameRunning == false)
			{
				return;
			}
			// This local variable reads the board fresh from GameKlondikeBase, while
			// ConsumeBasementLightCards iterates the boardModel field captured at StartGame.
			SolitaireBoardModel boardModel = GameKlondikeBase.Instance.GetUserBoard();
			boardModel.managers.playerGameData.CardsSent = boardModel.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count;

			if (IsBasementActive())
			{
				ConsumeBasementLightCards(() =>
				{
					boardModel.myBus.Publish(new BoardChannel.UserFinishedGame(GameKlondikeBase.Instance.GetUserBoard().player, false, true));
				});
			}
			else
			{
				boardModel.myBus.Publish(new BoardChannel.UserFinishedGame(GameKlondikeBase.Instance.GetUserBoard().player, false, true));
			}
		}

		private void ConsumeBasementLightCards(Action callback)
		{
			foreach (Pile pile in boardModel.boardController.boardState.GetTableauPiles())
			{
				foreach (Card card in pile.cards)
				{
					LightCard lightCard = card.AsLightCard;
					if (lightCard != null)
					{
						// For each light card, the order is: force-initialize it, tell the
						// tutorial it is about to be consumed, then consume it through the power
						// manager.
						Jalbelio.Events.EventBus.Instance.Publish(new BasementChannel.ForceInitLightCard(lightCard));

						basementTutorialManager.BeforeConsumeCard(lightCard);
						basementPowerManager.ConsumeLightCard(lightCard);
					}
				}
			}

			// From basement round 2 onward, power FTUE step 3 is saved.
			if (basementPlayerStorage.round >= 2)
			{
				basementTutorialManager.SavePowerFTUEStep(3);
			}

			// The callback is optional; a null callback is skipped.
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// True only when all three basement singletons were fetched in Start and the basement
		/// storage reports itself active.
		/// </summary>
		private bool IsBasementActive()
		{
			if (basementPlayerStorage == null || basementTutorialManager == null || basementPowerManager == null || basementPlayerStorage.IsActive() == false)
			{
				return false;
			}
			return true;
		}
	}
}
