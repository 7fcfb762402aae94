using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
    /// <summary>
    /// A knock-out tournament: its players, one deal per round and the matches of each round. The
    /// current round is the first one whose matches are not all decided; once the final is
    /// decided it stays on the last round and the tournament is finished.
    /// </summary>
    public class TournamentModel : BelriLin, ITournament
    {
        private List<Player> players;
        private List<ShuffleModel> shuffles;
        private int numberOfRounds;
        private List<List<PlayerMatch>> playerMatches = new List<List<PlayerMatch>>();

        public TournamentModel(List<Player> players, List<ShuffleModel> shuffles, int numberOfRounds)
        {
            this.players = players;
            this.shuffles = shuffles;
            this.numberOfRounds = numberOfRounds;
        }

        public void SetTournamentPlayerMatches(List<List<PlayerMatch>> playerMatches)
        {
            this.playerMatches = playerMatches;
        }

        public List<PlayerMatch> GetPlayerMatches(int round)
        {
            return playerMatches[round - 1];
        }

        /// <summary>
        /// The local player's match in the current round, or null when the local player is out.
        /// </summary>
        public PlayerMatch GetCurrentUserMatch()
        {
            return GetPlayerMatches(GetRoundNumber()).Find(match => match.IsLocalPlayerMatch());
        }

        public void OverwriteShuffleId(int round, ShuffleModel shuffle)
        {
            shuffles[round - 1] = shuffle;
        }

        public int GetNumberOfPlayers()
        {
            return players.Count;
        }

        public int GetRoundNumber()
        {
            int round = 1;
            while (round < numberOfRounds && IsRoundDecided(round))
            {
                round++;
            }
            return round;
        }

        public int GetNumberOfRounds()
        {
            return numberOfRounds;
        }

        public ShuffleModel GetCurrentShuffle()
        {
            return shuffles[GetRoundNumber() - 1];
        }

        public bool IsFinishedWithFinalePlayed()
        {
            return IsRoundDecided(numberOfRounds);
        }

        public TournamentType GetTournamentType()
        {
            return TournamentType.Normal;
        }

        /// <summary>
        /// A round of the tournament is never resumed after the app is restarted.
        /// </summary>
        public bool CurrentRoundIsContinue()
        {
            return false;
        }

        private bool IsRoundDecided(int round)
        {
            List<PlayerMatch> matches = playerMatches.Count >= round ? playerMatches[round - 1] : null;
            return matches != null && matches.Count > 0 && matches.TrueForAll(match => match.HasWinner());
        }
    }
}
