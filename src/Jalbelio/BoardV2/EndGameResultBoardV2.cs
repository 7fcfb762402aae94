/*
 * Works out how a finished match ended for the local player and exposes that result with related
 * stats. The constructor finds the local player and reads that player's face-down card state from
 * GameKlondikeBase.Instance. It then runs EstablishGameResult once. The result, face-down values
 * and point gap are kept in fields, while the score and cards-sent getters read the live board on
 * each call. The result is chosen in a fixed order: a loss fallback when data is missing, then
 * draw, then win (plain or 4K), else loss (plain or 4K) with a point gap. SetResultForfeit can
 * overwrite it afterwards.
 */
using System.Collections.Generic;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    public class EndGameResultBoardV2 : BelriLin, IEndGameResult
	{
        protected List<Player> players;
		protected ResultType result;
		protected bool hasFaceDownCards;
		protected int numberOfFaceDownCards;
		protected Player localPlayer;
        protected bool fullTimeElapsed;
        /// <summary>
        /// Only set on the loss path of EstablishGameResult; stays 0 after a draw, a win or the
        /// not-loaded fallback.
        /// </summary>
        protected long lossPointsDifference;
		/// <summary>
		/// Order matters: localPlayer must be found before the face-down and result checks, since
		/// they all look up the local player's board.
		/// </summary>
		public EndGameResultBoardV2(List<Player> players, bool fullTimeElapsed = false){
            this.players = players;
            this.fullTimeElapsed = fullTimeElapsed;
            localPlayer = GetLocalUser();
            hasFaceDownCards = FaceDownCards();
            numberOfFaceDownCards = FaceDownCardsValue();
            EstablishGameResult();
		}

		// get the local user for the game
		public virtual Player GetLocalUser ()
		{
			// Returns the first player flagged as local; null when the list is null or no player
			// is local.
			if (players != null)
            {
                foreach(var player in players)
                {
                    if(player.isLocalPlayer)
                    {
                        return player;
                    }
                }
			}

			return null;
		}

		public ResultType GetResult(){
            return result; 
        }

        public virtual long GetLossPointDifference()
        {
            return lossPointsDifference; 
        }

        public List<Player> GetPlayers()
        {
            return players;
        }

        public bool GetWasFullTimeElapsed()
        {
            return fullTimeElapsed;
        }

		public bool HasFaceDownCards()
		{
			return hasFaceDownCards;
		}

		public int GetNumberOfFaceDownCards()
		{
			return numberOfFaceDownCards;
		}

		/// <summary>
		/// Read once at construction; later changes on the board are not reflected in
		/// HasFaceDownCards or GetNumberOfFaceDownCards.
		/// </summary>
		private bool FaceDownCards()
		{
			if (GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetPlayerBoard(localPlayer) != null)
			{
				return GameKlondikeBase.Instance.GetPlayerBoard(localPlayer).boardController.boardState.HasFaceDownCards();
			}
			return false;
		}

		private int FaceDownCardsValue()
		{
			if (GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetPlayerBoard(localPlayer) != null)
			{
				return GameKlondikeBase.Instance.GetPlayerBoard(localPlayer).boardController.boardState.NumberOfFaceDownCards();
			}
			return 0;
		}

		private void EstablishGameResult(){
			// Without every board and its game data the scores cannot be compared, so the loss
			// fallback leaves lossPointsDifference at 0.
			if (!AllPlayersFinishedLoading()){
                Logger.Error("EndGameManagerBoardV2 : Not all players finished loading when setting game result! Default to loss!");
			    result = ResultType.Lost; 
				return;
			}

			// Draw is tested first, so a tie with any opponent takes precedence over the win and
			// loss checks.
			if (Check_Draw ())
                result = ResultType.Draw;
            else
            {
				bool wonGame = Check_Win ();
				if (wonGame)
				{
					if (Check_Win_4K ())
						result = ResultType.Won4K;
					else
						result = ResultType.Won;
				}
				else
				{
                    // Computed before the 4K check so both loss kinds carry the gap to the best
                    // opponent.
                    lossPointsDifference = GetLossPointsDifference();

					if (Check_Lose_4K ())
						result = ResultType.Lost4K;
					else
						result = ResultType.Lost;
				}

            }

        }

        /// <summary>
        /// True as soon as one opponent's score equals the local score, whatever the other
        /// opponents scored; e.g. local 300 against opponents 300 and 500 gives Draw.
        /// </summary>
        private bool Check_Draw ()
		{
			if (GameKlondikeBase.Instance != null) {
				long localScore = GameKlondikeBase.Instance.GetPlayerBoard (localPlayer).managers.playerGameData.Score;

                foreach(var player in players)
                {
                    if(player.isLocalPlayer == false)
                    {
                        long otherPlayerScore = GameKlondikeBase.Instance.GetPlayerBoard(player).managers.playerGameData.Score; 
                        if(otherPlayerScore == localScore)
                            return true; 
                    }
                }
            }
			return false;
		}

		private bool Check_Win ()
		{
			// Starting at 0 with a strict comparison means a player needs a score above 0 to lead,
			// and on equal top scores the first one in the list keeps the lead; if every score is
			// 0 or less no leader is found and this returns false.
			long maxScore = 0;
            Player fastestPlayer = null; 
			if (GameKlondikeBase.Instance != null) {
                foreach(var player in players)
                {
                    long playerScore = GameKlondikeBase.Instance.GetPlayerBoard(player).managers.playerGameData.Score;
                    if (playerScore > maxScore)
                    {
                        maxScore = playerScore;
                        fastestPlayer = player;
                    }
                }
			}

            if (fastestPlayer == null)
                return false;

			return (fastestPlayer.isLocalPlayer == true); 
		}

		/// <summary>
		/// A 4K win means the local player sent every playing card on their board: CardsSent equals
		/// the count of PlayingCard cards in the board state.
		/// </summary>
		private bool Check_Win_4K ()
		{
			if (GameKlondikeBase.Instance != null) {
                var localBoard = GameKlondikeBase.Instance.GetPlayerBoard(localPlayer);
				if (localBoard.managers.playerGameData.CardsSent == localBoard.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count)
					return true;
			}
			return false;
		}

		private bool Check_Lose_4K ()
		{
			// Returns false before any board lookup when some board or its game data is missing.
			if (!AllPlayersFinishedLoading())
				return false;

			bool otherPlayerWon = false;
			bool localPlayerWon = false;
            foreach(var player in players)
            {
                var playerBoard = GameKlondikeBase.Instance.GetPlayerBoard(player);      
                if (playerBoard.managers.playerGameData.CardsSent == playerBoard.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count)
                {
                    if (player.isLocalPlayer == false)
                        otherPlayerWon = true;
                    else
                        localPlayerWon = true;
                }
            }

			// Lost4K only when some opponent sent all their playing cards and the local player did
			// not; if both did, the loss is a plain Lost.
			if (otherPlayerWon && !localPlayerWon)
				return true;


			return false;
		}

		public void SetResultForfeit()
		{
			result = ResultType.Forfeit;
		}

		/// <summary>
		/// Draw, Abandon and Forfeit are not wins.
		/// </summary>
		public bool IsAnyWin()
		{
			switch (result) {
			case ResultType.Won:
			case ResultType.Won4K:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Draw counts as neither a win nor a loss.
		/// </summary>
		public bool IsAnyLose()
		{
			switch (result) {
			case ResultType.Lost:
			case ResultType.Lost4K:
			case ResultType.Abandon:
			case ResultType.Forfeit:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Unlike the face-down values, this and the two cards-sent getters read the live board on
		/// each call and return 0 when there is no game instance or local board.
		/// </summary>
		public long GetLocalUserScore()
		{
			if (GameKlondikeBase.Instance == null || GameKlondikeBase.Instance.GetPlayerBoard(localPlayer) == null)
				return 0;
			return GameKlondikeBase.Instance.GetPlayerBoard(localPlayer).managers.playerGameData.Score;
		}

		public int GetLocalUserCardsSent()
		{
			if (GameKlondikeBase.Instance == null || GameKlondikeBase.Instance.GetPlayerBoard(localPlayer) == null)
				return 0;
			return GameKlondikeBase.Instance.GetPlayerBoard(localPlayer).managers.playerGameData.CardsSent;
		}
		public int GetLocalUserCardsSentFirst()
		{
			if (GameKlondikeBase.Instance == null || GameKlondikeBase.Instance.GetPlayerBoard(localPlayer) == null)
				return 0;
			return GameKlondikeBase.Instance.GetPlayerBoard(localPlayer).managers.playerGameData.CardsSentFirst;
		}

        /// <summary>
        /// Gap between the best opponent score and the local score, e.g. opponents 300 and 450
        /// against local 200 give 450 - 200 = 250; returns a fixed 154 when not all players are
        /// loaded.
        /// </summary>
        private long GetLossPointsDifference()
        {
            if (!AllPlayersFinishedLoading())
                return 154; 

            // Stays null when there are no opponents, so the 154 fallback below takes the opponent
            // score's place, giving 154 minus the local score.
            long? oponentBestScore = null; 
            foreach(var player in players)
            {
                if(player.isLocalPlayer == false)
                {
                    long otherPlayerScore = GameKlondikeBase.Instance.GetPlayerBoard(player).managers.playerGameData.Score; 
                    if (oponentBestScore == null || otherPlayerScore > oponentBestScore)
                        oponentBestScore = otherPlayerScore;
                }
            }

            var localPlayerScore= GetLocalUserScore();

            // Can be negative when the local score is higher than the best opponent score.
            return ((oponentBestScore ?? 154) - localPlayerScore); 
        }

		/// <summary>
		/// False when there is no game instance or when any player has no board or no game data;
		/// stops at the first missing one.
		/// </summary>
		protected bool AllPlayersFinishedLoading()
		{
			bool result = true;

			if (GameKlondikeBase.Instance == null)
				result = false;
			else {
                foreach(var player in players)
                {
                    var playerBoard = GameKlondikeBase.Instance.GetPlayerBoard(player);
                    if (playerBoard == null || playerBoard.managers.playerGameData == null)
                    {
                        result = false;
                        break; 
                    }
                }

			}

			return result;
		}
	}
}
