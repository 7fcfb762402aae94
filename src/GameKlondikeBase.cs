using System.Collections.Generic;
using Jalbelio.BoardV2;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using DG.Tweening;

/// <summary>
/// Abstract base for the Klondike game controller; subclasses set the static Instance so other code
/// can reach the running game.
/// </summary>
public abstract class GameKlondikeBase : LanmeLia
{
	[HideInInspector] public AlraVex.SolitaireBoardKlondikeVM userSolitaireBoardViewModel;

	public static GameKlondikeBase Instance { get; protected set;}

	/// <summary>
	/// Passes the board to every SolitaireBoardGOComponent on the given object only, not its
	/// children.
	/// </summary>
	public static void InitComponents(GameObject go, Jalbelio.BoardV2.SolitaireBoardModel board) {
		var list = go.GetComponents<SolitaireBoardGOComponent>();
		foreach (SolitaireBoardGOComponent c in list) {
			c.Init(board);
		}
	}
	
	/// <summary>
	/// Attaches the board's foundation row (PlayerBoard/PlayerFoundation) into the slot and hands
	/// its pile views to the board view. The row is added to goToRelease so it is returned to the
	/// pool at the end of the game. A prefab without the expected view component throws instead of
	/// leaving the board half wired.
	/// </summary>
	protected void AttachFoundationPiles(SolitaireBoardModel board, SolitaireBoardView view, string slot, List<GameObject> goToRelease) {
		eventBus.Publish(new SlotChannel.AttachPrefab("PlayerBoard", "PlayerFoundation", slot, (GameObject go) => {
			go.name = "PlayerFoundation";
			goToRelease.Add(go);
			PlayerFoundationView playerFoundationView = go.GetComponent<PlayerFoundationView>();
			if (playerFoundationView == null) {
				throw new UnityException("PlayerFoundation missing PlayerFoundationView component!");
			}
			playerFoundationView.Init(board);
			playerFoundationView.CopyGridLayoutValuesFromParent();
			view.AttachFoundationPileViews(playerFoundationView);
		}, this.gameObject));
	}

	/// <summary>
	/// Attaches the board's tableau row (PlayerBoard/GameboardPiles) into slot_tableau, as
	/// AttachFoundationPiles does the foundations.
	/// </summary>
	protected void AttachTableauPiles(SolitaireBoardModel board, SolitaireBoardView view, List<GameObject> goToRelease) {
		eventBus.Publish(new SlotChannel.AttachPrefab("PlayerBoard", "GameboardPiles", "slot_tableau", (GameObject go) => {
			go.name = "GameboardPiles";
			goToRelease.Add(go);
			PlayerTableauView playerTableauView = go.GetComponent<PlayerTableauView>();
			if (playerTableauView == null) {
				throw new UnityException("GameboardPiles missing PlayerTableauView component!");
			}
			playerTableauView.Init(board);
			playerTableauView.CopyGridLayoutValuesFromParent();
			view.AttachTableauPileViews(playerTableauView);
		}, this.gameObject));
	}

	public abstract void UserForfeit();
	
	public abstract List<AlraVex.ShuffleModifiers> GetModifiers();
	/// <summary>
	/// The three flags are protected set, so only subclasses change game state.
	/// </summary>
	public abstract bool dealWasDone { get; protected set; }
	public abstract bool gameStarted { get; protected set; }
	public abstract bool gamePaused { get; protected set; }
	
	public abstract SolitaireBoardView GetBoardView(SolitaireBoardModel board);
	public abstract SolitaireBoardModel GetUserBoard();
	public abstract SolitaireBoardModel GetPlayerBoard(AlraVex.Player player);
}
