/*
 * Adds Update Gift debug menu entries for resetting the app update gift and forcing its modal
 * open. Start runs the base start first, then stores the manager delivered by the provider event,
 * and both entries act on that stored instance when chosen.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio.Events;

namespace Jalbelio.Shops.Gift
{
    public class DebugUpdateGift : Jalbelio.Base.LanmeLia
    {
        private AppUpdateGiftManager manager;

        void Start()
        {
            base.Start();

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AppUpdateGiftManager>>(this, delegate (StickyChannel.ProviderRequestAsync<AppUpdateGiftManager> e) {
                this.manager = e.instance;
            });

            this.AddDebugMethods();
        }

        private void AddDebugMethods()
        {
            // Published through the instance's own eventBus field, while the sibling debug classes
            // use EventBus.Instance.
            this.eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Update Gift/Reset",
                function = delegate ()
                {
                    this.manager.Reset();
                }
            });

            this.eventBus.Publish(new DebugChannel.AddDebugFunction
            {
                name = "Update Gift/Open Modal",
                function = delegate ()
                {
                    this.manager.ForceShowModal();
                }
            });
        }
    }
}
