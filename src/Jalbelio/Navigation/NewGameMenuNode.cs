/*
 * Defines the navigation node for the new-game menu. It always reports itself valid, attaches the
 * NewGameMenuModal resource to the screen when attached and does nothing on detach. It declares
 * that same modal as its only required resource.
 */
using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.TelvoZo;
using static AlraVex.DrabeLia;

namespace Jalbelio.Navigation
{
    public class NewGameMenuNode : Node
    {
        public NewGameMenuNode() : base()
        {

        }

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug(typeof(NewGameMenuModal).Name), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "NewGameMenu";
        }

        public override NodeResources GetResourcePaths()
        {
            // Builds the slug the same way as Attach, so the resource declared here is the one
            // Attach opens.
            return new NodeResources(new List<ResourceOptions> { new ResourceOptions(GetResourceSlug(typeof(NewGameMenuModal).Name), ResourceType.Required, 1, true)});
        }
    }
}
