/*
 * Its overrides only call the base versions, so it behaves like FacebookAppEventsManager.
 */
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using AlraVex;


public class TowerFacebookAppEventsManager : FacebookAppEventsManager
{
    private ILeaderboardTypes ldbTypeManager;

    protected override void AddListeners()
    {
        base.AddListeners();
    }

    protected override void AddDefaultParams()
    {
        base.AddDefaultParams();
    }

}
