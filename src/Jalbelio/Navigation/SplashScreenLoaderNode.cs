/*
 * Navigation node that attaches the modal found under its "modal" resource slug, and after its
 * first detach reports itself invalid, so each node instance offers the splash only once.
 */
namespace Jalbelio.Navigation
{
    /// <summary>
    /// Show a SplashScreenLoader bottleneck modal when needed
    /// </summary>
    public class SplashScreenLoaderNode : Node
    {
        bool shown;


        public override bool IsValid(object args)
        {
            return !shown;
        }

        public override void Attach(MHScreen screen, object args)
        {
            this.screen = screen;

            AttachModalWithCallback(GetResourceSlug("modal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
            shown = true;
        }

        public override string GetFeatureSlug()
        {
            return "SplashScreenLoader";
        }
    }
}
