/*
 * Adds rewarded-ad entries to the debug menu, but only in debug builds. Each entry is an
 * AddDebugFunction event whose name places it under a Rewarded ads folder. One entry creates the
 * mockup provider and replaces itself with three controls that script the next ad. Another entry
 * creates the cross-promo provider and removes those controls. Two more reset the session or daily
 * counters on the module's cooldown and log its state.
 */
namespace Jalbelio.AdsFree
{
    using Jalbelio.Base;
    using Jalbelio.Events;
    using UnityEngine;

    public class RewardedAdDebug : LanmeLia
    {
        protected RewardedAdProviderMockup fakeProvider;
        protected XPromoRewardedAdProvider xpromoProvider;
        void Start()
        {
            base.Start();
            // Release builds register none of these entries.
            if (!Debug.isDebugBuild)
            {
                return;
            }

            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/CreateDummyProvider", 
                function = () =>
                {
                    // The new mockup registers itself as a provider in its constructor. The field
                    // keeps it so the Dummy controls can reach it.
                    fakeProvider = new RewardedAdProviderMockup();
                    AddFakeControllers();
                }
            });

            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/CreateXpromoProvider", 
                function = () =>
                {
                    xpromoProvider = new XPromoRewardedAdProvider();
                    RemoveFakeControllers();
                }
            });

            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/CD reset session watched", 
                function = () =>
                {
                    // Reaches the cooldown through the module property, which AtStartApp must
                    // already have set.
                    GetMHModule<RewardedAdMHModule>().cooldown.ResetSessionLimit();
                    Debug.Log("AdsFreeReseted : " + GetMHModule<RewardedAdMHModule>().cooldown);
                }
            });

            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/CD reset daily watched", 
                function = () =>
                {
                    GetMHModule<RewardedAdMHModule>().cooldown.ResetDailyLimit();
                    Debug.Log("AdsFreeReseted : " + GetMHModule<RewardedAdMHModule>().cooldown);
                }
            });
        }

        protected void AddFakeControllers()
        {
            // Entries are removed by name, so these strings must match the names used when the
            // entries were added.
            eventBus.Publish(new DebugChannel.RemoveDebugFunction
            {
                name = "Rewarded ads/CreateDummyProvider"
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/Dummy-NO ad", 
                function = () =>
                {
                    fakeProvider.SetNoFutureAd();
                }
            });

            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/Dummy-Has Ad", 
                function = () =>
                {
                    // The next ad succeeds with a reward of 1.
                    fakeProvider.SetNextAdSuccess(1);
                }
            });

            eventBus.Publish(new DebugChannel.AddDebugFunction
            { 
                name = "Rewarded ads/Dummy-Ad failed", 
                function = () =>
                {
                    fakeProvider.SetNextAdFail();
                }
            });
        }

        protected void RemoveFakeControllers()
        {
            eventBus.Publish(new DebugChannel.RemoveDebugFunction
            {
                name = "Rewarded ads/Dummy-NO ad"
            });

            eventBus.Publish(new DebugChannel.RemoveDebugFunction
            {
                name = "Rewarded ads/Dummy-Has Ad"
            });

            eventBus.Publish(new DebugChannel.RemoveDebugFunction
            {
                name = "Rewarded ads/Dummy-Ad failed"
            });
        }
    }
}
