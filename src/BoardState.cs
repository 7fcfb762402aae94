/*
 * Counts deck resets since a card last landed on a foundation pile, driven by events on the bus
 * passed to the constructor.
 */
using Jalbelio.Events;

/// <summary>
/// Keeps an internal state of the deck board
/// </summary>
public class BoardState : Jalbelio.Base.BelriLin
{
	private IEventBus eventBus;

	public BoardState(IEventBus bus)
	{
		// The bus must be stored before the listeners below are added to it.
		SetBus(bus);

		eventBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
		eventBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
		eventBus.AddListener<BoardChannel.UndoDeckReset>(this, AtUndoDeckReset);
	}

	public void SetBus(IEventBus bus)
	{
		eventBus = bus;
	}

	public void AtDeckReset(BoardChannel.DeckReset resetEvent)
	{
		numFlipsSinceLastFoundationMove++;
	}

	public void AtUndoDeckReset(BoardChannel.UndoDeckReset resetEvent)
	{
		// Undoing a reset reverses one increment, so a reset followed by its undo leaves the count
		// unchanged.
		numFlipsSinceLastFoundationMove--;
	}

	public void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination reachedEvent)
	{
		AlraVex.CardPileModel pileTo = reachedEvent.pileTo;
		AlraVex.CardPileType pileType = pileTo.pileType;

		if(pileType == AlraVex.CardPileType.Foundation)
		{
			// Any arrival on a foundation sets the count back to zero.
			numFlipsSinceLastFoundationMove = 0;
		}
	}

	public int numFlipsSinceLastFoundationMove;
}
