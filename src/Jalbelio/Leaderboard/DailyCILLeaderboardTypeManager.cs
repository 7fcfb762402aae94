/*
 * Publishes itself as the ILeaderboardTypes provider on construction and always reports
 * TOWER_DAILY as the current leaderboard type.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;


namespace Jalbelio.Leaderboard
{
    public class DailyCILLeaderboardTypeManager : BelriLin, ILeaderboardTypes
    {
        public DailyCILLeaderboardTypeManager()
        {
            EventBus.Instance.Publish(new ProviderRequestAsync<ILeaderboardTypes>(this));
        }

        public LeaderboardTypes.Types GetCurrentLeaderboardType()
        {
            return LeaderboardTypes.Types.TOWER_DAILY;
        }
    }
}
