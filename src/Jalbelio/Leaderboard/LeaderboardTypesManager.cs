/*
 * Supplies the standard leaderboard type. On construction it publishes itself on the event bus as
 * the ILeaderboardTypes provider, and it always reports GLOBAL_WEEKLY as the current type.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Leaderboard {
    public class LeaderboardTypesManager : BelriLin, ILeaderboardTypes {
        public LeaderboardTypesManager() {
            EventBus.Instance.Publish<ProviderRequestAsync<ILeaderboardTypes>>(new ProviderRequestAsync<ILeaderboardTypes>(this));
        }

        public LeaderboardTypes.Types GetCurrentLeaderboardType() {
            return LeaderboardTypes.Types.GLOBAL_WEEKLY;
        }
    }
}
