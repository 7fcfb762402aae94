/*
 * Keeps lists of highlighted cards and piles, built from the board's highlight-change events. It
 * clears every recorded highlight when cards reach their destination or the deck is reset.
 * Clearing is skipped until the global StartGame event has arrived. The constructor subscribes at
 * once, so the bus must be ready when this object is built.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

public class CardHighlightManager: BelriLin
{
	private IEventBus solitaireBoardBus;
	private bool gameStarted;

    private List<Card> highlightedCards;
	private List<CardPileModel> highlightedPiles;
	
	public CardHighlightManager(IEventBus bus)
	{
		solitaireBoardBus = bus;
		Init();
	}

	private void Init()
	{
		highlightedCards = new List<Card>();
		highlightedPiles = new List<CardPileModel>();
		
		solitaireBoardBus.AddListener<BoardChannel.AfterCardHighlightChanged>(this, AtAfterCardHighlightChanged);
		solitaireBoardBus.AddListener<BoardChannel.AfterPileHighlightChanged>(this, AtAfterPileHighlightChanged);
		solitaireBoardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
		solitaireBoardBus.AddListener<BoardChannel.DeckReset>(this, AtDeckReset);
		
		EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
	}

	private void AtStartGame(GameChannel.StartGame e)
	{
		gameStarted = true;
	}

	private void AtAfterCardHighlightChanged(BoardChannel.AfterCardHighlightChanged e)
	{
		if (highlightedCards == null)
			return;
		
		if (e.card.IsHighlighted())
		{
			// Add does not check for duplicates, so two highlight events for one card list it
			// twice, and Remove drops one occurrence.
			highlightedCards.Add(e.card);
		}
		else
		{
			highlightedCards.Remove(e.card);
		}
	}
	
	private void AtAfterPileHighlightChanged(BoardChannel.AfterPileHighlightChanged e)
	{
		if (highlightedPiles == null)
			return;

		if (e.pile.IsHighlighted())
		{
			highlightedPiles.Add(e.pile);
		}
		else
		{
			highlightedPiles.Remove(e.pile);
		}
	}

	private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
	{
		DehighlightCards();
		DehighlightPiles();
	}
	
	private void AtDeckReset(BoardChannel.DeckReset e)
	{
		DehighlightCards();
		DehighlightPiles();
	}

	private void DehighlightCards()
	{
		if (!gameStarted)
			return;
		
		if (highlightedCards == null)
			return;
		
		// Iterates over a copy because a SetHighlight call may raise a change event whose handler
		// removes the card from highlightedCards mid-loop.
		List<Card> cardsToDehighlight = new List<Card>(highlightedCards);

		foreach (var card in cardsToDehighlight)
		{
			card.SetHighlight(CardHighlight.NOT_HIGHLIGHTED);
		}
	}

	private void DehighlightPiles()
	{
		if (!gameStarted)
			return;
		
		if (highlightedPiles == null)
			return;
		
		// Same copy-before-loop rule as for cards.
		List<CardPileModel> pilesToDehighlight = new List<CardPileModel>(highlightedPiles);

		foreach (var pile in pilesToDehighlight)
		{
			pile.SetHighlight(PileHighlight.NOT_HIGHLIGHTED);
		}
	}
}
