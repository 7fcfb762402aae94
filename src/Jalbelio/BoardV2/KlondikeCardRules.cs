/*
 * Klondike legality checks used through ICardRules: CanAddCards decides whether a run of cards may
 * land on a pile, and CanMoveCard decides whether a card may be picked up from its pile.
 * Foundations build up by one in a single suit starting from Ace. Tableau piles build down in
 * alternating colours starting from King. The discard pile accepts only single cards from the draw
 * pile. The one-way variant keeps every placement rule but never lets a card leave a foundation.
 */
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public class KlondikeCardRules : ICardRules
    {
        public KlondikeCardRules() { }

        /// <summary>
        /// Null or empty input is never legal. Only cards[0] is checked against the target; the
        /// order of the rest of the run is not checked here.
        /// </summary>
        public virtual bool CanAddCards(List<Card> cards, Pile fromPile, Pile toPile)
        {
            if (cards == null || cards.Count == 0)
            {
                return false;
            }

            if (toPile.type == Pile.Type.Foundation)
            {
                if (cards.Count != 1)
                {
                    return false;
                }

                // The cast assumes every pile of type Foundation is a Pile.Foundation. The cards
                // must be exact PlayingCards, because AsPlayingCard is used without null checks.
                Pile.Foundation cast = toPile as Pile.Foundation;
                if (cast.suit != cards[0].AsPlayingCard.suit)
                {
                    return false;
                }

                if (toPile.Count == 0)
                {
                    return cards[0].AsPlayingCard.value == PlayingCard.Value.Ace;
                }

                // Values compare as enum numbers, so the enum must list values in rank order; for
                // example, a Three fits on a Two.
                return CanPlaceCardOverCardInFoundation(cards[0], toPile.GetLastCard().AsPlayingCard);
            }
            else if (toPile.type == Pile.Type.DeckDiscard)
            {
                if (cards.Count != 1)
                {
                    return false;
                }

                // One card at a time, and only straight from the draw pile.
                return fromPile.type == Pile.Type.DeckDraw;
            }
            else
            {
                // Covers tableau piles and any other pile type: a face-down lead card is refused,
                // an empty pile takes only a King, and otherwise the alternating-colour rule
                // applies.
                if (cards[0].face == Card.Face.Down)
                {
                    return false;
                }

                if (toPile.Count == 0)
                {
                    return cards[0].AsPlayingCard.value == PlayingCard.Value.King;
                }

                return CanPlaceCardOverCard(cards[0], toPile.GetLastCard());
            }
        }

        /// <summary>
        /// A card that is not in the pile can never move. The draw pile lets only its last card go,
        /// whatever its face or interactable state. Discard and foundation piles also require that
        /// last card to be face up and interactable. Elsewhere any face-up interactable card can be
        /// lifted, which allows moving a run from the middle of a tableau pile.
        /// </summary>
        public virtual bool CanMoveCard(Card card, Pile fromPile)
        {
            if (fromPile.HasCard(card) == false)
            {
                return false;
            }

            if (fromPile.type == Pile.Type.DeckDraw)
            {
                return fromPile.GetCardIndex(card) == fromPile.Count - 1;
            }
            else if (fromPile.type == Pile.Type.DeckDiscard || fromPile.type == Pile.Type.Foundation)
            {
                return fromPile.GetCardIndex(card) == fromPile.Count - 1
                    && card.face == Card.Face.Up
                    && card.interactable == true;
            }

            return card.face == Card.Face.Up && card.interactable == true;
        }

        private bool CanPlaceCardOverCardInFoundation(Card cardToPlace, Card cardToPlaceOver)
        {
            return cardToPlace.AsPlayingCard.value == (cardToPlaceOver.AsPlayingCard.value + 1);
        }

        /// <summary>
        /// For example, a red Six on a black Seven passes, while a black Six on a black Seven or a
        /// red Five on a black Seven fails.
        /// </summary>
        public virtual bool CanPlaceCardOverCard(Card cardToPlace, Card cardToPlaceOver)
        {
            bool alternatingSuit = IsAlternatingSuit(cardToPlace.AsPlayingCard.suit, cardToPlaceOver.AsPlayingCard.suit);
            bool valueBelow = cardToPlace.AsPlayingCard.value == (cardToPlaceOver.AsPlayingCard.value - 1);
            return alternatingSuit && valueBelow;
        }

        /// <summary>
        /// Club and Spade form one colour group and every other suit forms the other, so any
        /// non-black a requires a black b.
        /// </summary>
        public bool IsAlternatingSuit(PlayingCard.Suit a, PlayingCard.Suit b)
        {
            if (a == PlayingCard.Suit.Club || a == PlayingCard.Suit.Spade)
            {
                return b == PlayingCard.Suit.Diamond || b == PlayingCard.Suit.Heart;
            }
            else
            {
                return b == PlayingCard.Suit.Club || b == PlayingCard.Suit.Spade;
            }
        }
    }

    /// <summary>
    /// Same as KlondikeCardRules, except that no card may ever be taken back from a foundation.
    /// </summary>
    public class KlondikeCardRulesOneWayFoundations : KlondikeCardRules
    {
        public KlondikeCardRulesOneWayFoundations() { }

        public override bool CanMoveCard(Card card, Pile fromPile)
        {
            if (fromPile.HasCard(card) == false)
            {
                return false;
            }

            if (fromPile.type == Pile.Type.DeckDraw)
            {
                return fromPile.GetCardIndex(card) == fromPile.Count - 1;
            }
            else if (fromPile.type == Pile.Type.DeckDiscard)
            {
                return fromPile.GetCardIndex(card) == fromPile.Count - 1
                    && card.face == Card.Face.Up
                    && card.interactable == true;
            }
            else if (fromPile.type == Pile.Type.Foundation)
            {
                // Foundation cards are locked once placed.
                return false;
            }

            return card.face == Card.Face.Up && card.interactable == true;
        }
    }
}
