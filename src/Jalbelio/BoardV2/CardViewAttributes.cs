/*
 * Inspector-configured sprite and colour table for drawing playing cards. Card views ask it for a
 * background sprite chosen by face, value and suit, for a sprite matching a value, and for a
 * colour chosen by suit.
 */
using System;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    [System.Serializable]
    public class CardViewAttributes : MonoBehaviour
    {
        /// <summary>
        /// Count of Suit names, used to size the per-suit arrays so that each holds one entry per
        /// suit.
        /// </summary>
        static readonly int numSuits = Enum.GetNames(typeof(PlayingCard.Suit)).Length;
        
        [System.Serializable]
        public class CardViewSuit
        {
            public PlayingCard.Suit cardSuit;
            public Sprite cardSprite;
        }

        [System.Serializable]
        public class CardViewValue
        {
            public PlayingCard.Value cardValue;
            public Sprite cardValueSprite;
        }

        public Sprite cardBack;
        public Color redColor;
        public Color blackColor;

        public CardViewValue[] cardViewValues;
        /// <summary>
        /// These arrays are indexed by (int)suit, not searched by cardSuit, so their entries must
        /// follow the order of the Suit enum.
        /// </summary>
        public CardViewSuit[] cardViewSuitRegular = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitJack = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitQueen = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitKing = new CardViewSuit[numSuits];

        /// <summary>
        /// Assumes c is exactly a PlayingCard. A face-down card always shows cardBack; face-up
        /// Jacks, Queens and Kings get their own per-suit art; every other value uses the regular
        /// per-suit sprite.
        /// </summary>
        public Sprite GetBackgroundSprite(Card c)
        {
            PlayingCard card = c.AsPlayingCard;
            if(card.face == Card.Face.Down) { return cardBack; }

            if(card.value == PlayingCard.Value.Jack) { return cardViewSuitJack[(int)card.suit].cardSprite; }
            else if (card.value == PlayingCard.Value.Queen) { return cardViewSuitQueen[(int)card.suit].cardSprite; }
            else if (card.value == PlayingCard.Value.King) { return cardViewSuitKing[(int)card.suit].cardSprite; }
            else { return cardViewSuitRegular[(int)card.suit].cardSprite; }
        }

        /// <summary>
        /// Linear search for the first entry with this value. With no table or no match it returns
        /// cardBack instead of null.
        /// </summary>
        public Sprite GetValueSprite(PlayingCard.Value cardValue)
        {
            if(cardViewValues == null || cardViewValues.Length == 0) { return cardBack; }

            for(int i = 0; i < cardViewValues.Length; i++)
            {
                if (cardViewValues[i].cardValue == cardValue)
                {
                    return cardViewValues[i].cardValueSprite;
                }
            }

            return cardBack;
        }

        /// <summary>
        /// Diamonds and Hearts are red; every other suit, such as Club or Spade, is black.
        /// </summary>
        public Color GetCardColor(PlayingCard card)
        {
            if (card.suit == PlayingCard.Suit.Diamond || card.suit == PlayingCard.Suit.Heart)
            {
                return redColor;
            }
            else
            {
                return blackColor;
            }
        }
    }
}
