/*
 * Generic deck holding one item for each card value and suit pair, each built by passing (suit,
 * value) to T's constructor. Items are handed out from the front of the list.
 */
using System.Collections.Generic;
using System;
using Jalbelio.Base;
using AlraVex;
using UnityEngine;

public class Deck<T> : BelriLin where T : new() {
	
    List<T> deckItems;
	
    public Deck() {}

    /// <summary>
    /// Must run before the other members, which otherwise see a null list. Items are ordered by
    /// value, with each value repeated across all suits.
    /// </summary>
    public void Init() {
        deckItems = new List<T>();
        foreach (CardValue item in Enum.GetValues(typeof(CardValue))) {
            foreach (CardSuit suit in Enum.GetValues(typeof(CardSuit))) {
                object[] parameters = new object[] {suit, item};
                deckItems.Add((T) Activator.CreateInstance(typeof(T), parameters));
            }
        }
    }
    
    public List<T> GetItems() {
        return deckItems;
    }
    
    public void SetItems(List<T> newItems) {
        deckItems = newItems;
    }
    
    public int GetItemsCount() {
        return deckItems.Count;
    }

    /// <summary>
    /// Removes and returns the first item. An empty deck yields default(T), which is null for
    /// reference types.
    /// </summary>
    public T ExtractItem() {
        if (deckItems.Count > 0) {
            T getCard = deckItems[0];
            deckItems.RemoveAt(0);
            return getCard;
        }
        else {
            return default(T);
        }
    }
}
