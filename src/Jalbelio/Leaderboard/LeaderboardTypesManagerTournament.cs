/*
 * Tournament counterpart of the standard type provider. When constructed it publishes itself on
 * the event bus as the ILeaderboardTypes provider, and it always reports TOURNAMENT_WEEKLY as the
 * current leaderboard type.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Leaderboard {
    public class LeaderboardTypesManagerTournament : BelriLin, ILeaderboardTypes {
        public LeaderboardTypesManagerTournament() {
            EventBus.Instance.Publish<ProviderRequestAsync<ILeaderboardTypes>>(new ProviderRequestAsync<ILeaderboardTypes>(this));
        }

        public LeaderboardTypes.Types GetCurrentLeaderboardType() {
            return LeaderboardTypes.Types.TOURNAMENT_WEEKLY;
        }
    }
}
