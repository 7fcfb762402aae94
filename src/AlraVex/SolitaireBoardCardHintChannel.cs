/*
 * Board-bus events that ask the hint display to add or remove a hint on a pile. Each request is a
 * nested subclass, so listeners subscribe by type. The fields carry the hint, the pile it is keyed
 * by and, when adding, the transform it is shown on.
 */
namespace AlraVex
{
    using Jalbelio.Events;
    using UnityEngine;

    public class SolitaireBoardCardHintChannel : GameEvent
    {
        public class AddCardHint : SolitaireBoardCardHintChannel
        {
            public CardHint cardHint;
            public Transform target;
            public CardPileModel pile;

            public AddCardHint(CardHint cardHint, Transform target, CardPileModel pile)
            {
                this.cardHint = cardHint;
                this.target = target;
                this.pile = pile;

            }
        }

        public class RemoveCardHint : SolitaireBoardCardHintChannel
        {
            public CardHint cardHint;
            public CardPileModel pile;

            public RemoveCardHint(CardHint cardHint, CardPileModel pile)
            {
                this.cardHint = cardHint;
                this.pile = pile;

            }
        }
    }
}
