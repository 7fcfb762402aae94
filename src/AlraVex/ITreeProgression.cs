using System.Collections.Generic;

namespace AlraVex
{
    /// <summary>
    /// Builds the matches of a knock-out tree and moves it on one round at a time.
    /// </summary>
    public interface ITreeProgression
    {
        int GetMaxNumberOfRounds();

        /// <summary>
        /// One list of matches per round; later rounds fill in as the tree progresses.
        /// </summary>
        List<List<PlayerMatch>> GetGeneratedPlayerMatches();

        /// <summary>
        /// Decides the current round (the local player wins its match) and pairs the winners for
        /// the next round.
        /// </summary>
        void DoProgress();

        /// <summary>
        /// Decides the final round, won by the local player.
        /// </summary>
        void SelectWinnerAtEndTournament();
    }
}
