/*
 * Contract for the move rules of a card game. It answers whether cards may be added to a pile or
 * taken from one, whether a move should reset history, and what hint a card gives.
 * UpdateCardsInteractableProperty defaults its move source to player input.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex
{
    public interface ICardRules
    {
        /// <summary>
        /// In this list overload the destination comes before the source, the opposite of
        /// Jalbelio.BoardV2.ICardRules.CanAddCards.
        /// </summary>
        bool CanAddCards(List<Card> toAddCards, CardPileModel toPileModel, CardPileModel fromPileModel);

        /// <summary>
        /// This overload has no source pile, for checks that do not pass where the card comes from.
        /// </summary>
        bool CanAddCards(Card card, CardPileModel toPileModel);

        bool CanAddCards(Card card, CardPileModel toPileModel, CardPileModel fromPileModel);

        bool CardCanBeMovedFrom(Card card, CardPileModel fromPileModel);

        bool MoveShouldResetHistory(BoardChannel.MoveCardsFromPileToPile moveEvent);

        void UpdateCardsInteractableProperty(CardPileModel pile,
            BoardChannel.MoveCardSource moveSource = BoardChannel.MoveCardSource.PLAYER_INPUT);
        
        CardHint GetCardHintForCard(Card card, CardPileModel fromPileModel);
    }
}
