/*
 * Navigation node for the weekly leaderboard reward modal. IsValid returns a bool argument as it
 * stands; otherwise it asks the event bus for the leaderboard provider and is valid only if the
 * global weekly last-version reward quantity is above zero. Detaching clears that reward through
 * the provider and then drops every listener this node registered.
 */
using Jalbelio.Events;
using Jalbelio.Leaderboard;

namespace Jalbelio.Navigation
{
    public class LeaderboardRewardNode : Node
    {
        public override bool IsValid(object args)
        {
            if (args is bool)
            {
                return (bool)args;
            }

            bool result = false;

            // result is read right after the listener is added, so it is true only if the listener
            // has already run by the time IsValid returns.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, (StickyChannel.ProviderRequestAsync<LeaderboardBase> ev) =>
            {
                result = ev.instance.GetLastVersionRewardQuantity(LeaderboardTypes.Types.GLOBAL_WEEKLY) > 0;
            });

            return result;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("LeaderboardRewardPrefab"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, (StickyChannel.ProviderRequestAsync<LeaderboardBase> ev) =>
            {
                ev.instance.ClearLastVersionReward(LeaderboardTypes.Types.GLOBAL_WEEKLY);
            });

            // This also removes the listeners added here and in IsValid, so each later call
            // registers afresh.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override string GetFeatureSlug()
        {
            return "LeaderboardRewardModal";
        }
    }
}
