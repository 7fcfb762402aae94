/*
 * Navigation node that accepts any arguments and, on attach, loads the detective_magic_ftue_modal
 * resource as a modal on the given screen; detaching and custom setup do nothing.
 */
using Jalbelio.DashboardEvents;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class DetectiveMagicFTUENode : Node
    {
        public DetectiveMagicFTUENode() { }

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("detective_magic_ftue_modal"), screen);
        }

        public override void Deattach(MHScreen screen, object args) { }

        protected override void CustomModalSetup(GameObject go) { }

        public override string GetFeatureSlug()
        {
            return "DashboardEvents";
        }
    }
}
