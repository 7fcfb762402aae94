/*
 * Fills the pre-game start ribbon. Init stores the tournament manager, sets the ribbon title from
 * the current tournament's round or from the practice game, then shows or hides the online-user
 * counter. InitAvatars later reads the stored manager to find the match and spawns avatars for the
 * local player and the opponent under the two placeholders, so Init must run first.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;
using UnityEngine.UI;


namespace AlraVex {
	public class GameStartViewModel : LanmeLia {
		[SerializeField] GameObject userAvatarPlaceholder;
		[SerializeField] GameObject opponentAvatarPlaceholder;
		[SerializeField] Text ribbonTitle;

		Text onlineUsersText;
		Transform onlineUsersGO;
		OnlineUsersManager onlineUsersManager;
		TournamentManager tournamentManager;

		public float TIME_TO_WAIT_AFTER_GAME_START = 5f;

		public void Init (TournamentManager tManager) {
			tournamentManager = tManager;

			// When there is no current tournament, the practice branch sets the
			// practice ribbon title, with the same null checks used above.
			if (tournamentManager != null && tournamentManager.GetCurrentTournamentModel () != null) {
				// A round number of 3 is passed to Language.Get as the round_number entry "3".
				if (ribbonTitle != null) {
					ribbonTitle.text = Language.Get("GAME_START_ROUND", new Dictionary<string, string>() {
						{ "round_number", tournamentManager.GetCurrentTournamentModel ().GetRoundNumber ().ToString () }
					});
				}
			} else if (tournamentManager != null && tournamentManager.GetPracticeGameModel() != null) {
				if (ribbonTitle != null) {
					ribbonTitle.text = Language.Get("PRACTICE_START_RIBBON");
				}
			}

			InitOnlineUsers ();
		}

		protected void InitOnlineUsers () {
			try {
				// If this fixed child path is missing, the counter text stays null and the method
				// returns after a warning.
				onlineUsersGO = transform.Find("StartRibbonElements/OnlineUsers");
				OnlineUsersMHModule onlineUsersModule = LanmeLia.GetMHModule<OnlineUsersMHModule>();

				if (onlineUsersGO != null) {
					onlineUsersText = onlineUsersGO.Find("OnlineUsersCountText").GetComponent<Text> ();
				}

				// Only a manager already stored in the field passes the check below; with none
				// stored, the counter is hidden.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<OnlineUsersManager>>(this, (ev) => onlineUsersManager = ev.instance);

				if (onlineUsersGO == null) {
					Debug.LogWarning ("Missing GameObject OnlineUsers from StartRibbon prefab");
			    	return;
				}

				// Any exception in this setup is logged instead of escaping Init.
				if (onlineUsersManager == null || onlineUsersModule == null || !onlineUsersModule.enabled.AsBool) {
					onlineUsersGO.gameObject.SetActive(false);
				} else {
					onlineUsersGO.gameObject.SetActive(true);

					SetOnlineUsersView(onlineUsersManager.GetOnlineUsers());
				}
			}
			catch (System.Exception ex) {
				Debug.LogException (ex);
			}
		}

		public void InitAvatars()
		{
			var currentTournament = (TournamentModel)tournamentManager.GetCurrentTournamentModel ();
			var practiceGame = tournamentManager.GetPracticeGameModel ();
			PlayerMatch match = null;
			if (currentTournament != null) {
				match = currentTournament.GetCurrentUserMatch ();
			} else if (practiceGame != null) {
				match = practiceGame.GetPracticeMatch ();
			}

			if (match != null)
			{
				var currentPlayer = match.GetLocalPlayer();
				// If player 1 is the local player the opponent is player 2, otherwise player 1.
				var otherPlayer = match.GetPlayer1() != currentPlayer ? match.GetPlayer1() : match.GetPlayer2();
				SetAvatarForPlayer(currentPlayer, userAvatarPlaceholder);
				SetAvatarForPlayer(otherPlayer, opponentAvatarPlaceholder);
			}
			else
			{
				Logger.Error("GameStartViewModel - no match available in current tournament model");
			}
		}

		/// <summary>
		/// Each call takes a fresh avatar from the pool, binds the player, enables highlight and
		/// glow, then parents it under the placeholder and resets its local transform.
		/// </summary>
		private void SetAvatarForPlayer(Player player, GameObject parentObject)
		{
			var avatarView = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Avatar", "Avatar"));
			avatarView.GetComponent<AvatarView>().AttachModel(player);
			avatarView.GetComponent<AvatarView>().SetHightlight(true);
			avatarView.GetComponent<AvatarView>().SetGlow(true);
			avatarView.transform.SetParent(parentObject.transform);
			GameObjectHelper.ResetLocalPositionScaleRotation(avatarView);
		}

		private void SetOnlineUsersView(int currentOnlineUsers) {
			if (onlineUsersText != null) {
				onlineUsersText.text = currentOnlineUsers.ToString ();
			} else {
				Logger.Error("GameStartViewModel - OnlineUsersText in StartRibbon is null");
			}
		}


		/// <summary>
		/// Removes every bus listener this component owns, including the online-users one.
		/// </summary>
		protected void OnDestroy () {
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
