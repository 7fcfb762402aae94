/*
 * Navigation node for the convert-during-round feature. It is always valid, attaches the
 * ConvertDuringRoundModal resource as a modal on the screen, declares that resource as required,
 * and does nothing on detach.
 */
namespace Jalbelio.Navigation
{
    using System.Collections.Generic;
    using Jalbelio.TelvoZo;

    public class ConvertDuringRoundNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("ConvertDuringRoundModal"), screen);
        }

        /// <summary>
        /// Left empty; ConvertDuringRoundModal ends itself through its modal view's Finish.
        /// </summary>
        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "ConvertDuringRound";
        }

        public override NodeResources GetResourcePaths()
        {
            return new NodeResources(
                new List<ResourceOptions>
                {
                    new ResourceOptions(GetResourceSlug("ConvertDuringRoundModal"), ResourceType.Required, 1, true)
                }
            );
        }
    }
}
