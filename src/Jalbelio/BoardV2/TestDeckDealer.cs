/*
 * Builds a fixed, hand-picked layout instead of the standard deal. It takes specific cards from
 * the initial pile, turns them face up and deals them as runs to tableau piles 0, 2 and 4, then
 * sends the rest to the draw pile. RunTest then taps two of the dealt cards one after another
 * through the board.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Jalbelio.BoardV2
{
    public class TestDeckDealer : SolitaireBoardComponent
    {
        public TestDeckDealer(SolitaireBoardModel boardModel) : base(boardModel) { }

        public void DealCards()
        {
            DealCardsToPiles();
            DealCardsToDeck();
        }

        private void DealCardsToPiles()
        {
            BoardState boardState = myBoard.boardController.boardState;
            List<Pile> tableauPiles = boardState.GetTableauPiles();
            Pile initialPile = boardState.GetPile(Pile.Type.Initial, 0);

            // The same list object is reused for each pile and cleared between deals.
            List<Card> cardToDeal = new List<Card>();
            // Pile 0 gets a Nine, Eight, Seven run in alternating colours and pile 2 a Six, Five,
            // Four run, so by the Klondike rules the red Six could go on the black Seven.
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Club, PlayingCard.Value.Nine));
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Diamond, PlayingCard.Value.Eight));
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Club, PlayingCard.Value.Seven));
            // Faces are set directly before dealing so the cards arrive face up.
            TurnFaceUp(cardToDeal);
            myBoard.ProcessMovePayload(MovePayload.CardDeal(cardToDeal, initialPile, tableauPiles[0]));

            cardToDeal.Clear();
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Diamond, PlayingCard.Value.Six));
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Club, PlayingCard.Value.Five));
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Diamond, PlayingCard.Value.Four));
            TurnFaceUp(cardToDeal);
            myBoard.ProcessMovePayload(MovePayload.CardDeal(cardToDeal, initialPile, tableauPiles[2]));

            cardToDeal.Clear();
            cardToDeal.Add(GetCardFromInitialPile(initialPile, PlayingCard.Suit.Diamond, PlayingCard.Value.Ten));
            TurnFaceUp(cardToDeal);
            // Indexing up to 4 requires at least five tableau piles.
            myBoard.ProcessMovePayload(MovePayload.CardDeal(cardToDeal, initialPile, tableauPiles[4]));
        }

        private void DealCardsToDeck()
        {
            BoardState boardState = myBoard.boardController.boardState;
            Pile initialPile = boardState.GetPile(Pile.Type.Initial, 0);
            Pile deckPile = boardState.GetPile(Pile.Type.DeckDraw, 0);
            // Everything not hand-picked goes to the draw pile, as a copied range.
            List<Card> cardsToDeal = initialPile.cards.GetRange(0, initialPile.cards.Count);
            myBoard.ProcessMovePayload(MovePayload.CardDeal(cardsToDeal, initialPile, deckPile));
        }

        /// <summary>
        /// Linear search by suit and value; returns null when no such card remains in the pile.
        /// </summary>
        private Card GetCardFromInitialPile(Pile initialPile, PlayingCard.Suit suit, PlayingCard.Value value)
        {
            foreach(Card card in initialPile.cards)
            {
                if(card.AsPlayingCard.suit == suit && card.AsPlayingCard.value == value)
                {
                    return card;
                }
            }

            return null;
        }

        private void TurnFaceUp(List<Card> cards)
        {
            foreach(Card card in cards)
            {
                card.face = Card.Face.Up;
            }
        }

        /// <summary>
        /// Reads the first card in list order of piles 2 and 0 at call time, so it depends on
        /// DealCards having run.
        /// </summary>
        public void RunTest()
        {
            BoardState boardState = myBoard.boardController.boardState;
            List<Pile> tableauPiles = boardState.GetTableauPiles();
            Card firstCardTap = tableauPiles[2].cards[0];
            Card secondCardTap = tableauPiles[0].cards[0];

            // The two taps are separate callbacks in a DOTween sequence, 0.1 s apart, rather than
            // in the same frame.
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => {
                myBoard.ProcessMovePayload(MovePayload.CardTap(firstCardTap));
            });
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() => {
                myBoard.ProcessMovePayload(MovePayload.CardTap(secondCardTap));
            });
            sequence.Play();
        }

        protected override void CustomRelease()
        {
        }
    }
}
