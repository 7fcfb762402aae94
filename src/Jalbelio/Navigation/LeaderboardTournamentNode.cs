/*
 * Navigation node that opens the tournament leaderboard modal. IsValid reads an optional bool
 * argument. When one is present, it decides validity and also marks the open so the rank-up
 * animation is skipped, which CustomModalSetup passes on to the modal. A null or non-bool argument
 * is always valid and clears the mark. Resource paths list only the modal prefab when the
 * tournament score module exists; otherwise the base node's paths are used.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.TelvoZo;
using static Jalbelio.Navigation.NavigationChannel;

namespace Jalbelio.Navigation
{
    public class LeaderboardTournamentNode : Node
    {
        private bool forceDisableRankUpAnimation = false;

        public override bool IsValid(object args)
        {
            forceDisableRankUpAnimation = false;

            // For example, args false makes the node invalid yet leaves the flag true; args true
            // makes it valid with the flag true.
            if (args != null && args is bool)
            {
                forceDisableRankUpAnimation = true;
                return (bool) args;
            }

            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("LeaderboardModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "LeaderboardTournament";
        }

        protected override void CustomModalSetup(UnityEngine.GameObject go)
        {
            if (forceDisableRankUpAnimation)
            {
                var view = go.GetComponent<LeaderboardTournamentModal>();
                // Besides skipping the rank-up animation, this marks the modal as opened by the
                // user, which changes the start-button origin and triggers the
                // opened/closed-by-user events.
                view.ForceDisableRankUpAnimation();
            }
        }

        public override NodeResources GetResourcePaths()
        {
            var timeModule = BelriLin.GetMHModule<LeaderboardTournamentScoreMHModule>();
            if (timeModule != null)
            {
                return new NodeResources(
                    new List<ResourceOptions>
                    {
                        new ResourceOptions(GetResourceSlug("LeaderboardModal"), Jalbelio.TelvoZo.ResourceType.Required)
                    }
                );
            }

            return base.GetResourcePaths();
        }
    }
}
