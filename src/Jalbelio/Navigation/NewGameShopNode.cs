/*
 * Navigation node for the new-game shop. It is valid for any arguments and attaches the
 * NewGameShopModal resource as a modal with a callback. It does nothing on detach, and it declares
 * that modal as its single required resource.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
    public class NewGameShopNode : Node
    {
        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // The slug matches the one declared in GetResourcePaths, so the attached modal is the
            // resource listed as required.
            AttachModalWithCallback(GetResourceSlug("NewGameShopModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "NewGameShop";
        }
  
        public override NodeResources GetResourcePaths()
        {
            List<ResourceOptions> all = new List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug("NewGameShopModal"), ResourceType.Required, 1, true)
            };

            return new NodeResources(all);
        }
    }
}
