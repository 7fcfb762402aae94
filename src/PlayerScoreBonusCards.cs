/*
 * Tracks which deck cards can still earn a one-time foundation bonus. The list starts as every
 * deck item minus the cards already in foundation piles. Each successful claim removes its card,
 * so a second claim for the same card returns false.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using AlraVex;

public class PlayerScoreBonusCards : BelriLin
{
	protected List<Card> cardsLeft;
	protected SolitaireBoardModel board;

	public PlayerScoreBonusCards(SolitaireBoardModel board)
	{
		this.board = board;
		CalculateMissingCards();
	}

	protected void CalculateMissingCards()
	{
		cardsLeft = new List<Card>(board.deckModel.GetItems());

		foreach (var foundationPileModel in board.pileFoundations.Values)
		{
			foreach (var card in foundationPileModel.cards)
			{
				cardsLeft.Remove(card);				
			}
		}
	}

	public bool GetOneTimeBonusFor(Card cardSentToFoundation)
	{
		if (cardsLeft.Contains(cardSentToFoundation))
		{
			cardsLeft.Remove(cardSentToFoundation);

			return true;
		}

		return false;
	}

	public int GetremainingCardsCount()
	{
		return cardsLeft.Count;
	}

	/// <summary>
	/// After Release the list is empty, so every later claim returns false.
	/// </summary>
	public void Release()
	{
		cardsLeft.Clear();

		board = null;
	}
}
