/*
 * Navigation node for the UniqueActiveSession feature. It declares the required "Modal" resource
 * and attaches it as a modal on the screen, and on detach removes bus listeners registered for
 * this node.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;

namespace Jalbelio.UniqueActiveSession
{
    public class UniqueActiveSessionNode : Node
    {
        /// <summary>
        /// No condition is checked, so the node is valid for any arguments.
        /// </summary>
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("Modal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override string GetFeatureSlug()
        {
            return "UniqueActiveSession";
        }

        public override NodeResources GetResourcePaths()
        {
            return new NodeResources(new List<ResourceOptions>()
            {
                new ResourceOptions(GetResourceSlug("Modal"), ResourceType.Required)
            });
        }
    }
}
