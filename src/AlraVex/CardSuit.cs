using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// A card has one of the 4 suits and this enum enumerate the possibilities.
    /// </summary>
    [SerializeField]
    public enum CardSuit                                // Card suit:  
                                                        //      - SPADE
                                                        //      - DIAMOND
                                                        //      - HEART
                                                        //      - CLUB
    {
        /// <summary>
        /// Values 0 to 3 follow the declaration order. Any code that stores or compares suits by
        /// number depends on that order.
        /// </summary>
        SPADE,
        DIAMOND,
        HEART,
        CLUB
    }
}
