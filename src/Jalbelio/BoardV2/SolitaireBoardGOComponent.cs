using UnityEngine;

namespace Jalbelio.BoardV2 {
	/// <summary>
	/// An object that represents a component of game functionality. Used to put wrap managers in a semantic type
	/// </summary>
	public abstract class SolitaireBoardGOComponent : global::Jalbelio.Base.LanmeLia {
		/// <summary>
		/// The board that this manager belongs to.
		/// </summary>
		public SolitaireBoardModel myBoard { get; protected set; }

		protected SolitaireBoardView _myBoardView;
		/// <summary>
		/// The board view that this manager belongs to.
		/// </summary>
		public SolitaireBoardView myBoardView {
			get {
				// Lazy lookup also recovers after OnDestroy cleared the cache, as long as myBoard
				// is set.
				if (_myBoardView == null) {
					_myBoardView = GameKlondikeBase.Instance.GetBoardView(myBoard);
				}
				return _myBoardView;
			}
		}

		/// <summary>
		/// Initialize the board component
		/// </summary>
		/// <param name="boardModel">The board this component belongs to.</param>
		public abstract void Init(SolitaireBoardModel boardModel);

		/// <summary>
		/// Drops references so a destroyed object does not keep the board alive.
		/// </summary>
		protected void OnDestroy () {
			myBoard = null;
			_myBoardView = null;
		}
	}
}
