/*
 * Navigation node that is always valid. On attach it opens the stats modal from the "MyStatsModal"
 * resource slug, which it also declares as a required resource so the resource is available before
 * the modal is attached. Detaching does nothing.
 */
using Jalbelio.Framework.Modules;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Modals;
using static Jalbelio.Events.ModalChannel;

namespace Jalbelio.MyStats
{
    public class MyStatsNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        /// <summary>
        /// The slug must match the one declared in GetResourcePaths.
        /// </summary>
        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(
                GetResourceSlug("MyStatsModal"),
                screen
            );
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "MyStatsModal";
        }

        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> requiredResources = new List<ResourceOptions>()
            {
                new ResourceOptions( GetResourceSlug("MyStatsModal"), ResourceType.Required, 1, true)
            };

            return new NodeResources(requiredResources);
        }
    }
}
