using UnityEngine;

namespace Jalbelio.BoardV2 {
	/// <summary>
	/// An object that represents a component of game functionality. Used to put wrap managers in a semantic type
	/// </summary>
	public abstract class SolitaireBoardComponent : global::Jalbelio.Base.BelriLin {
		/// <summary>
		/// The board that this manager belongs to.
		/// </summary>
		public SolitaireBoardModel myBoard { get; private set; }

		private SolitaireBoardView _myBoardView;
		/// <summary>
		/// The board view that this manager belongs to.
		/// </summary>
		public SolitaireBoardView myBoardView {
			get {
				// Looked up lazily and cached, so the view may be created after this component.
				if (_myBoardView == null) {
					_myBoardView = GameKlondikeBase.Instance.GetBoardView(myBoard);
				}
				return _myBoardView;
			}
		}

		/// <summary>
		/// Create a new board component
		/// </summary>
		/// <param name="boardModel">The board this component belongs to.</param>
		public SolitaireBoardComponent(SolitaireBoardModel boardModel) {
			myBoard = boardModel;
		}
		
		/// <summary>
		/// Release the board manager and all the objects directly related to it
		/// </summary>
		public void Release () {
			// Subclass cleanup runs before the board references are cleared, so it can still use
			// them.
			CustomRelease();

			myBoard = null;
			_myBoardView = null;
		}

		// abstract func for implementation
		protected abstract void CustomRelease();
	}
}
