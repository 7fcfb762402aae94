using Jalbelio.Navigation;

namespace Jalbelio.SendFeedback
{
    /// <summary>
    /// The "send us feedback" modal opened from the settings and extended menus.
    /// </summary>
    public class SendUsFeedbackNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("SendUsFeedbackModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "SendUsFeedback";
        }
    }
}
