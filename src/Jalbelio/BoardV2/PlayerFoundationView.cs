using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2 {
	public class PlayerFoundationView : SolitaireBoardGOComponent {
		private List<PileView> pileViews;

		public override void Init (SolitaireBoardModel boardModel) {
			myBoard = boardModel;
			pileViews = new List<PileView>();

			AddPileViews();
		}

		// description: creates a list of all pile views in the foundation
		private void AddPileViews () {
			List<Pile> foundationPiles = myBoard.boardController.boardState.GetFoundations();

			foreach (Pile pile in foundationPiles) {
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
					"Pile", "Pile", "slot_pile_foundation_" + GetSlotNameFromPile(pile), delegate (UnityEngine.GameObject go) {
						PileView newPileView = go.GetComponent<PileView>();
						if (newPileView != null) {
							newPileView.Init(myBoard);
							newPileView.AttachPile(pile);
							// Order follows callback arrival, not necessarily the order of
							// foundation piles.
							pileViews.Add(newPileView);
							// Kept hidden until CopyGridLayoutValuesFromParent shows them after
							// layout spacing is set.
							newPileView.gameObject.SetActive(false);
						} else {
							throw new UnityEngine.UnityException("PileView prefab missing the PileView.cs!");
						}
					}, gameObject, true)
				);
			}
		}

		// description: converts Pile.Foundation data type into a string representation of the pile content (foundation slot naming)
		public string GetSlotNameFromPile (Pile pile) {
			// Throws InvalidCastException for any pile that is not a Pile.Foundation.
			Pile.Foundation foundation = (Pile.Foundation)pile;
			return foundation.suit.ToString().ToLower();
		}

		// description: returns a list of pile views belonging to the foundation
		public List<PileView> GetPiles () {
			return pileViews;
		}

		// description: copies the GridLayoutGroup spacing from the parent into the pile view
		public void CopyGridLayoutValuesFromParent () {
			GridLayoutGroup thisGridLayout = GetComponent<GridLayoutGroup>();
			if (thisGridLayout != null && thisGridLayout.enabled) {
				// GetComponentInParent also checks the object it is called on, so the search
				// starts at the parent.
				GridLayoutGroup parentGridLayout = transform.parent != null ? transform.parent.GetComponentInParent<GridLayoutGroup>() : null;
				if (parentGridLayout != null && parentGridLayout.enabled) {
					thisGridLayout.spacing = parentGridLayout.spacing;
				}
			}
			// Shown one frame later so the new spacing is applied before the piles become visible;
			// only views attached by then are shown.
			AnimationQueueManager.Instance.WaitOneFrame(delegate {
				foreach (PileView pileView in pileViews) {
					pileView.gameObject.SetActive(true);
				}
			});
		}
	}
}
