
/*
 * Navigation node that is always valid, opens the "detective_magic_modal" resource as a modal on
 * the given screen, does nothing on detach and reports "DashboardEvents" as its feature.
 */
namespace Jalbelio.Navigation
{
    public class DetectiveMagicNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("detective_magic_modal"), screen);
        }

        public override void Deattach(MHScreen screen, object args) { }

        protected override void CustomModalSetup(UnityEngine.GameObject go) { }

        public override string GetFeatureSlug()
        {
            return "DashboardEvents";
        }
    }
}
