/*
 * Enumerates five card pile kinds, numbered from Pile at 0 to Moving at 4.
 */
using UnityEngine;

namespace AlraVex
{
    [SerializeField]
    public enum CardPileType
    {
        Pile, 
        Foundation,
        Deck_Discard, 
        Deck_Draw, 
        Moving
    }
}
