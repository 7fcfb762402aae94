/*
 * Contract that returns the current leaderboard type as LeaderboardTypes.Types.
 */
namespace Jalbelio.Leaderboard
{
    public interface ILeaderboardTypes
    {
        LeaderboardTypes.Types GetCurrentLeaderboardType();
    }
}
