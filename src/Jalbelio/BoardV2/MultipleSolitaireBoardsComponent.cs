/*
 * Holds a fixed set of board models and looks up each one's view once, at construction, so later
 * code can map models to views, list every player and find the single local player's board. The
 * constructor copies the given list and fills a model-to-view dictionary from GameKlondikeBase.
 * The view lookups and list accessors log errors rather than throw when data is missing. Release
 * runs the subclass's CustomRelease first, then clears and nulls both collections.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalbelio.BoardV2 {
	/// <summary>
	/// An object that represents a component of game functionality related to multiple boards.
	/// </summary>
	public abstract class MultipleSolitaireBoardsComponent : global::Jalbelio.Base.BelriLin {

		public List<SolitaireBoardModel> boards { get; private set; }

		private Dictionary<SolitaireBoardModel, SolitaireBoardView> _boardViewsDict;

		public MultipleSolitaireBoardsComponent(List<SolitaireBoardModel> boardModels) {
			// Copying the list means later changes to the caller's list do not change boards.
			boards = new List<SolitaireBoardModel>(boardModels);

			_boardViewsDict = new Dictionary<SolitaireBoardModel, SolitaireBoardView>();
			foreach (SolitaireBoardModel boardModel in boards) {
				SolitaireBoardView boardView = GameKlondikeBase.Instance.GetBoardView(boardModel);
				// Dictionary.Add throws on a duplicate key, so each model may appear in the list
				// at most once.
				_boardViewsDict.Add(boardModel, boardView);
			}
		}

		public SolitaireBoardView BoardView(SolitaireBoardModel boardModel) {
			SolitaireBoardView boardView = null;
			if (_boardViewsDict != null && _boardViewsDict.ContainsKey(boardModel)) {
				boardView = _boardViewsDict[boardModel];
			}

			// This covers both an unknown model and a model stored with a null view. Either way it
			// logs an error and returns null rather than throwing.
			if (boardView == null) {
				Debug.LogError("BoardView not found for BoardModel! Make sure the board view is initialized!");
			}
			return boardView;
		}

		public List<SolitaireBoardView> boardViews {
			get {
				if (_boardViewsDict != null) {
					// A new list is built on each read, so edits to it do not touch the stored
					// views.
					List<SolitaireBoardView> boardViews = _boardViewsDict.Values.ToList();
					return boardViews;
				} else {
					Debug.LogError("No board views found!");
				}
				return new List<SolitaireBoardView>();
			}
		}

		public SolitaireBoardModel localPlayerBoard {
			get {
				List<SolitaireBoardModel> localUsers = new List<SolitaireBoardModel>();
				foreach (SolitaireBoardModel boardModel in boards) {
					if (boardModel.isLocalUser) {
						localUsers.Add(boardModel);
					}
				}

				// Exactly one board must be flagged isLocalUser. For example, a three-board list
				// with two local boards throws, as does one with none.
				if (localUsers.Count == 0) {
					throw new UnityException("MultipleSolitaireBoardsComponent does not have local players!");
				} else if (localUsers.Count > 1) {
					throw new UnityException("MultipleSolitaireBoardsComponent has multiple local players!");
				}

				return localUsers[0];
			}
		}

		public List<global::AlraVex.Player> allPlayers {
			get {
				// Yields one player per board, in board order.
				if (boards != null && boards.Count > 0) {
					List<global::AlraVex.Player> players = new List<global::AlraVex.Player>();
					foreach (SolitaireBoardModel boardModel in boards) {
						players.Add(boardModel.player);
					}
					return players;
				} else {
					Debug.LogError("No board found! Returning empty player list");
				}
				return new List<global::AlraVex.Player>();
			}
		}

		/// <summary>
		/// Release the board manager and all the objects directly related to it
		/// </summary>
		public void Release() {
			// CustomRelease runs before the collections are cleared, so the subclass can still
			// read boards and views while releasing.
			CustomRelease();

			if (boards != null) {
				boards.Clear();
				boards = null;
			}

			if (_boardViewsDict != null) {
				_boardViewsDict.Clear();
				_boardViewsDict = null;
			}
		}

		// abstract func for implementation
		protected abstract void CustomRelease();
	}
}
