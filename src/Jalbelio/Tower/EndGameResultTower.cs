using System;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.BoardV2;

namespace Jalbelio.Tower
{
	/// <summary>
	/// Game result for tower mode, with level, score and cards sent.
	/// </summary>
	public class EndGameResultTower : BelriLin , IEndGameResult
	{
		protected ResultType result;

		public EndGameResultTower(AlraVex.Player user, int level, ResultType? customResultType)
		{
			this.level = level;

			//If there isn't a custom result type we calculate it with the cards pile is empty and the game finished and set the score and cardsSent
			if (customResultType == null)
			{
				// A win means every card was sent, e.g. 52 of 52; anything less is a loss.
				bool wonGame = user.gameData.CardsSent == user.gameData.board.deckModel.GetItemsCount();

				if (wonGame)
					result = ResultType.Won4K;
				else
					result = ResultType.Lost;
			}
			else
				result = customResultType.Value;

			score = user.gameData.GetPlayerScore();
			cardsSent = user.gameData.CardsSent;
		}


		public EndGameResultTower(SolitaireBoardModel boardModel, int level, ResultType? customResultType)
		{
			this.level = level;

			//If there isn't a custom result type we calculate it with the cards pile is empty and the game finished and set the score and cardsSent
			if (customResultType == null)
			{
				// Here the playing cards on the board state are counted instead of the deck model.
				bool wonGame = boardModel.managers.playerGameData.CardsSent == boardModel.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count;

				if (wonGame)
					result = ResultType.Won4K;
				else
					result = ResultType.Lost;
			}
			else
				result = customResultType.Value;

			score = boardModel.managers.playerScoreTower.GetScore();
			cardsSent = boardModel.managers.playerGameData.CardsSent;
		}


		public int level { get; private set; }
		public long score { get; private set; }
		public int cardsSent { get; private set; }

		public ResultType GetResult()
		{
			return result;
		}
		public long GetLocalUserScore()
		{
			return score;
		}
		public bool IsAnyWin()
		{
			switch (result)
			{
				case ResultType.Won: return true;
				case ResultType.Won4K: return true;
			}

			return false;
		}
		public bool IsAnyLose()
		{
			switch (result)
			{
				case ResultType.Lost: return true;
				case ResultType.Lost4K: return true;
				case ResultType.Abandon: return true;
				case ResultType.Forfeit: return true;
				case ResultType.LosePower: return true;
				// PreReshuffle is neither a win nor a loss.
				case ResultType.PreReshuffle: return false;
			}

			return false;
		}

		public int GetLocalUserCardsSent()
		{
			throw new UnityException("Not implemented");
		}
		public int GetLocalUserCardsSentFirst()
		{
			throw new UnityException("Not implemented");
		}
	}
}
