/*
 * Keeps the set of cards not yet on any foundation, so that each card's foundation bonus is
 * granted once. CalculateMissingCards must run before the other methods, since cardsLeft starts
 * null and they all read it; GetOneTimeBonusFor then shrinks the set as cards score.
 */
using Jalbelio.Events;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.BoardV2.Score
{
    public class PlayerScoreBonusCardsBoardV2 : SolitaireBoardComponent
    {
        protected List<Card> cardsLeft = null;

        public PlayerScoreBonusCardsBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {

        }

        public void CalculateMissingCards()
        {
            // Copies all board cards, then strips those already on foundations; for example, 52
            // cards with 4 already up leaves 48.
            cardsLeft = new List<Card>(myBoard.boardController.boardState.GetAllCards());
            List<Pile> foundations = myBoard.boardController.boardState.GetFoundations();

            foreach (Pile p in foundations)
            {
                foreach (Card c in p.cards)
                {
                    cardsLeft.Remove(c);
                }
            }
        }

        public bool WasCardSendToFoundation(Card card)
        {
            if (card == null)
            {
                return false;
            }

            foreach (Card c in cardsLeft)
            {
                // Matches by suit and value rather than by reference, so any equal card still left
                // counts as not sent.
                if (c.AsPlayingCard.suit == card.AsPlayingCard.suit && c.AsPlayingCard.value == card.AsPlayingCard.value)
                {
                    return false;
                }
            }

            return true;
        }

        public bool GetOneTimeBonusFor(Card cardSentToFoundation)
        {
            // Grants once: the first call for a card still in the set removes it and returns true,
            // and later calls for that card return false.
            if (cardsLeft.Contains(cardSentToFoundation) == true)
            {
                cardsLeft.Remove(cardSentToFoundation);
                return true;
            }
            return false;
        }

        public int GetRemainingCardsCount()
        {
            return cardsLeft.Count;
        }

        protected override void CustomRelease()
        {
            if (cardsLeft != null)
            {
                cardsLeft.Clear();
            }
        }
    }
}
