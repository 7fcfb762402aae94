/*
 * Test-only hooks on the game event bus that bend a match for testing. When a board is ready, the
 * local player's dealer is swapped for a test tableau dealer. At game start, the local player's
 * auto end and the opponent's auto controller can be stopped. At game stop, the opponent's score
 * is made equal to the local one. The Inspector flags choose which of these run, and the player
 * references cached at StartGame are read again at StopGame.
 */
using System.Collections.Generic;
using Jalbelio.BoardV2;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using DrabeLia = AlraVex.DrabeLia;
using AlraVex;

namespace AlraVex
{
	/// <summary>
	/// Class that contains logic for cheating, test stuff not to be used in production
	/// </summary>
	public class GameTester : LanmeLia
	{
		private List<Player> currentGamePlayers;
		private Player localPlayer;
		private Player otherRandomPlayer;

		public bool disableAIAtStart = true;
		public bool disableAutoEndAtStart = true;
		public bool alwaysMakeDraw = true;
		public bool useTableauDealer = true;

		void Start ()
		{
			base.Start ();

			eventBus.AddListener<GameChannel.StartGame> (this, AtStartGame);
			eventBus.AddListener<GameChannel.TheGameHasFinished> (this, AtTheGameHasFinished);
			eventBus.AddListener<GameChannel.StopGame> (this, AtStopGame);
			eventBus.AddListener<GameChannel.BoardReadyAfterInitPlayer> (this, AtBoardReadyPreTest);
		}

		private void AtBoardReadyPreTest (GameChannel.BoardReadyAfterInitPlayer e)
		{
			if (useTableauDealer && e.board.player.isLocalPlayer) {
				this.Log ("GameTester", "Override dealer for player ", e.board.player.ToString ());
				// Only the local player's board gets the test dealer; other boards keep their own.
				e.board.dealer = new DeckDealerTestTableau ();
			}
		}

		private void AtStartGame (GameChannel.StartGame e)
		{
			currentGamePlayers = e.players;
			localPlayer = null;
			foreach (var player in currentGamePlayers) {
				if (player.isLocalPlayer) {
					localPlayer = player;
					if (disableAutoEndAtStart) {
						this.Log ("GameTester", "Disable Auto end for player ", localPlayer.ToString ());
						localPlayer.managers.autoEndManager.Disable ();
					}
				} else {
					// With several remote players, the one kept is the last one in the list.
					otherRandomPlayer = player;
				}
			}

			if (disableAIAtStart) {
				this.Log ("GameTester", "Disable Auto controller for player ", otherRandomPlayer.ToString ());
				otherRandomPlayer.managers.playerAutoController.Stop ();
			}
		}

		private void AtStopGame (GameChannel.StopGame e)
		{
			if (alwaysMakeDraw) {
				this.Log ("GameTester", "Disable override score to make draw for player ", otherRandomPlayer.ToString ());
				// Copying the local score onto the opponent gives both players the same score, for
				// example 120 and 120.
				otherRandomPlayer.gameData.SetPlayerScore (localPlayer.gameData.GetPlayerScore ());
			}
			// Both buses drop this component's listeners here, so games after this stop are not
			// handled by this component.
			eventBus.RemoveAllListeners (this);
			EventBus.Instance.RemoveAllListeners (this);
		}

		private void AtTheGameHasFinished (GameChannel.TheGameHasFinished e)
		{
			currentGamePlayers = null;
			localPlayer = null;
			otherRandomPlayer = null;
		}
	}
}
