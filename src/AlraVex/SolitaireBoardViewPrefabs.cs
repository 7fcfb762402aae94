using Jalbelio.Base;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Makes the pile and card views of a legacy board from the board's pile and card prefabs.
    /// A pile goes into the view's child slot of the same name as BoardV2's slots
    /// (slot_pile_foundation_spade, slot_pile_tableau_0, slot_pile_draw, ...) when the view has
    /// one, else straight into the view.
    /// </summary>
    public class SolitaireBoardViewPrefabs : BelriLin
    {
        private readonly GameObject pilePrefab;
        private readonly GameObject cardPrefab;

        public SolitaireBoardViewPrefabs(GameObject pilePrefab, GameObject cardPrefab)
        {
            this.pilePrefab = pilePrefab;
            this.cardPrefab = cardPrefab;
        }

        public CardPileViewModel FillFoundation(GameObject view, CardSuit suit)
        {
            return FillPile(view, "slot_pile_foundation_" + suit.ToString().ToLower(), true);
        }

        public CardPileViewModel FillPileTableau(GameObject view, int index)
        {
            return FillPile(view, "slot_pile_tableau_" + index, true);
        }

        public CardPileViewModel FillPileDraw(GameObject view)
        {
            return FillPile(view, "slot_pile_draw", true);
        }

        public CardPileViewModel FillPileDiscard(GameObject view)
        {
            return FillPile(view, "slot_pile_discard", false);
        }

        public CardPileViewModel FillPileMoving(GameObject view)
        {
            return FillPile(view, null, false);
        }

        /// <summary>
        /// The card prefab carries the card view and its input; both are added when missing.
        /// </summary>
        public CardViewModel FillCard(GameObject parent)
        {
            GameObject go = PoolManager.SpawnObject(cardPrefab);
            go.transform.SetParent(parent.transform, false);
            if (go.GetComponent<CardViewModel>() == null)
            {
                go.AddComponent<CardViewModel>();
            }
            if (go.GetComponent<CardViewInput>() == null)
            {
                go.AddComponent<CardViewInput>();
            }
            go.SetActive(true);
            return go.GetComponent<CardViewModel>();
        }

        /// <summary>
        /// Piles that take taps (draw, tableau, foundation) get a DrawTouchInput; every pile needs
        /// a CanvasGroup, which CardPileViewModel.AttachModel sets up.
        /// </summary>
        private CardPileViewModel FillPile(GameObject view, string slotName, bool withTouchInput)
        {
            Transform parent = view.transform;
            if (slotName != null)
            {
                Transform slot = view.transform.Find(slotName);
                if (slot != null)
                {
                    parent = slot;
                }
            }
            GameObject go = PoolManager.SpawnObject(pilePrefab);
            go.transform.SetParent(parent, false);
            if (go.GetComponent<CanvasGroup>() == null)
            {
                go.AddComponent<CanvasGroup>();
            }
            if (withTouchInput && go.GetComponent<DrawTouchInput>() == null)
            {
                go.AddComponent<DrawTouchInput>();
            }
            if (go.GetComponent<CardPileViewModel>() == null)
            {
                go.AddComponent<CardPileViewModel>();
            }
            go.SetActive(true);
            return go.GetComponent<CardPileViewModel>();
        }
    }
}
