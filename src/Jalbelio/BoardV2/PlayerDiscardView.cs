/*
 * Creates the view for the board's discard pile. It publishes an AttachPrefab request on the
 * global event bus, with a callback that initializes the spawned PileView and binds it to the
 * discard pile. GetPile returns null until that callback has run.
 */
using Jalbelio.Events;

namespace Jalbelio.BoardV2 {
	public class PlayerDiscardView : SolitaireBoardGOComponent {
		private PileView pileView;

		public override void Init (SolitaireBoardModel boardModel) {
			myBoard = boardModel;

			AddPileViews();
		}

		private void AddPileViews () {
			Pile discardPile = myBoard.boardController.boardState.GetDiscardPile();
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
				"Pile", "Pile", "slot_pile_discard", delegate (UnityEngine.GameObject go) {
					PileView newPileView = go.GetComponent<PileView>();
					if (newPileView != null) {
						newPileView.Init(myBoard);
						newPileView.AttachPile(discardPile);
						pileView = newPileView;
					} else {
						throw new UnityEngine.UnityException("PileView prefab missing the PileView.cs!");
					}
				}, gameObject, true)
			);
		}

		public PileView GetPile () {
			return pileView;
		}
	}
}
