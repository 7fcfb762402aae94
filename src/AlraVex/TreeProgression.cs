using System.Collections.Generic;
using Jalbelio.Base;

namespace AlraVex
{
    /// <summary>
    /// Knock-out tree: players are paired in the order given (0 vs 1, 2 vs 3, ...), the local
    /// player's match is won by the local player and the other matches by a random side. In round
    /// r, match i is played by the winners of matches 2i and 2i+1 of round r-1.
    /// </summary>
    public class TreeProgression : BelriLin, ITreeProgression
    {
        protected List<Player> players;
        protected List<List<PlayerMatch>> playerMatches;
        protected int currentRoundIndex;

        public TreeProgression(List<Player> players)
        {
            this.players = new List<Player>(players);
            ArrangePlayers(this.players);

            playerMatches = new List<List<PlayerMatch>>();
            for (int round = 0; round < GetMaxNumberOfRounds(); round++)
            {
                playerMatches.Add(new List<PlayerMatch>());
            }

            for (int i = 0; i + 1 < this.players.Count; i += 2)
            {
                playerMatches[0].Add(new PlayerMatch(this.players[i], this.players[i + 1]));
            }
        }

        /// <summary>
        /// Hook to reorder the players before they are paired.
        /// </summary>
        protected virtual void ArrangePlayers(List<Player> players)
        {
        }

        /// <summary>
        /// Rounds needed to leave one winner: 8 players give 3, 2 players give 1.
        /// </summary>
        public int GetMaxNumberOfRounds()
        {
            int rounds = 0;
            for (int left = players.Count; left > 1; left /= 2)
            {
                rounds++;
            }
            return rounds;
        }

        public List<List<PlayerMatch>> GetGeneratedPlayerMatches()
        {
            return playerMatches;
        }

        public void DoProgress()
        {
            if (currentRoundIndex >= GetMaxNumberOfRounds() - 1)
            {
                return;
            }

            List<PlayerMatch> roundMatches = playerMatches[currentRoundIndex];
            SelectWinners(roundMatches);

            List<PlayerMatch> nextRound = playerMatches[currentRoundIndex + 1];
            nextRound.Clear();
            for (int i = 0; i + 1 < roundMatches.Count; i += 2)
            {
                nextRound.Add(new PlayerMatch(roundMatches[i].GetWinner(), roundMatches[i + 1].GetWinner()));
            }

            currentRoundIndex++;
        }

        public void SelectWinnerAtEndTournament()
        {
            SelectWinners(playerMatches[GetMaxNumberOfRounds() - 1]);
        }

        private void SelectWinners(List<PlayerMatch> roundMatches)
        {
            foreach (PlayerMatch match in roundMatches)
            {
                if (match.IsLocalPlayerMatch())
                {
                    match.SetWinner(match.GetLocalPlayer());
                }
                else
                {
                    match.SetWinner(match.GetPlayer(UnityEngine.Random.Range(0, 2)));
                }
            }
        }
    }
}
