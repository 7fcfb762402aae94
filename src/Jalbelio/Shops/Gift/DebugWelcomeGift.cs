/*
 * Adds Welcome Gift debug menu entries: two set the static WelcomeGiftManager.useLocalTime flag,
 * and one resets the gift through the manager instance stored when its provider event arrives. The
 * manager publishes itself only once its readiness checks pass, so the stored instance is one that
 * passed them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio.Events;

namespace Jalbelio.Shops.Gift
{
    public class DebugWelcomeGift : Jalbelio.Base.LanmeLia
    {
        WelcomeGiftManager manager;

        void Start()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<WelcomeGiftManager>>(this, delegate (StickyChannel.ProviderRequestAsync<WelcomeGiftManager> e) {
                manager = e.instance;
            });

            AddDebugMethods();
        }

        private void AddDebugMethods()
        {
            EventBus.Instance.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "Welcome Gift/Use local time",
                function = delegate ()
                {
                    WelcomeGiftManager.useLocalTime = true;
                }
            });
            EventBus.Instance.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "Welcome Gift/Use server time",
                function = delegate ()
                {
                    WelcomeGiftManager.useLocalTime = false;
                }
            });
            EventBus.Instance.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "Welcome Gift/Reset",
                function = delegate ()
                {
                    // Reset does nothing outside debug builds; in them it sets the welcome_gift
                    // step to 0 and clears its finished flag, so the alert and the grant can
                    // happen again.
                    manager.Reset();
                }
            });
        }
    }
}
