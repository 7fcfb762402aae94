using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// A card has one of the 13 values. ACE is 0 and KING is 12, in the order of
    /// Jalbelio.BoardV2.PlayingCard.Value: saved move histories store the value as its number.
    /// </summary>
    [SerializeField]
    public enum CardValue
    {
        ACE,
        TWO,
        THREE,
        FOUR,
        FIVE,
        SIX,
        SEVEN,
        EIGHT,
        NINE,
        TEN,
        JACK,
        QUEEN,
        KING
    }
}
