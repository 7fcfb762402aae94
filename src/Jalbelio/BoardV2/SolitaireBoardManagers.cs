/*
 * Groups the per-board managers in public fields and derives two lists from them: the managers
 * that receive each move's callbacks, and the managers that validate moves. Managers a board does
 * not use are left null and skipped by null checks. Undo, magic and, for listeners, player game
 * data are added without a check. Release calls Release on each non-null manager in
 * field-declaration order, from moveHistory to newGameButtonManager.
 */
using System.Collections.Generic;
using Jalbelio.BoardV2.AutoWin;
using Jalbelio.BoardV2.Hint;
using Jalbelio.BoardV2.Magic;
using Jalbelio.BoardV2.NewGameButton;
using Jalbelio.BoardV2.Opponent;
using Jalbelio.BoardV2.Score;
using Jalbelio.BoardV2.Sound;
using Jalbelio.BoardV2.TrackingEvents;
using Jalbelio.BoardV2.Undo;
using Jalbelio.ShuffleIDUsage;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2 {
	public class SolitaireBoardManagers : ISolitaireBoardManagers {
		public MoveHistory moveHistory;
		public UndoManager undoManager;
		public MagicManagerBoardV2 magicManager;
		public InputBlocker inputBlocker;
		public DeckDealer dealer;
		public EndGameManagerBoardV2 endGameManger;
		public PlayerGameDataBoardV2 playerGameData;
		public PlayerScoreBonusCardsBoardV2 scoreBonusCards;
		public PlayerScoreTower playerScoreTower;
		public PlayerScoreCHA1 playerScoreCHA1;
		public HintManager hintManager;
		public AutoWinBoardV2 autoWin;
		public PlayerHelper.PlayerHelper playerHelper;
		public ShuffleIDUsageManager shuffleIDUsageManager;
		public SoundPlayer soundPlayer;
		public TrackingEventsManager trackingEventsManager;
		public BasementBoardManager basementBoardManager;
		public BasementLightCardDealer basementLightCardDealer;
		public Jalbelio.BoardV2.Magnet.MagnetBoardV2 magnet;
		public PlayerAutoControllerBoardV2 playerAutoController;
		public EndGameTimer endGameTimer;
		public NewGameButtonManager newGameButtonManager;

		// description: returns a list of all the managers that want to be notified of moves being validated
		public List<IMoveCallbackListener> GetMoveListeners () {
			// Undo and magic always lead the list and are not null-checked, so a null one would
			// enter the list as a null entry. The rest follow in the order of the statements
			// below.
			List<IMoveCallbackListener> moveCallbackListeners = new List<IMoveCallbackListener> {
				undoManager,
				magicManager
			};

			if (playerScoreTower != null) { moveCallbackListeners.Add(playerScoreTower); }
			if (playerScoreCHA1 != null) { moveCallbackListeners.Add(playerScoreCHA1); }
			if (soundPlayer != null) { moveCallbackListeners.Add(soundPlayer); }
			if (basementBoardManager != null) { moveCallbackListeners.Add(basementBoardManager); }
			// autoHint is reached through hintManager, so it is added only when hintManager exists
			// and always right after it.
			if (hintManager != null) {
				moveCallbackListeners.Add(hintManager);
				if (hintManager.autoHint != null) {
					moveCallbackListeners.Add(hintManager.autoHint);
				}
			}
			if (shuffleIDUsageManager != null) { moveCallbackListeners.Add(shuffleIDUsageManager); }
			if (autoWin != null) { moveCallbackListeners.Add(autoWin); }
			if (magnet != null) { moveCallbackListeners.Add(magnet); }
			// Unlike its neighbours, playerGameData is added with no null check.
			moveCallbackListeners.Add(playerGameData);
			if (newGameButtonManager != null) { moveCallbackListeners.Add(newGameButtonManager); }
			if (playerAutoController != null) { moveCallbackListeners.Add(playerAutoController); }
			if (trackingEventsManager != null) { moveCallbackListeners.Add(trackingEventsManager); }
			
			return moveCallbackListeners;
		}

		// description: returns a list of all the managers that want to be notified for move validation
		public List<IMoveValidator> GetMoveValidators () {
			// The same two unchecked managers lead here too. basementBoardManager is the only
			// optional validator.
			List<IMoveValidator> moveValidators = new List<IMoveValidator> {
				undoManager,
				magicManager
			};

			if (basementBoardManager != null) { moveValidators.Add(basementBoardManager); }

			return moveValidators;
		}

		// description: releases all the managers
		public void Release () {
			// The fields are not set to null afterwards, so this object keeps references to the
			// released managers.
			if (moveHistory != null) { moveHistory.Release(); }
			if (undoManager != null) { undoManager.Release(); }
			if (magicManager != null) { magicManager.Release(); }
			if (inputBlocker != null) { inputBlocker.Release(); }
			if (dealer != null) { dealer.Release(); }
			if (endGameManger != null) { endGameManger.Release(); }
			if (playerGameData != null) { playerGameData.Release(); }
			if (scoreBonusCards != null) { scoreBonusCards.Release(); }
			if (playerScoreTower != null) { playerScoreTower.Release(); }
			if (playerScoreCHA1 != null) { playerScoreCHA1.Release(); }
			if (hintManager != null) { hintManager.Release(); }
			if (autoWin != null) { autoWin.Release(); }
			if (magnet != null) { magnet.Release(); }
			if (playerAutoController != null) { playerAutoController.Release(); }
			if (soundPlayer != null) { soundPlayer.Release(); }
			if (trackingEventsManager != null) { trackingEventsManager.Release(); }
			if (basementBoardManager != null) { basementBoardManager.Release(); }
			if (basementLightCardDealer != null) { basementLightCardDealer.Release(); }
			if (endGameTimer != null) { endGameTimer.Release(); }
			if (newGameButtonManager != null) { newGameButtonManager.Release(); }
		}
	}
}
