/*
 * For the opponent board, each foundation shows a single placeholder card whose value is rewritten
 * to match the top card of the model's foundation pile, rather than one view per card.
 * GenerateCardsAfterDeal builds these placeholders hidden, reveals the ones whose model pile
 * already holds a card, and only then sets viewsCreated. Move updates that arrive before that
 * point are ignored.
 */
namespace AlraVex
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class SolitaireBoardOpponentViewModel : SolitaireBoardViewModel
	{

		/// <summary>
		/// Keyed by suit and filled in GenerateCardsAfterDeal with the same pile views found in
		/// pileModelToViewModel.
		/// </summary>
		public Dictionary<CardSuit, CardPileViewModel> suitFoundations = new Dictionary<CardSuit, CardPileViewModel>(4);

		public override IEnumerator GenerateCardsAfterDeal()
		{
			foreach (CardSuit suit in boardModel.pileFoundations.Keys)
			{
				suitFoundations[suit] = pileModelToViewModel[boardModel.pileFoundations[suit]];
				{
					// The ace is only a placeholder. AtUpdateMoveCardViewsFromPileToPile
					// overwrites its Value with the foundation's real top value.
					Card card = new Card(suit, CardValue.ACE);
					card.TurnFaceUp(false);

					CardViewModel cardView = viewPrefabs.FillCard(suitFoundations[suit].gameObject);
					cardView.AttachModel(card);
					cardView.gameObject.GetComponent<CardViewInput>().solitaireBoardBus = boardModel.myBus;
					cardView.gameObject.GetComponent<CardViewInput>().boardViewModel = this;
					cardView.gameObject.SetActive(false);

					suitFoundations[suit].AddCardView(cardView);
					suitFoundations[suit].ForceArrangeCards();

					cardModelToViewModel[card] = cardView;
					boardModel.cardModelToPileModel[card] = suitFoundations[suit].GetModel();
				}
			}

			// This second pass shows a placeholder only when its model foundation already has a
			// card after the deal.
			foreach (CardSuit suit in boardModel.pileFoundations.Keys)
			{
				if (boardModel.pileFoundations[suit].GetLastCard() != null)
				{
					foreach (CardViewModel card in suitFoundations[suit].GetAllCardViews())
					{
						card.gameObject.SetActive(true);
					}

				}
			}

			viewsCreated = true;

			yield break;
		}

		public override void AtUpdateMoveCardViewsFromPileToPile(BoardChannel.UpdateMoveCardViewsFromPileToPile e)
		{
			if (!viewsCreated)
				return;

			if (e.fromPile.pileType != CardPileType.Foundation && e.toPile.pileType != CardPileType.Foundation)
				return;

			// The suit of the first sent card picks the foundation. The placeholder is that pile's
			// first card view.
			CardSuit suit = e.sentCards[0].Suit;
			CardViewModel cardView = suitFoundations[suit].GetFirstCardView();
			Card card = cardView.GetCard();

			// An empty foundation, for example after its only card moved off, hides the
			// placeholder instead of reading a top card.
			if (boardModel.pileFoundations[suit].cards.Count == 0)
			{
				cardView.gameObject.SetActive(false);
				return;
			}
			CardValue topCardValue = boardModel.pileFoundations[suit].GetLastCard().Value;

			cardView.gameObject.SetActive(true);
			card.Value = topCardValue;
		}
	}
}
