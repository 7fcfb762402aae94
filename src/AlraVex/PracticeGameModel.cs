/*
 * A tournament of exactly one round and one practice match. The players and shuffle come from the
 * constructor, and the match is set later through SetTournamentPlayerMatches. GetPracticeMatch
 * returns null until that call.
 */
using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
    /// <summary>
    /// The single practice match played before the first tournament.
    /// </summary>
    public class PracticeGameModel : BelriLin, ITournament
    {
        private List<Player> players;
        private ShuffleModel shuffle;
        private PlayerMatch practiceMatch;

        public PracticeGameModel(List<Player> players, ShuffleModel shuffle)
        {
            this.players = players;
            this.shuffle = shuffle;
        }

        public void SetTournamentPlayerMatches(PlayerMatch practiceMatch)
        {
            this.practiceMatch = practiceMatch;
        }

        public PlayerMatch GetPracticeMatch()
        {
            return practiceMatch;
        }

        public int GetNumberOfPlayers()
        {
            // Counts the list that was passed in, so later changes to that list show up here.
            return players.Count;
        }

        public int GetRoundNumber()
        {
            return 1;
        }

        public int GetNumberOfRounds()
        {
            return 1;
        }

        public ShuffleModel GetCurrentShuffle()
        {
            return shuffle;
        }

        /// <summary>
        /// A practice match has no tree to finish.
        /// </summary>
        public bool IsFinishedWithFinalePlayed()
        {
            // Always false. The match is never treated as a finished tree.
            return false;
        }

        public TournamentType GetTournamentType()
        {
            return TournamentType.Practice;
        }

        public bool CurrentRoundIsContinue()
        {
            // Always false, so the single round is never reported as a continue round.
            return false;
        }
    }
}
