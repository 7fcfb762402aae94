using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.BoardState;

/// <summary>
/// Creates the board state manager when the app starts and exposes it to other code.
/// </summary>
public class BoardStateMHModule : MHModule
{
	/// <summary>
	/// The <c>board_state</c> module <c>use_board_v2</c> is used to switch from the old version of board. Do not change it outside of a migration phase.
	/// </summary>
	public MHModuleProperty use_board_v2 = new MHModuleProperty("use_board_v2", false);

	private BoardStateManager boardStateManager;

	public override void AtStartApp()
	{
		boardStateManager = new BoardStateManager(this);
		// Has no effect on state.
		boardStateManager.ToString(); // dummy
	}

	public BoardStateManager GetBoardStateManager()
	{
		return boardStateManager;
	}
}
