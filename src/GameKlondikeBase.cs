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
