/*
 * Navigation node that opens the generic gift pop-up: it accepts any arguments, attaches the
 * ShopModals/GiftModal skin element as a modal, and has nothing to undo on detach.
 */
using UnityEngine;
using Jalbelio.Shops.Gift;
using Jalbelio.Navigation;

namespace Jalbelio.Navigation
{
    public class GiftModalNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }
        
        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(new FeatureSkinElementSlugs("ShopModals", "GiftModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "GiftModalNode";
        }
    }
}
