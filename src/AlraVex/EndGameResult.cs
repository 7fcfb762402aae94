/*
 * Classifies how a finished game went for the local player and keeps the figures that results code
 * reads back. The constructor stores the player list, finds the local player and then runs
 * EstablishGameResult once, so each result getter returns a value fixed at construction, except
 * that SetResultForfeit can overwrite it later. Classification runs in a fixed order: a loading
 * check, then draw, then win (split into Won4K or Won), otherwise loss (split into Lost4K or Lost,
 * with a point difference stored). Helpers that read scores or cards sent first check that every
 * player has game data.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;

namespace AlraVex
{
    public class EndGameResult : BelriLin , IEndGameResult
    {
        /// <summary>
        /// List of all players that are in the game.
        /// </summary>
        protected List<Player> players;

        /// <summary>
        /// Local player's game result.
        /// </summary>
        protected ResultType result;

        /// <summary>
        /// Face-down card details are only stored and returned; nothing in this class uses them to
        /// pick a result.
        /// </summary>
        protected bool hasFaceDownCards;
        /// <summary>
        /// Defaults to -1 when the constructor is not given a count.
        /// </summary>
        protected int numberOfFaceDownCards;
        /// <summary>
        /// Set only on the non-winning branch of EstablishGameResult, so it stays 0 for draws, wins
        /// and the not-loaded fallback.
        /// </summary>
        protected long lossPointsDifference;

        // Local user
        Player localPlayer;

        /// <summary>
        /// Passed through from the constructor and only read back by GetWasFullTimeElapsed.
        /// </summary>
        protected bool fullTimeElapsed;

        /// <summary>
        /// Leaves players null and result at its enum default, and runs no classification, so
        /// getters return defaults unless a subclass sets the protected fields.
        /// </summary>
        public EndGameResult()
        {
        }

        public EndGameResult(List<Player> players, bool fullTimeElapsed = false, bool hasFaceDownCards = false, int numberOfFaceDownCards = -1)
        {
            this.players = players;
            // localPlayer must be set before EstablishGameResult runs, because the loading, draw
            // and 4K checks all read it.
            this.localPlayer = GetLocalUser();
            this.fullTimeElapsed = fullTimeElapsed;
            this.hasFaceDownCards = hasFaceDownCards;
            this.numberOfFaceDownCards = numberOfFaceDownCards;
            EstablishGameResult();
        }

        public ResultType GetResult()
        {
            return this.result;
        }

        public virtual long GetLossPointDifference()
        {
            return this.lossPointsDifference; 
        }   

        public List<Player> GetPlayers()
        {
            return this.players;
        }

        public bool GetWasFullTimeElapsed()
        {
            return this.fullTimeElapsed;
        }

        public bool HasFaceDownCards()
        {
            return this.hasFaceDownCards;
        }

        public int GetNumberOfFaceDownCards()
        {
            return this.numberOfFaceDownCards;
        }

        /// <summary>
        /// Order matters: a tie with any opponent is reported as Draw before the win check runs,
        /// and the point difference is computed only when the local player is not the top scorer.
        /// </summary>
        private void EstablishGameResult()
        {
            // Important this function only done once all players are loaded already, otherwise it will make a false loss
            if (AllPlayersFinishedLoading() == false)
            {
                // Without every player's game data the score comparisons cannot run, so the result
                // falls back to Lost and no point difference is stored.
                Logger.Error("EndGameManager : Not all players finished loading when setting game result! Default to loss!");
                this.result = ResultType.Lost;
                return ;
            }

            var draw = Check_Draw();
            if (draw)
            {
                this.result = ResultType.Draw;
                return ;
            }

            bool localWins = Check_Win();
            if (localWins)
            {
                bool win4k = Check_Win_4K();
                if (win4k)
                {
                    this.result = ResultType.Won4K;
                }
                else
                {
                    this.result = ResultType.Won;
                }
            }
            else
            {
                lossPointsDifference = GetLossPointsDifference();

                bool lost4k = Check_Lose_4K();
                if (lost4k)
                {
                    this.result = ResultType.Lost4K;
                }
                else
                {
                    this.result = ResultType.Lost;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any opponent's score equals the local player's, whatever the
        /// other scores are; for example local 50, A 50, B 80 gives true.
        /// </summary>
        private bool Check_Draw()
        {
            foreach (Player player in this.players)
            {
                // compare their score against the local player's score!
                if (!player.isLocalPlayer)
                {
                    if (player.gameData.GetPlayerScore() == this.localPlayer.gameData.GetPlayerScore())
                    {
                        return true;
                    }   
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first player holding the strictly highest score above 0; ties keep the earlier
        /// player in list order, and if no score exceeds 0 the owner stays null and the method
        /// returns false.
        /// </summary>
        private bool Check_Win()
        {
            long highestScore = 0;
            Player highestScoreOwner = null;
            foreach(Player player in this.players)
            {
                if(player.gameData.GetPlayerScore() > highestScore)
                {
                    highestScore = player.gameData.GetPlayerScore();
                    highestScoreOwner = player;
                }
            }

            if(highestScoreOwner == null)
            {
                return false;
            }

            return highestScoreOwner.isLocalPlayer;
        }

        /// <summary>
        /// A 4K win needs the local player's board to exist and its CardsSent to equal exactly 52.
        /// </summary>
        private bool Check_Win_4K()
        {
            if(this.localPlayer.gameData.board == null)
            {
                return false;
            }

            if(this.localPlayer.gameData.CardsSent == 52)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when some opponent's CardsSent equals 52 while the local player's does not; it
        /// is reached only after Check_Win returned false.
        /// </summary>
        private bool Check_Lose_4K()
        {
            if(!AllPlayersFinishedLoading())
            {
                return false;
            }

            // Check to see if another player sent all their cards, and local player didn't send all their cards
            bool anyPlayerSentAllCards = false;
            bool localPlayerSentAllCards = false;
            foreach(Player player in this.players)
            {
                if(player.gameData.CardsSent == 52)
                {
                    if(!player.isLocalPlayer)
                    {
                        anyPlayerSentAllCards = true;
                    }
                    else
                    {
                        localPlayerSentAllCards = true;
                    }
                }
            }

            if(anyPlayerSentAllCards && !localPlayerSentAllCards)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Subtracts the local score from the lowest opponent score, with 154 as the starting
        /// ceiling for that minimum. Example: opponents 40 and 70 with local 90 give 40 - 90 = -50;
        /// with no opponents the result is 154 minus the local score.
        /// </summary>
        private long GetLossPointsDifference()
        {
            if (!AllPlayersFinishedLoading())
            {
                return 154L;
            }
            long lowestPlayerScore = 154L;
            
            foreach (Player player in this.players)
            {
                if (!player.isLocalPlayer)
                {
                    long pointsRemainingForPlayer = player.gameData.GetPlayerScore();
                    if (pointsRemainingForPlayer < lowestPlayerScore)
                    {
                        lowestPlayerScore = pointsRemainingForPlayer;
                    }   
                }
            }
            // Looks the local player up again through the virtual GetLocalUser rather than using
            // the cached localPlayer field.
            long pointsRemainingForLocalPlayer = GetLocalUser().gameData.GetPlayerScore();
            return lowestPlayerScore - pointsRemainingForLocalPlayer;
        }

        /// <summary>
        /// This and the next two getters return 0 instead of throwing when the local player or its
        /// game data is missing.
        /// </summary>
        public long GetLocalUserScore()
        {
            if(this.localPlayer == null || this.localPlayer.gameData == null)
            {
                return 0;
            }
            return this.localPlayer.gameData.GetPlayerScore();
        }

        public int GetLocalUserCardsSent()
        {
            if(this.localPlayer == null || this.localPlayer.gameData == null)
            {
                return 0;
            }
            return this.localPlayer.gameData.CardsSent;
        }

        public int GetLocalUserCardsSentFirst()
        {
            if(this.localPlayer == null || this.localPlayer.gameData == null)
            {
                return 0;
            }
            return this.localPlayer.gameData.CardsSentFirst;
        }

        /// <summary>
        /// Returns the first player flagged local, or null when the list is null or has none; the
        /// constructor calls it, so an override runs before the overriding subclass's own
        /// constructor body.
        /// </summary>
        public virtual Player GetLocalUser()
        {
            if(this.players != null)
            {
                foreach (Player player in this.players)
                {
                    if(player.isLocalPlayer)
                    {
                        return player;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Draw counts as neither a win nor a loss, so this and IsAnyLose both return false for it.
        /// </summary>
        public bool IsAnyWin()
        {
            switch(this.result)
            {
                case ResultType.Won:
                case ResultType.Won4K:
                return true;
            }
            return false;
        }

        /// <summary>
        /// Abandon and Forfeit count as losses here although EstablishGameResult never assigns
        /// them; Forfeit comes only from SetResultForfeit in this class.
        /// </summary>
        public bool IsAnyLose()
        {
            switch(this.result)
            {
                case ResultType.Lost:
                case ResultType.Lost4K:
                case ResultType.Abandon:
                case ResultType.Forfeit:
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites the computed result after construction; lossPointsDifference keeps whatever
        /// the loss path stored.
        /// </summary>
        public void SetResultForfeit()
        {
            this.result = ResultType.Forfeit;
        }

        /// <summary>
        /// False when the local player or its game data is missing, or when any player has null
        /// game data. The local-player check runs first, so with the base GetLocalUser a null
        /// players list never reaches the loop.
        /// </summary>
        protected bool AllPlayersFinishedLoading()
        {
            bool allFinishedLoading = true;
            if(this.localPlayer == null || this.localPlayer.gameData == null)
            {
                allFinishedLoading = false;
            }
            else
            {
                foreach (Player player in this.players)
                {
                    if(player.gameData == null)
                    {
                        allFinishedLoading = false;
                        break;
                    }
                }
            }
            return allFinishedLoading;
        }
    }
}
