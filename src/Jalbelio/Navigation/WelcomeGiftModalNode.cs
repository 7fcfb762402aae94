/*
 * Navigation node that shows the welcome gift pop-up only when the gift manager allows it and the
 * welcome_gift FTUE step is exactly 1. The FTUE storage and the manager arrive through provider
 * events after construction, so IsValid answers false until both are set. IsValid also records the
 * open source, which Attach later hands to the manager, and the manager then grants the gift and
 * advances the step.
 */
using UnityEngine;

using Jalbelio.Shops.Gift;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Framework.FTUE;
using Jalbelio.CIL;

namespace Jalbelio.Navigation
{
    public class WelcomeGiftModalNode : Node
    {
        private IFtueStorage ftueStorage;
        private WelcomeGiftManager giftManager;

        /// <summary>
        /// Kept between calls: when IsValid gets arguments that are not a Source, the last recorded
        /// value, or Automatically, is reused.
        /// </summary>
        private ShopChannel.WelcomeGiftModalOpened.Source modalOpenSource = ShopChannel.WelcomeGiftModalOpened.Source.Automatically;

        public WelcomeGiftModalNode() : base()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate (StickyChannel.ProviderRequestAsync<IFtueStorage> e) {
                this.ftueStorage = e.instance;
            });
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<WelcomeGiftManager>>(this, delegate (StickyChannel.ProviderRequestAsync<WelcomeGiftManager> e) {
                this.giftManager = e.instance;
            });
        }

        public override bool IsValid(object args)
        {
            var canPresent = false;
            var ftueStep = -1;

            if (args != null && args is ShopChannel.WelcomeGiftModalOpened.Source)
            {
                this.modalOpenSource = (ShopChannel.WelcomeGiftModalOpened.Source)args;
            }

            if (ftueStorage != null)
            {
                ftueStep = ftueStorage.GetStepFor("welcome_gift");
            }

            if (giftManager != null)
            {
                canPresent = giftManager.IsValid();
            }
        
            // Step 1 is set by the manager when the alert icon is shown; a missing storage leaves
            // -1, so the check fails.
            return canPresent && ftueStep == 1;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(new FeatureSkinElementSlugs("ShopModals", "WelcomeGiftModal"), screen);
            this.giftManager.WelcomeGiftModalOpened(modalOpenSource);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "WelcomeGiftModalNode";
        }
    }
}
