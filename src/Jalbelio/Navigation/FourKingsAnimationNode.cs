/*
 * Navigation node that opens the four kings animation modal only after a game won with result
 * Won4K. The constructor listens for the BaseTournamentManager provider, and IsValid returns false
 * until the manager has arrived, when there is no result, or when skipAnimations is set. Attach
 * opens the modal, and Deattach drops the listeners. The node preloads 52 pooled 3DCard prefabs
 * for the cards that the animation player spawns.
 */
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Modals;
using System.Collections.Generic;


namespace Jalbelio.Navigation
{
    public class FourKingsAnimationNode : Node
    {
        private BaseTournamentManager tm;
        private bool skipAnimations;

        public FourKingsAnimationNode()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                ev => { tm = ev.instance; });
        }

        public override bool IsValid(object args)
        {
            if (skipAnimations)
            {
                return false;
            }

            bool isWon4KResult = false;

            if (tm != null)
            {
                IEndGameResult result = tm.GetGameResult();

                if (result == null)
                {
                    return false;
                }

                isWon4KResult = result.GetResult() == ResultType.Won4K;
            }

            return isWon4KResult;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // The modal is destroyed as soon as the node detaches, and the exit transition is
            // skipped.
            destroyModalImmediatelyAtDetach = true;
            ignoreExitTransition = true;

            AttachModalWithCallback(GetResourceSlug("4KingsAnimationModal", null), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override NodeResources GetResourcePaths()
        {
            // The 52 pooled 3DCard instances are loaded ahead of time, so spawning cards later
            // draws from the pool.
            return new NodeResources(new List<ResourceOptions>()
            {
                new ResourceOptions(GetResourceSlug("3DCard", null), ResourceType.Pooled, 52, true),
            });
        }

        public override string GetFeatureSlug()
        {
            return "4kingsAnimation";
        }
    }
}
