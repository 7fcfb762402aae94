/*
 * Holds hint rules. Each rule looks at a source pile and a target pile and returns a Hint for an
 * allowed, useful move, or null. A rule keeps the board only so it can ask the board's cardRules
 * whether a move is legal. Cards whose view is in transit are skipped, so hints never point at a
 * moving card. HintStrategy runs these rules over pile pairs in a fixed order and takes the first
 * result that is not null.
 */
namespace HintPowerUp
{
    public class HintCondition
    {
        /// <summary>
        /// Suggests moving a pile's last card to a foundation pile. The card must be interactable
        /// and not in transit. It uses the CanAddCards overload that also receives the source pile.
        /// </summary>
        public class CardsToFoundation : IPileFoundationCondition
        {
            public CardsToFoundation(AlraVex.SolitaireBoardModel board)
            {
                this.board = board;
            }

            public AlraVex.SolitaireBoardModel board { get; private set; }

            public Hint Evaluate(AlraVex.CardPileModel firstPile, AlraVex.CardPileModel foundationPile)
            {
                AlraVex.Card card = firstPile.GetLastCard();

                if (card == null || !card.IsInteractable || card.hasViewInTransit)
                {
                    return null;
                }

                bool canAdd = board.cardRules.CanAddCards(card, foundationPile, firstPile);
                if (canAdd)
                {
                    return Hint.GetCardHint(card, firstPile, foundationPile);
                }

                return null;
            }
        }

        public class UnlockCardOrEmptySpace : IPilePileCondition
        {
            public UnlockCardOrEmptySpace(AlraVex.SolitaireBoardModel board)
            {
                this.board = board;
            }

            public AlraVex.SolitaireBoardModel board { get; private set; }

            /// <summary>
            /// Suggests moving a pile's first visible card, with the cards on it, to another
            /// tableau pile. A target with no visible card is rejected before the rules are asked.
            /// </summary>
            public Hint Evaluate(AlraVex.CardPileModel firstPile, AlraVex.CardPileModel secondPile)
            {
                AlraVex.Card visibleFirstPileCard = firstPile.GetFirstVisibleCard();
                AlraVex.Card visibleSecondPileCard = secondPile.GetFirstVisibleCard();

                if (visibleFirstPileCard == null || visibleFirstPileCard.hasViewInTransit || !visibleFirstPileCard.IsInteractable)
                {
                    return null;
                }

                // No card can be moved to the empty spot in the second pile
                if (visibleSecondPileCard == null)
                {
                    return null;
                }

                bool canStackCardsToSecondPile = board.cardRules.CanAddCards(visibleFirstPileCard, secondPile);
                if (!canStackCardsToSecondPile)
                {
                    return null;
                }
                
                AlraVex.Card cardBelowVisibleCard = firstPile.GetCardBelow(visibleFirstPileCard);

                // The hint fires in two cases. In the first, the moved card has no card below it
                // and the target holds cards. In the second, the card is not a king and the card
                // below it is not interactable. Example: an allowed 9 resting on a
                // non-interactable card passes the second test.
                bool justOneVisibleCardWithEmptySpotInSecondPile = (cardBelowVisibleCard == null) && (secondPile.GetCardsCount() > 0);
                // Kings are left out of the second test; MoveKingFromPile covers a king lying on a
                // face-down card.
                bool emptyFirstPileSpotCantBeFilled =  (visibleFirstPileCard.Value != AlraVex.CardValue.KING) && (cardBelowVisibleCard != null) && (!cardBelowVisibleCard.IsInteractable);

                if (justOneVisibleCardWithEmptySpotInSecondPile || emptyFirstPileSpotCantBeFilled)
                {
                    return Hint.GetCardHint(visibleFirstPileCard, firstPile, secondPile);
                }

                return null;
            }

            public override string ToString()
            {
                return "UnlockCardOrEmptySpace";
            }
        }

        public class MoveKingFromPile : IPilePileCondition
        {
            public MoveKingFromPile(AlraVex.SolitaireBoardModel board)
            {
                this.board = board;
            }

            public AlraVex.SolitaireBoardModel board { get; private set; }

            /// <summary>
            /// Suggests moving a king that is a pile's first visible card when a face-down card
            /// lies directly under it. Unlike UnlockCardOrEmptySpace, it does not check whether the
            /// king is interactable.
            /// </summary>
            public Hint Evaluate(AlraVex.CardPileModel firstPile, AlraVex.CardPileModel secondPile)
            {
                AlraVex.Card visibleFirstPileCard = firstPile.GetFirstVisibleCard();

                if (visibleFirstPileCard == null || visibleFirstPileCard.hasViewInTransit)
                {
                    return null;
                }

                bool canStackCards = board.cardRules.CanAddCards(visibleFirstPileCard, secondPile);
                if (!canStackCards)
                {
                    return null;
                }

                AlraVex.Card cardBelowVisibleCard = firstPile.GetCardBelow(visibleFirstPileCard);

                bool shouldMoveKing = (visibleFirstPileCard.Value == AlraVex.CardValue.KING) && (cardBelowVisibleCard != null) && cardBelowVisibleCard.IsFaceDown();

                if (shouldMoveKing)
                {
                    return Hint.GetCardHint(visibleFirstPileCard, firstPile, secondPile);
                }

                return null;
            }

            public override string ToString()
            {
                return "MoveKingFromPile";
            }
        }

        public class MoveKingFromDiscard : IDiscardPileCondition
        {
            public MoveKingFromDiscard(AlraVex.SolitaireBoardModel board)
            {
                this.board = board;
            }

            public AlraVex.SolitaireBoardModel board { get; private set; }

            /// <summary>
            /// Suggests playing a king from the top of the discard pile onto a tableau pile that
            /// the rules accept.
            /// </summary>
            public Hint Evaluate(AlraVex.CardPileModel discardPile, AlraVex.CardPileModel secondPile)
            {
                AlraVex.Card lastCardInDiscard = discardPile.GetLastCard();

                if (lastCardInDiscard == null || lastCardInDiscard.hasViewInTransit)
                {
                    return null;
                }

                bool canStackCards = board.cardRules.CanAddCards(lastCardInDiscard, secondPile);
                if (!canStackCards)
                {
                    return null;
                }

                bool isLastCardKing = (lastCardInDiscard.Value == AlraVex.CardValue.KING);
                if (isLastCardKing)
                {
                    return Hint.GetCardHint(lastCardInDiscard, discardPile, secondPile);
                }

                return null;
            }

            public override string ToString()
            {
                return "MoveKingFromDiscard";
            }
        }

        public class MoveCardFromDiscard : IDiscardPileCondition
        {
            public MoveCardFromDiscard(AlraVex.SolitaireBoardModel board)
            {
                this.board = board;
            }

            public AlraVex.SolitaireBoardModel board { get; private set; }

            /// <summary>
            /// Suggests playing the top discard card onto a tableau pile only when that pile's last
            /// card is face up. An empty target, or one ending in a face-down card, gives null, so
            /// a king going to an empty pile is left to MoveKingFromDiscard.
            /// </summary>
            public Hint Evaluate(AlraVex.CardPileModel discardPile, AlraVex.CardPileModel secondPile)
            {
                AlraVex.Card lastCardInDiscard = discardPile.GetLastCard();

                if (lastCardInDiscard == null || lastCardInDiscard.hasViewInTransit)
                {
                    return null;
                }

                bool canStackCards = board.cardRules.CanAddCards(lastCardInDiscard, secondPile);
                if (!canStackCards)
                {
                    return null;
                }

                bool isLastCardFaceUp = (secondPile.GetLastCard() != null) && secondPile.GetLastCard().IsFaceUp();
                if (isLastCardFaceUp)
                {
                    return Hint.GetCardHint(lastCardInDiscard, discardPile, secondPile);
                }

                return null;
            }

            public override string ToString()
            {
                return "MoveCardFromDiscard";
            }
        }
    }
}
