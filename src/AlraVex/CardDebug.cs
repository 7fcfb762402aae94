using System.Collections.Generic;

namespace AlraVex
{
    /// <summary>
    /// Texts of card values and suits: the value text is drawn on the card and names the 3D number
    /// meshes, the verbose suit (lower-cased) names the 3D suit meshes, the short suit text is for
    /// logs.
    /// </summary>
    public static class CardDebug
    {
        public static readonly Dictionary<CardValue, string> CardValueText = new Dictionary<CardValue, string>
        {
            { CardValue.ACE, "A" },
            { CardValue.TWO, "2" },
            { CardValue.THREE, "3" },
            { CardValue.FOUR, "4" },
            { CardValue.FIVE, "5" },
            { CardValue.SIX, "6" },
            { CardValue.SEVEN, "7" },
            { CardValue.EIGHT, "8" },
            { CardValue.NINE, "9" },
            { CardValue.TEN, "10" },
            { CardValue.JACK, "J" },
            { CardValue.QUEEN, "Q" },
            { CardValue.KING, "K" },
        };

        public static readonly Dictionary<CardSuit, string> CardSuitText = new Dictionary<CardSuit, string>
        {
            { CardSuit.SPADE, "S" },
            { CardSuit.DIAMOND, "D" },
            { CardSuit.HEART, "H" },
            { CardSuit.CLUB, "C" },
        };

        public static readonly Dictionary<CardSuit, string> CardSuitVerbose = new Dictionary<CardSuit, string>
        {
            { CardSuit.SPADE, "Spade" },
            { CardSuit.DIAMOND, "Diamond" },
            { CardSuit.HEART, "Heart" },
            { CardSuit.CLUB, "Club" },
        };
    }
}
