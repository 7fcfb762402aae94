/*
 * Answers bonus questions about the other players in a match. Init copies the given players into
 * playerList, and both checks walk that list while skipping the asking player. Subclasses can
 * override either check.
 */
using UnityEngine;
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework;

namespace AlraVex
{
	public class BonusManager : BelriLin
	{
		protected List<Player> playerList = new List<Player>();

		public BonusManager()
		{
		}

		public virtual void Init(List<Player> players)
		{
			foreach (Player p in players)
			{
				playerList.Add(p);
			}
		}

		/// <summary>
		/// True if any other player has sent as many cards as their board's deck holds; once set it
		/// stays true, so one such player is enough.
		/// </summary>
		public virtual bool DidOtherPlayerSendAllCards(Player player)
		{
			bool allSent = false;

			foreach (Player p in playerList)
			{
				if (p == player) continue;

				if (p.gameData.CardsSent == p.gameData.board.deckModel.GetItemsCount())
				{
					allSent = true;
				}
			}

			return allSent;
		}

		public virtual bool HasOpponentScoredFirst(Card card, Player player)
		{
			bool opponentScoredfirst = false;

			foreach (Player p in playerList)
			{
				if (p == player) continue;

				CardSuit suit = card.Suit;

				if (p.gameData.board != null && p.gameData.board.pileFoundations [suit].cards.Count > 0)
				{
					int val2 = (int)p.gameData.board.pileFoundations [suit].GetLastCard().Value;

					if (val2 >= (int)card.Value)
					{
						opponentScoredfirst = true;
					}
				}
			}

			return opponentScoredfirst;
		}
	}
}
