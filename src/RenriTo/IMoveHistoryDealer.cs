/*
 * Contract that deals cards onto a solitaire board with an event bus and the AlraVex card rules.
 */
using Jalbelio.Events;
using AlraVex;

namespace RenriTo
{
    public interface IMoveHistoryDealer
    {
        void DealCards(SolitaireBoardModel board, IEventBus eventBus, ICardRules cardRules);
    }
}
