/*
 * Contract for a pile view that lays out its card views, resets, and reports the next card's local
 * position.
 */
using UnityEngine;

namespace AlraVex
{
    public interface ICardPileViewBehaviour
    {
        void ArrangeCardViews();

        void Reset();

        Vector3 GetNextVisibleCardLocalPosition(int movingPileCardCount);
    }
}
