/*
 * Saves and clears the solitaire move history in response to app-wide events, choosing between the
 * player's move manager and the v2 board model by the module's use_board_v2 flag. Listeners are
 * attached once, at construction. AtStartGame must run before saving or clearing can do anything,
 * since it captures the local player or the v2 board and subscribes to the board bus for auto-win.
 * Pausing, in-game magic spending, auto-win and quitting the app save the history. Game end and
 * the basement transition clear it and drop the board-bus subscription.
 */
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using AlraVex;
using Jalbelio.CIL;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.BoardState
{
	public class BoardStateManager : BelriLin
	{
		private Player player = null;
		private IEventBus solitaireBoardBus = null;

		private BoardStateMHModule boardStateModule;
		private Jalbelio.BoardV2.SolitaireBoardModel boardV2 = null;

		public BoardStateManager(BoardStateMHModule boardStateModule)
		{
			this.boardStateModule = boardStateModule;
			AttachListeners();
		}

		private void AttachListeners()
		{
			// With a null or disabled module nothing is subscribed, so this instance never saves
			// or clears.
			if (boardStateModule == null || !boardStateModule.enabled.AsBool)
			{
				return;
			}
			EventBus.Instance.AddListener<CilEventChannel.IdentitySwitchFinished>(this, AtCILIdentitySwitchFinished);
			EventBus.Instance.AddListener<CilEventChannel.FinishedResettingDeviceFlags>(this, AtResetDeviceFlags);
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, AtQuitMenuClosed);
			EventBus.Instance.AddListener<Tower.Basement.BasementChannel.StartBasementTransition>(this, AtStartBasementTransition);
		}

		private void AtCILIdentitySwitchFinished(CilEventChannel.IdentitySwitchFinished e)
		{
			// Only a switch to a non-local identity clears the history; a switch to the local
			// identity keeps it.
			if (!e.localIdentitySelected)
			{
				ClearBoardState();
			}
		}

		private void AtResetDeviceFlags(CilEventChannel.FinishedResettingDeviceFlags e)
		{
			if (e.dataChanged)
			{
				ClearBoardState();
				// Runs even when ClearBoardState returned early for lack of a captured player or
				// board, passing null straight to storage.
				BoardStateStorage.Instance.SaveBoardStateOnStorage(null);
			}
		}

		private void AtStartGame(GameChannel.StartGame e)
		{
			this.solitaireBoardBus = e.boardBus;
			// In the old mode the first local player in e.players is kept; if none is local,
			// player stays unchanged.
			if (!boardStateModule.use_board_v2.AsBool)
			{
				foreach(Player p in e.players)
				{
					if (p.isLocalPlayer)
					{
						player = p;
						break;
					}
				}
			}
			else
			{
				boardV2 = GameKlondikeBase.Instance.GetUserBoard();
			}
			
			// Subscribes on the bus handed over by this game, which DetachListeners later
			// releases.
			this.solitaireBoardBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
		}

		protected void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
		{
			// Only a negative difference from an InGame source counts as magic used; gains and
			// other sources are ignored.
			if (e.GetDifference() < 0 && e.source == CurrencyUpdateSource.InGame)
			{
				// magic used
				this.Log("magic used : SaveBoardState");
				SaveBoardState();
			}
		}
		
		private void AtApplicationPaused(ApplicationChannel.ApplicationPaused e)
		{
			this.Log("application paused : SaveBoardState");
			SaveBoardState();
		}

		public void AtGameFinished(GameChannel.TheGameHasFinished e)
		{
			// Clearing must come before detaching, because ClearBoardState needs player and
			// DetachListeners sets it to null.
			ClearBoardState();
			DetachListeners();
		}

		public void AtAutoWin(BoardChannel.AutoWin e)
		{
			this.Log("auto win started : SaveBoardState");
			SaveBoardState();
		}

		public void AtQuitMenuClosed(QuitScreenChannel.QuitAppMenuClosed e)
		{
			if (e.exitingApp)
			{
				this.Log("application quit : SaveBoardState");
				SaveBoardState();
			}
		}

		public void AtStartBasementTransition(Tower.Basement.BasementChannel.StartBasementTransition e)
		{
			ClearBoardState();
			DetachListeners();
		}

		private void DetachListeners()
		{
			// Only player is reset here; boardV2 keeps its reference until the next StartGame.
			player = null;
			if (solitaireBoardBus != null)
			{
				solitaireBoardBus.RemoveAllListeners(this);
				solitaireBoardBus = null;
			}
		}

		private void ClearBoardState()
		{
			if (!boardStateModule.use_board_v2.AsBool)
			{
				if (null == player)
				{
					return;
				}
				// The emptied history is saved right away so storage no longer holds the old
				// moves.
				player.managers.moveManager.GetMoveHistory().Clear();
				SaveBoardState();
			}
			else
			{
				// Each link is null-checked, so a board that was never captured is skipped
				// silently.
				if (boardV2 != null && boardV2.managers != null && boardV2.managers.moveHistory != null)
				{
					// Both the live history and moveHistoryForStorage are emptied before saving.
					boardV2.managers.moveHistory.ClearAll();
					boardV2.managers.moveHistory.moveHistoryForStorage.Clear();
					boardV2.managers.moveHistory.SaveOnStorage();
				}
			}
		}

		private void SaveBoardState()
		{
			if (!boardStateModule.use_board_v2.AsBool)
			{
				if (null == player)
				{
					return;
				}
				this.Log("SaveBoardState OK");
				player.managers.moveManager.GetMoveHistory().SaveOnStorage();
			}
			else
			{
				if (boardV2 != null && boardV2.managers != null && boardV2.managers.moveHistory != null)
				{
					boardV2.managers.moveHistory.SaveOnStorage();
				}
			}
		}
	}
}
