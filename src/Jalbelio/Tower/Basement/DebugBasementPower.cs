/*
 * Adds debug-dashboard functions that edit basement storage values directly. They cover power,
 * scraps, generator parts, the upgrade token and the max-power tier, and can open the reward popup
 * or reset the basement. Registration happens only in debug builds, because Start returns before
 * any setup otherwise. The storage reference arrives through a provider event, and most functions
 * do nothing until it has been received. Power edits publish UpdatePowerVisually.
 * BasementTutorialManager also listens for that event, so power changes made here can trigger its
 * power tutorial.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using UnityEngine;

namespace Jalbelio.Tower.Basement
{
    public class DebugBasementPower : LanmeLia
    {
        private BasementPlayerStorage basementPlayerStorage;

        /// <summary>
        /// In non-debug builds, base.Start is also skipped, along with all listeners and dashboard
        /// entries.
        /// </summary>
        void Start()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }
            
            base.Start();

            // Registered before the functions are added. The functions read basementPlayerStorage
            // when they are invoked, not when they are registered.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BasementPlayerStorage>>(this,
                (StickyChannel.ProviderRequestAsync<BasementPlayerStorage> ev) =>
                {
                    basementPlayerStorage = ev.instance;
                }
            );
            AddDebug();
        }

        void AddDebug()
        {
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Clear power",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        // Setting power to 0 and publishing the update lets the power-tutorial
                        // check see healthPoints == 0. At power step 2, that can trigger the final
                        // power step.
                        basementPlayerStorage.healthPoints = 0;
                        EventBus.Instance.Publish(new BasementChannel.UpdatePowerVisually(true));
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Power +1",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        basementPlayerStorage.healthPoints += 1;
                        EventBus.Instance.Publish(new BasementChannel.UpdatePowerVisually(true));
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Power +10",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        basementPlayerStorage.healthPoints += 10;
                        EventBus.Instance.Publish(new BasementChannel.UpdatePowerVisually(true));
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Power -1",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        // The value is not clamped, so repeated use can push power below zero.
                        basementPlayerStorage.healthPoints -= 1;
                        EventBus.Instance.Publish(new BasementChannel.UpdatePowerVisually(true));
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Clear scraps",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        // Unlike the power edits, scrap changes publish no update event.
                        basementPlayerStorage.scraps = 0;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Scraps +1",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        basementPlayerStorage.scraps += 1;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Scraps +10",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        basementPlayerStorage.scraps += 10;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Scraps -1",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        basementPlayerStorage.scraps -= 1;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunctionWithParam
            {
                name = "Dashboard Events/Basement/Set generator parts",
                functionWithParam = (val) =>
                {
                    // Text that does not parse as an integer is ignored.
                    if (basementPlayerStorage != null && int.TryParse(val, out var result))
                    {
                        basementPlayerStorage.generatorParts = result;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Set upgrade token",
                function = () =>
                {
                    if (basementPlayerStorage != null)
                    {
                        basementPlayerStorage.upgradeToken = true;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunctionWithParam
            {
                name = "Dashboard Events/Basement/Set max power LEVEL",
                functionWithParam = (val) =>
                {
                    // Changing this tier moves the Lamp floor cap in
                    // BasementUpgradeWithGeneratorParts and the Lamp scrap cost in
                    // BasementUpgradeWithScraps.
                    if (basementPlayerStorage != null && int.TryParse(val, out var result))
                    {
                        basementPlayerStorage.maxHealthPointsTier = result;
                    }
                }
            });
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/Reward popup",
                function = () =>
                {
                    // Opens the reward screen directly rather than through ShowRewardModal, so no
                    // close callback is stored for it.
                    EventBus.Instance.Publish(new NavigationChannel.Open(new BasementNavigationChannel.RewardScreen(ScreenType.Modal, true)));
                }
            });
           
            eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Dashboard Events/Basement/RESET",
                function = () =>
                {
                    // Resets the storage and then clears passedCheckpoint. With that flag false,
                    // BeforeConsumeCard's reward check can fire again.
                    basementPlayerStorage.Reset();
                    basementPlayerStorage.passedCheckpoint = false;
                }
            });
            
        }
    }
}
