/*
 * Holds the art for legacy board cards: a back sprite, red and black text colours, and four
 * per-suit sprite arrays. GetResourceSprite returns the back for a face-down card. Otherwise it
 * picks the jack, queen or king array, or the regular array for every other value including aces,
 * and indexes it by the card's suit number. CopyValuesFrom copies all of this from another
 * instance.
 */
using System;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// The art of a legacy board card: the back, the face art of each suit (regular, jack, queen,
    /// king) and the text colours. Each suit array is indexed by (int)suit, in CardSuit order.
    /// </summary>
    [System.Serializable]
    public class CardViewAttributes : MonoBehaviour
    {
        /// <summary>
        /// Counting the CardSuit names sizes each suit array to one slot per suit.
        /// </summary>
        static readonly int numSuits = Enum.GetNames(typeof(CardSuit)).Length;

        [System.Serializable]
        public class CardViewSuit
        {
            public CardSuit cardSuit;
            public Sprite cardSprite;
        }

        public Sprite cardBack;
        public Color redColor;
        public Color blackColor;

        public CardViewSuit[] cardViewSuitRegular = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitJack = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitQueen = new CardViewSuit[numSuits];
        public CardViewSuit[] cardViewSuitKing = new CardViewSuit[numSuits];

        public virtual void CopyValuesFrom(CardViewAttributes fromObj)
        {
            if (fromObj == null)
            {
                return;
            }
            cardBack = fromObj.cardBack;
            // CopyTo fills the existing arrays from index 0 and copies the CardViewSuit
            // references, so both instances share the same entries. A source array longer than the
            // target throws.
            fromObj.cardViewSuitRegular.CopyTo(cardViewSuitRegular, 0);
            fromObj.cardViewSuitJack.CopyTo(cardViewSuitJack, 0);
            fromObj.cardViewSuitQueen.CopyTo(cardViewSuitQueen, 0);
            fromObj.cardViewSuitKing.CopyTo(cardViewSuitKing, 0);
            redColor = fromObj.redColor;
            blackColor = fromObj.blackColor;
        }

        public Sprite GetResourceSprite(Card card)
        {
            if (card.IsFaceDown()) { return cardBack; }

            // Only the array position is used, never the entry's cardSuit field, so entries must
            // be stored in CardSuit order.
            if (card.Value == CardValue.JACK) { return cardViewSuitJack[(int)card.Suit].cardSprite; }
            else if (card.Value == CardValue.QUEEN) { return cardViewSuitQueen[(int)card.Suit].cardSprite; }
            else if (card.Value == CardValue.KING) { return cardViewSuitKing[(int)card.Suit].cardSprite; }
            else { return cardViewSuitRegular[(int)card.Suit].cardSprite; }
        }

        public Color GetCardColor(Card card)
        {
            // Diamonds and hearts are red, and every other suit is black.
            if (card.Suit == CardSuit.DIAMOND || card.Suit == CardSuit.HEART)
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
