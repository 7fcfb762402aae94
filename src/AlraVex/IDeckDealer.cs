/*
 * Contract that deals cards into a list of piles, given the usable deck, an initial pile and an
 * event bus.
 */
using System.Collections.Generic;
using Jalbelio.Events;

namespace AlraVex
{
    public interface IDeckDealer
    {
        void DealCards(CardPileModel finalUsableDeck, IList<CardPileModel> pilesList, CardPileModel initialPile, IEventBus eventBus);
    }
}
