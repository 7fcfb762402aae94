using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2 {
	public class PlayerTableauView : SolitaireBoardGOComponent {
		private List<PileView> pileViews;

		public override void Init (SolitaireBoardModel boardModel) {
			myBoard = boardModel;
			pileViews = new List<PileView>();

			AddPileViews();
		}

		// description: creates a list of all pile views in the tableau
		private void AddPileViews () {
			List<Pile> tableauPiles = myBoard.boardController.boardState.GetTableauPiles();

			for (int i = 0; i < tableauPiles.Count; i++) {
				Pile pile = tableauPiles[i];
				EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
					"Pile", "Pile", "slot_pile_tableau_" + i, delegate (UnityEngine.GameObject go) {
						PileView newPileView = go.GetComponent<PileView>();
						if (newPileView != null) {
							newPileView.Init(myBoard);
							newPileView.AttachPile(pile);
							pileViews.Add(newPileView);
							// Hidden until CopyGridLayoutValuesFromParent shows them after layout.
							newPileView.gameObject.SetActive(false);
						} else {
							throw new UnityEngine.UnityException("PileView prefab missing the PileView.cs!");
						}
					}, gameObject, true)
				);
			}
		}

		// description: returns a list of pile views belonging to the tableau
		public List<PileView> GetPiles () {
			return pileViews;
		}

		// description: copies the GridLayoutGroup spacing from the parent into the pile view
		public void CopyGridLayoutValuesFromParent () {
			GridLayoutGroup thisGridLayout = GetComponent<GridLayoutGroup>();
			if (thisGridLayout != null && thisGridLayout.enabled) {
				// The search starts at the parent, so this object's own layout is skipped.
				GridLayoutGroup parentGridLayout = transform.parent != null ? transform.parent.GetComponentInParent<GridLayoutGroup>() : null;
				if (parentGridLayout != null && parentGridLayout.enabled) {
					thisGridLayout.spacing = parentGridLayout.spacing;
				}
			}
			// Delayed one frame so the layout applies before piles appear; views attached later
			// stay hidden.
			AnimationQueueManager.Instance.WaitOneFrame(delegate {
				foreach (PileView pileView in pileViews) {
					pileView.gameObject.SetActive(true);
				}
			});
		}
	}
}
