/*
 * A SolitaireBoardView variant that loads the DebugCard prefab, sizes piles with
 * DebugPileViewHeightCalculator and spawns one view for each card in the board state's master
 * list.
 */
using Jalbelio.TelvoZo;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2
{
    public class DebugSolitaireBoardView : SolitaireBoardView
    {
        protected override void InitAtStart()
        {
            // Looks for the scaler, and below for the canvas, on the root first and falls back to
            // the parent chain.
            canvasScaler = this.GetComponentInRoot<CanvasScaler>();
            if (canvasScaler == null)
                canvasScaler = this.GetComponentInParent<CanvasScaler>();

            canvas = this.GetComponentInRoot<Canvas>();
            if (canvas == null)
                canvas = this.GetComponentInParent<Canvas>();

            currentTableauContainerHeight = tableauContainer.sizeDelta.y;
            cardPrefab = ResourceLoader.LoadPrefab("Card", "DebugCard");
        }

        protected override void CreateCardViews()
        {
            float cardPrefabHeight = cardPrefab.GetComponent<RectTransform>().sizeDelta.y;
            float pilePrefabHeight = drawPile.GetComponent<RectTransform>().sizeDelta.y;
            defaultPileHeight = pilePrefabHeight;
            pileViewHeightCalculator = new DebugPileViewHeightCalculator(cardPrefabHeight, pilePrefabHeight, currentTableauContainerHeight);
            BoardController controller = board.boardController;
            cardToCardView = new System.Collections.Generic.Dictionary<Card, CardView>();
            // GetAllCards returns null until cards have been added to the board state, so this
            // loop needs the deck to be set up first.
            System.Collections.Generic.List<Card> cardsFromBoard = controller.boardState.GetAllCards();
            foreach (Card item in cardsFromBoard)
            {
                SpawnCardPrefab(item, cardPrefab);            
            }
        }
    }
}
