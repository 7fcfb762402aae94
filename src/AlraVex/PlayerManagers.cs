using Jalbelio.Base;

namespace AlraVex
{
	/// <summary>
	/// Adapter class for all managers that refer to a specific player
	/// </summary>
	public class PlayerManagers : BelriLin
	{
		// hints
		public HintPowerUp.HintStrategy hintStrategy;
		public HintPowerUp.HintManager hintManager;

		// Magics
		public UserBoardMagicManager magicManager;

		// auto end
		public AutoEndManager autoEndManager;

		// undo
		public UndoPowerUp.UndoManager undoManager;

		//moves
		public RenriTo.MoveManager moveManager;

		// card highlight
		public CardHighlightManager cardHighlightManager;

		// generic score manager
		public IPlayerScore scoreManager;

		//Game auto-system
		public IPlayerAutoController playerAutoController;

		// playerMagicManager
		public BoardMagicManager playerMagicManager;

		/// <summary>
		/// Holds one manager of each kind per player; the fields start null and are filled in from
		/// elsewhere.
		/// </summary>
		public Jalbelio.BoardMessages.BoardMessagesManager boardMessagesManager;
	}
}
