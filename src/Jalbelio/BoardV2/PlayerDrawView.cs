/*
 * Creates the view for the board's draw pile. It publishes an AttachPrefab request on the global
 * event bus, with a callback that initializes the spawned PileView and binds it to the draw pile.
 * GetPile returns null until that callback has run.
 */
using Jalbelio.Events;

namespace Jalbelio.BoardV2 {
	public class PlayerDrawView : SolitaireBoardGOComponent {
		private PileView pileView;

		public override void Init(SolitaireBoardModel boardModel) {
			myBoard = boardModel;

			AddPileViews();
		}

		private void AddPileViews() {
			// The pile is read here, before publishing, and captured by the callback, so the
			// callback binds this pile even if it runs later.
			Pile drawPile = myBoard.boardController.boardState.GetDrawPile();
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
				"Pile", "Pile", "slot_pile_draw", delegate (UnityEngine.GameObject go) {
					PileView newPileView = go.GetComponent<PileView>();
					if (newPileView != null) {
						newPileView.Init(myBoard);
						newPileView.AttachPile(drawPile);
						pileView = newPileView;
					} else {
						throw new UnityEngine.UnityException("PileView prefab missing the PileView.cs!");
					}
				}, gameObject, true)
			);
		}

		public PileView GetPile() {
			return pileView;
		}
	}
}
