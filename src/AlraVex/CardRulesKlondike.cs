/*
 * Applies Klondike rules to cards and piles. It decides whether cards may be added to a pile,
 * whether a card may be picked up, which cards in a pile can be interacted with, and which card to
 * offer as a hint. Multi-card checks come down to CanAddCard on the first card, which dispatches
 * by target pile type to the foundation check or the tableau check. Tableau stacking needs
 * alternating colours and values that descend by one. moveCardsFromFoundation controls whether
 * foundation cards may leave, and it also affects interactability and history resets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex {

    public class CardRulesKlondike : Jalbelio.Base.BelriLin, ICardRules {

        protected bool moveCardsFromFoundation;

        public CardRulesKlondike(bool moveCardsFromFoundation = false) {
            this.moveCardsFromFoundation = moveCardsFromFoundation;
        }
        #region public

        public virtual bool CanAddCards (Card card, CardPileModel toPileModel) {
            return CanAddCard(card, toPileModel, null);
        }

        public virtual bool CanAddCards (Card card, CardPileModel toPileModel, CardPileModel fromPileModel) {
            return CanAddCard(card, toPileModel, fromPileModel);
        }

        /// <summary>
        /// Blocked cards are rejected unless they come from the draw deck or from no known pile.
        /// Foundations and the discard pile accept only one card. Only the first card is checked
        /// against the target because the others travel on top of it.
        /// </summary>
        public virtual bool CanAddCards (List<Card> toAddCards, CardPileModel toPileModel, CardPileModel fromPileModel) {
            if (toAddCards == null || toAddCards.Count == 0) {
                Debug.LogError("CanAddCards but no cards provided");
                return false;
            }
            if (AreBlockedCards(toAddCards) && fromPileModel != null && fromPileModel.pileType != CardPileType.Deck_Draw) {
                return false;
            }
            if (toPileModel.pileType == CardPileType.Foundation || toPileModel.pileType == CardPileType.Deck_Discard) {
                if (toAddCards.Count > 1) {
                    return false;
                }
            }

            return CanAddCard(toAddCards[0], toPileModel, fromPileModel);
        }

        /// <summary>
        /// From a foundation the hint is one value higher in the same suit, with a king staying a
        /// king. Otherwise it is one value lower in an opposite-colour suit: 7♣ gives 6♥, and 5♠
        /// from a foundation gives 6♠. The ±1 steps rely on the CardValue integer values being
        /// consecutive.
        /// </summary>
        public virtual CardHint GetCardHintForCard (Card card, CardPileModel fromPileModel) {
            CardValue value = card.Value;
            CardSuit suit = card.Suit;

            int cardInt = Convert.ToInt32(card.Value);

            bool fromFoundation = fromPileModel != null ? 
                fromPileModel.pileType == CardPileType.Foundation ? true : false : false;

            if (fromFoundation) {
                value = card.Value == CardValue.KING ? CardValue.KING : (CardValue)(cardInt + 1);
            } else {
                value = (int)card.Value == 0 ? 0 : (CardValue)(cardInt - 1);
            }

            if (!fromFoundation) {
                switch (card.Suit) {
                    case CardSuit.CLUB:
                        suit = CardSuit.HEART;
                        break;
                    case CardSuit.SPADE:
                        suit = CardSuit.DIAMOND;
                        break;
                    case CardSuit.HEART:
                        suit = CardSuit.CLUB;
                        break;
                    case CardSuit.DIAMOND:
                        suit = CardSuit.SPADE;
                        break; 
                }
            }

            return new CardHint(suit, value) { fromFoundation = fromFoundation };
        }

        /// <summary>
        /// Checks run in order: the foundation lock, then face-down cards (allowed only on the draw
        /// deck), then the draw deck's last card, and finally the card's interactable flag.
        /// </summary>
        public virtual bool CardCanBeMovedFrom(Card card, CardPileModel fromPileModel) {
            if (!moveCardsFromFoundation && fromPileModel.pileType == CardPileType.Foundation) {
                return false;
            }
            if (card.IsFaceDown() && fromPileModel.pileType != CardPileType.Deck_Draw) {
                return false;
            }
            if (fromPileModel.pileType == CardPileType.Deck_Draw && fromPileModel.GetLastCard() == card) {
                return true;
            }
            return card.IsInteractable;
        }

        /// <summary>
        /// Magic moves, and moves out of a locked foundation, return true.
        /// </summary>
        public virtual bool MoveShouldResetHistory(BoardChannel.MoveCardsFromPileToPile moveEvent) {

            // if moving to tableau card gets flipped
            // if magic card then card gets flippped
            if (moveEvent.moveCardSource == BoardChannel.MoveCardSource.MAGIC ||
                moveEvent.moveCardSource == BoardChannel.MoveCardSource.FREE_MAGIC ||
                (!moveCardsFromFoundation && moveEvent.fromPile.pileType == CardPileType.Foundation)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every card is cleared first and then re-enabled. A moving pile enables all its cards,
        /// and the deck piles enable only their last card. A tableau pile, or an unlocked
        /// foundation, walks down from the last card while each card is face up and stacks on the
        /// one above it. Example: [K♠ down, 9♥, 8♣, 7♦] enables 7♦, 8♣ and 9♥ and stops at K♠. Any
        /// other pile type throws.
        /// </summary>
        public virtual void UpdateCardsInteractableProperty (CardPileModel pile, BoardChannel.MoveCardSource moveSource = BoardChannel.MoveCardSource.PLAYER_INPUT) {
            if (pile.pileType == CardPileType.Moving) {
                pile.SetInteractableToAll(true);
                return;
            }
            pile.SetInteractableToAll(false);
            if (!moveCardsFromFoundation && pile.pileType == CardPileType.Foundation) {
                return;
            }
            if (pile.pileType == CardPileType.Deck_Draw || pile.pileType == CardPileType.Deck_Discard) {
                if (pile.GetLastCard() != null) {
                    pile.SetInteractableToLast(1, true);
                }
            } else if (pile.pileType == CardPileType.Pile || (moveCardsFromFoundation && pile.pileType == CardPileType.Foundation)) {
                Card lastCard = pile.GetLastCard();
                if (lastCard != null) {
                    if (lastCard.IsFaceUp()) {
                        lastCard.IsInteractable = true;
                    }

                    Card belowCard;
                    for (int i = pile.cards.Count - 2; i >= 0; i--) {
                        belowCard = pile.cards[i];
                        // A card flagged for magic stays interactable and the walk continues past
                        // it, even when it does not stack.
                        if (belowCard.ignoreArrangeCardForMagicCard ||(belowCard.IsFaceUp() && CanCardsStack(belowCard, lastCard))) {
                            belowCard.IsInteractable = true;
                        } else {
                            break;
                        }
                        lastCard = belowCard;
                    }
                }
            } else {
                throw new UnityException("PileType not supported UpdateCardsInteractableProperty" + pile.pileType.ToString());
            }
        }
        #endregion

        #region protected
        /// <summary>
        /// An empty tableau pile accepts only a king, and a face-down top card accepts nothing.
        /// </summary>
        protected virtual bool CanAddCardToPile(Card toAdd, CardPileModel toPileModel) {
            if (toPileModel.GetLastCard() == null) {
                if (toAdd.Value == CardValue.KING) {
                    return true;
                }
                return false;
            }
            if (toPileModel.GetLastCard().IsFaceDown()) {
                return false;
            }
            if (CanCardsStack(toPileModel.GetLastCard(), toAdd)) {
                return true;
            }
            return false;
        }

        protected virtual bool CanAddCard(Card toAdd, CardPileModel toPileModel, CardPileModel fromPileModel) {
            // The discard pile is checked before interactability: it only accepts cards drawn from
            // the draw deck.
            if (toPileModel.pileType == CardPileType.Deck_Discard) {
                return fromPileModel != null && fromPileModel.pileType == CardPileType.Deck_Draw;
            }
            // A blocked card can still be added when it is flagged ignoreArrangeCardForMagicCard.
            if (!toAdd.IsInteractable && !toAdd.ignoreArrangeCardForMagicCard) {
                return false;
            } 
            if (toPileModel.pileType == CardPileType.Foundation) {
                return CanAddCardToFoundation(toAdd, toPileModel);
            }
            if (toPileModel.pileType == CardPileType.Pile) {
                return CanAddCardToPile(toAdd, toPileModel);
            }
            if (toPileModel.pileType == CardPileType.Deck_Draw) {
                return false;
            } 
            Debug.LogError("CanAddCard - type not implemented " + toPileModel.pileType);
            return false;
        }

        protected virtual bool CanAddCardToFoundation (Card toAdd, CardPileModel toPileModel) {
            if (toPileModel.pileType != CardPileType.Foundation) {
                return false;
            }
            // The target is cast to FoundationPileModel to read its suit. An empty foundation
            // accepts only an ace, and after that only the next value up.
            if ((toPileModel as FoundationPileModel).SuitType != toAdd.Suit) {
                return false;
            }
            if (toPileModel.GetLastCard() == null) {
                return toAdd.Value == CardValue.ACE;
            }
            return (int)toPileModel.GetLastCard().Value == (int)toAdd.Value - 1;
        }

        /// <summary>
        /// True when one suit is black (club or spade) and the other is red (diamond or heart).
        /// </summary>
        protected virtual bool CheckSuitOnPile(CardSuit suit1, CardSuit suit2) {
            if (suit1 == CardSuit.CLUB || suit1 == CardSuit.SPADE) {
                if (suit2 == CardSuit.DIAMOND || suit2 == CardSuit.HEART) {
                    return true;
                }
            }
            if (suit2 == CardSuit.CLUB || suit2 == CardSuit.SPADE) {
                if (suit1 == CardSuit.DIAMOND || suit1 == CardSuit.HEART) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The card below must be of the other colour and exactly one value higher, as with 8♣
        /// above 7♦.
        /// </summary>
        protected virtual bool CanCardsStack (Card topCard, Card bottomNewCard) {
            if (!CheckSuitOnPile(topCard.Suit, bottomNewCard.Suit)) {
                return false;
            }
            return (int)topCard.Value == (int)bottomNewCard.Value + 1;
        }

        protected virtual bool AreBlockedCards(List<Card> cards) {
            foreach (Card c in cards) {
                if (!c.IsInteractable) {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
