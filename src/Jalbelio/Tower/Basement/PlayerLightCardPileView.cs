/*
 * Binds the board's first light-deck pile to a pile prefab. It asks for the prefab to be attached
 * through the slot channel, and the attach callback initialises the PileView and stores it. Init
 * must run first. GetPile returns null until the attach callback has run.
 */
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement {
    public class PlayerLightCardPileView : SolitaireBoardGOComponent {
        private PileView pileView;
        
        public override void Init(SolitaireBoardModel boardModel) {
            myBoard = boardModel;
            AddPileView();
        }

        private void AddPileView() {
            // Fetched once, before publishing, and captured by the setup callback.
            Pile lightCardPile = myBoard.boardController.boardState.GetPile(Pile.Type.LightDeck, 0);

            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("Pile", "Pile", "slot_pile_light_cards",
                new SlotChannel.CustomModalSetup((go =>
                {
                    var pileView = go.GetComponent<PileView>();
                    if (pileView != null) {
                        pileView.Init(myBoard);
                        pileView.AttachPile(lightCardPile);
                        this.pileView = pileView;
                    }
                    else {
                        // A prefab without a PileView component fails loudly instead of leaving
                        // the pile unbound.
                        throw new UnityException("PileView prefab missing the PileView.cs!");
                    }
                })), this.gameObject, true));
            
            // Hides this component's own GameObject right after requesting the attach. The boolean
            // passed with the attach request is separate from this.
            gameObject.SetActive(false);
        }

        public PileView GetPile() {
            return pileView;
        }

    }
}
