/*
 * Factory methods that build hint payloads, one per hint type, by taking instances from
 * MovePayload's object pool. Each one sets the HintType and marks the source as Hint. AutoHint and
 * HintManager use that source to skip hint payloads in their move callbacks. The card and draw
 * factories also fill in the single card and its source and destination piles.
 */
using System.Collections.Generic;

namespace Jalbelio.BoardV2.Hint
{
    public class Hint : MovePayload
    {
        public HintPowerUp.HintType type;

        public static Hint CardHint(Card card, Pile source, Pile destination)
        {
            Hint h = MovePayload.ObjectPool.Get<Hint>();
            h.type = HintPowerUp.HintType.CardMove;
            h.cards = new List<Card> {card};
            h.source = source;
            h.destination = destination;
            // CardHint and DrawHint differ only in type. Both are processed as a tap on one card.
            h.moveCardType = Type.CardTap;
            h.moveCardSource = Source.Hint;

            return h;
        }

        public static Hint MagicHint()
        {
            Hint h = MovePayload.ObjectPool.Get<Hint>();
            h.type = HintPowerUp.HintType.Magic;
            h.moveCardType = Type.Magic;
            h.moveCardSource = Source.Hint;

            return h;
        }

        public static Hint ReshuffleHint()
        {
            Hint h = MovePayload.ObjectPool.Get<Hint>();
            h.type = HintPowerUp.HintType.Reshuffle;
            h.moveCardSource = Source.Hint;

            return h;
        }

        public static Hint DrawHint(Card card, Pile source, Pile destination)
        {
            Hint h = MovePayload.ObjectPool.Get<Hint>();
            h.type = HintPowerUp.HintType.DrawCard;
            h.cards = new List<Card> {card};
            h.source = source;
            h.destination = destination;
            h.moveCardType = Type.CardTap;
            h.moveCardSource = Source.Hint;

            return h;
        }

        public static Hint DeckResetHint()
        {
            Hint h = MovePayload.ObjectPool.Get<Hint>();
            h.type = HintPowerUp.HintType.ResetDeck;
            h.moveCardSource = Source.Hint;
            h.moveCardType = Type.DrawDeckReset;

            return h;
        }
    }
}
