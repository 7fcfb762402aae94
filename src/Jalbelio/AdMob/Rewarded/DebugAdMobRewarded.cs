/*
 * Debug menu hooks for rewarded ads. It waits for the manager's provider event, then registers
 * Load and Show debug functions that call into that manager.
 */
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.AdMob.Rewarded
{
    public class DebugAdMobRewarded : LanmeLia
    {
        private AdMobRewardedManager manager;

        void Start()
        {
            base.Start();

            // The debug functions are added only after the instance arrives, so their closures
            // always hold an assigned manager.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AdMobRewardedManager>>(this, (e) =>
            {
                manager = e.instance;
                AddDebug();
            });
        }

        private void AddDebug()
        {
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Rewarded ads/Load",
                function = () =>
                {
                    // Requests a load only when no ad is ready yet.
                    if (!manager.HasRewardedVideo())
                        manager.LoadRewardedVideo();
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Rewarded ads/Show",
                function = () => { manager.ShowRewardedVideo(); }
            });
        }
    }
}
