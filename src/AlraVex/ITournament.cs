/*
 * Read-only contract for tournament progress: player count, current and total rounds, current
 * shuffle, tournament type, whether it finished with its finale played, and whether the current
 * round continues.
 */
namespace AlraVex
{
    public interface ITournament
    {
        int GetNumberOfPlayers();

        int GetRoundNumber();

        int GetNumberOfRounds();

        ShuffleModel GetCurrentShuffle();

        bool IsFinishedWithFinalePlayed();
        
        TournamentType GetTournamentType();
        
        bool CurrentRoundIsContinue();
    }
}
