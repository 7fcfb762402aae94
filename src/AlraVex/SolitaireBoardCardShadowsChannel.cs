/*
 * Board-bus events for card shadows. AddShadow carries the card as the shadow's key, the bounds
 * that set the shadow's starting center and size, and the transform the shadow then follows.
 * RemoveShadow names only the card.
 */
namespace AlraVex
{
    using Jalbelio.Events;
    using UnityEngine;

    public class SolitaireBoardCardShadowsChannel : GameEvent
    {
        public class AddShadow : SolitaireBoardCardShadowsChannel
        {
            public Bounds shadowBounds;
            public Card card;
            public Transform target;

            public AddShadow(Card card, Bounds bounds, Transform target)
            {
                this.shadowBounds = bounds;
                this.card = card;
                this.target = target;
            }
        }

        public class RemoveShadow : SolitaireBoardCardShadowsChannel
        {
            public Card card;

            public RemoveShadow(Card card)
            {
                this.card = card;
            }
        }
    }
}
