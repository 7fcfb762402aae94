/*
 * After a deck reset, this hint strategy gives the player extra moves by pulling two cards out of
 * play into the draw pile. The first is the last visible card with the lowest value among tableau
 * piles showing at least two face-up cards. The second is the top foundation card with the highest
 * value. Each chosen card is turned face down and made non-interactable before the controller
 * moves it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Firebase.Analytics;
using System.Linq;

namespace AlraVex
{
    public class PlayerAutoHintStrategyExtraMoves : PlayerAutoHintStrategy
    {
        public PlayerAutoHintStrategyExtraMoves(IPlayerAutoController playerAutoController, HintPowerUp.HintStrategy hintStrategy, PlayerAutoHintStrategyOptions options) : base(playerAutoController, hintStrategy, options) { }

        /// <summary>
        /// The base strategy calls this hook after it resets the deck; here it only runs the puzzle
        /// moves.
        /// </summary>
        protected override void DoExtraActionsAfterDeckReset()
        {
            DoPuzzleMoves_V1();
        }


        private void DoPuzzleMoves_V1()
        {
            SolitaireBoardModel board = playerAutoController.GetPlayer().gameData.board;

            // Instant move to draw pile the lowest tableau card.
            CardPileModel tableauSourcePile = null;
            Card lowestCard = null;

            foreach (CardPileModel pileTableau in board.pilesTableau)
            {
                List<Card> listOfVisibleCards = pileTableau.GetListOfVisibleCards();

                // Because a pile needs two or more visible cards to qualify, taking its last card
                // always leaves at least one face-up card behind.
                if (listOfVisibleCards == null || listOfVisibleCards.Count < 2)
                {
                    // Skip empty or piles where visible cards are one.
                    continue;
                }

                Card lastCard = listOfVisibleCards[listOfVisibleCards.Count - 1];

                // Strict less-than keeps the earliest pile on ties in value.
                if (lowestCard == null || lastCard.Value < lowestCard.Value)
                {
                    lowestCard = lastCard;
                }
            }

            if (lowestCard != null)
            {
                lowestCard.TurnFaceDown();
                lowestCard.IsInteractable = false;
                // The card's pile is looked up before MoveCards so the source is known while the
                // card still sits there.
                tableauSourcePile = board.cardModelToPileModel[lowestCard];
                playerAutoController.MoveCards(0, new List<Card>() { lowestCard }, tableauSourcePile, board.pileDraw, null);
            }

            // Instant move to draw pile the highest foundation card.
            Card highestFoundationCard = null;
            // A missing or empty suit order throws here, after the tableau move has already been
            // made.
            if (board.leftToRightFoundationSuitOrder == null || board.leftToRightFoundationSuitOrder.Length == 0)
            {
                throw new UnityException("Unknown suite order for foundation, assign this on GameModal prefab or in SolitaireBoardModel constructor!");
            }
            foreach (CardSuit foundationSuit in board.leftToRightFoundationSuitOrder)
            {
                CardPileModel pile = board.pileFoundations[foundationSuit];

                if (pile.GetCardsCount() == 0)
                {
                    // Skip empty foundations
                    continue;
                }

                Card lastCard = pile.GetLastCard();

                // Strict greater-than keeps the first suit in left-to-right order on ties.
                if (highestFoundationCard == null || lastCard.Value > highestFoundationCard.Value)
                {
                    highestFoundationCard = lastCard;
                }
            }

            if (highestFoundationCard != null)
            {
                highestFoundationCard.TurnFaceDown();
                highestFoundationCard.IsInteractable = false;
                // Integer division already floors the value: a draw pile of 7 cards gives 3.
                int drawPileFlips = Mathf.FloorToInt(board.pileDraw.GetCardsCount() / 2);
                tableauSourcePile = board.cardModelToPileModel[highestFoundationCard];
                playerAutoController.MoveCards(drawPileFlips, new List<Card>() { highestFoundationCard }, tableauSourcePile, board.pileDraw, null);
            }
        }
    }
}
