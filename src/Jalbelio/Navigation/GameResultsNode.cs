/*
 * Navigation node that attaches the GameResults modal to a screen and declares it as a required
 * resource, reporting itself invalid when the tournament manager's game result is Forfeit.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class GameResultsNode : Node
    {
        public GameResultsNode() : base() {}

        public override bool IsValid(object args)
        {
            bool isValid = true;
            // isValid can only become false if this listener fires during AddListener, because the
            // method returns right afterwards; a later callback changes nothing.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, ev => { if(ev.instance.GetGameResult().GetResult() == ResultType.Forfeit){ isValid = false;}});
            return isValid;
        }

        public override void Attach(MHScreen screen, object args)
        {
            this.screen = screen;
            AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(), "GameResults", null), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "GameResults";
        }

        public override NodeResources GetResourcePaths()
        {
            return new NodeResources
            (
                new List<ResourceOptions> {
                    new ResourceOptions(GetResourceSlug("GameResults", null), ResourceType.Required, 1, true),
                }
            );
        }
    }
}
