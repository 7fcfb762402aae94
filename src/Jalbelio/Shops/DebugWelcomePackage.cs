/*
 * Registers three welcome package entries in the debug menu: two flip the static
 * WelcomePackageManager.useLocalTime flag, and one resets the manager instance received through
 * the provider event that Start subscribes to. Reset calls whichever manager instance the listener
 * last stored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Shops;

namespace Jalbelio.Shops
{
    public class DebugWelcomePackage : Jalbelio.Base.LanmeLia
    {
        private WelcomePackageManager manager;

        void Start()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<WelcomePackageManager>>(this, delegate (StickyChannel.ProviderRequestAsync<WelcomePackageManager> e) {
                manager = e.instance;
            });

            AddDebugMethods();
        }

        private void AddDebugMethods()
        {
            EventBus.Instance.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "Welcome Package/Use local time",
                function = delegate ()
                {
                    // The flag is static, so it affects every WelcomePackageManager, not just the
                    // stored instance.
                    WelcomePackageManager.useLocalTime = true;
                }
            });
            EventBus.Instance.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "Welcome Package/Use server time",
                function = delegate ()
                {
                    WelcomePackageManager.useLocalTime = false;
                }
            });
            EventBus.Instance.Publish<DebugChannel.AddDebugFunction>(new DebugChannel.AddDebugFunction
            {
                name = "Welcome Package/Reset",
                function = delegate ()
                {
                    manager.Reset();
                }
            });
        }
    }
}
