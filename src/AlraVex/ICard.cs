/*
 * Defines a card contract that exposes only a settable value and a settable suit.
 */
using Jalbelio.Events;
using UnityEngine;


namespace AlraVex
{
    public interface ICard
    {
        CardValue Value { get; set; }
        CardSuit Suit { get; set; }
    }
}
