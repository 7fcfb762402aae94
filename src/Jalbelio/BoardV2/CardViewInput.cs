/*
 * Turns pointer input on a card view into board moves. A tap sends a CardTap payload. A drag sends
 * BeginDrag and EndDrag payloads and moves the card locally in between. The board's answer to
 * BeginDrag decides whether the drag moves the card at all, and that answer is kept in isDragValid
 * until the drag ends. Setting inputEnabled to false makes every handler return at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.UI;

namespace Jalbelio.BoardV2
{
    public class CardViewInput : SmarterDragAndTouch
    {
        /// <summary>
        /// Looked up in Start, so the handlers assume a CardView on the same object and that Start
        /// has already run.
        /// </summary>
        private CardView cardView;
        /// <summary>
        /// Canvas-to-screen scale, cached at drag start and used to convert pointer deltas into
        /// local units.
        /// </summary>
        private float scale;
        private bool isDragValid;

        public bool inputEnabled = true;

        private void Start()
        {
            cardView = this.GetComponent<CardView>();
        }

        protected override void AtTouch(PointerEventData e)
        {
            if(!inputEnabled)
            {
                return;
            }
            cardView.myCard.myBoard.ProcessMovePayload(MovePayload.CardTap(cardView.myCard));
        }

        protected override void AtBeginDrag(PointerEventData e)
        {
            if (!inputEnabled)
            {
                return;
            }

            // The board decides whether the drag may start. A refused drag leaves the card in
            // place but still reaches AtEndDrag.
            isDragValid = cardView.myCard.myBoard.ProcessMovePayload(MovePayload.BeginDrag(cardView.myCard));
            scale = cardView.myCard.myBoardView.canvas.scaleFactor;

            // With a CustomCanvasScaler, the holder's extra scale is multiplied in. For example, a
            // scaleFactor of 2 and a holder x scale of 1.5 give 3, so a 30-pixel pointer move
            // shifts the card by 10 local units.
            if(cardView.myCard.myBoardView.canvasScaler != null && cardView.myCard.myBoardView.canvasScaler is CustomCanvasScaler)
            {
                CustomCanvasScaler customCanvasScaler = cardView.myCard.myBoardView.canvasScaler as CustomCanvasScaler;
                scale *= customCanvasScaler.GetScaledHolder().transform.localScale.x;
            }

            if (isDragValid)
            {
                // Moves the card by the base class's delta, converted with the same scale as later
                // drag steps.
                Vector2 correctedDelta = delta / scale;
                transform.localPosition += (Vector3)correctedDelta;
            }
        }

        protected override void AtDrag(PointerEventData e)
        {
            if (!inputEnabled)
            {
                return;
            }

            if(!isDragValid)
            {
                return;
            }

            Vector2 correctedDelta = e.delta / scale;
            transform.localPosition += (Vector3)correctedDelta;
        }

        protected override void AtEndDrag(PointerEventData e)
        {
            if (!inputEnabled)
            {
                return;
            }

            // A refused drag on a card in the draw pile is treated as a tap, so a drag gesture
            // there acts like tapping the card.
            if (!isDragValid && cardView.myCard.myBoard.boardController.boardState.CardInDrawPile(cardView.myCard))
            {
                cardView.myCard.myBoard.ProcessMovePayload(MovePayload.CardTap(cardView.myCard));
                return;
            }

            if (isDragValid)
            {
                cardView.myCard.myBoard.ProcessMovePayload(MovePayload.EndDrag(cardView.myCard));
            }

            // Clears the flag so the next gesture starts fresh; the draw-pile branch returns
            // before this point with the flag already false.
            isDragValid = false;
        }
    }
}
