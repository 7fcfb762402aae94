using AlraVex;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// The tournament tree between rounds. Built with endTransition it is the tree shown after the
    /// final was won, whose winner flies on to the tournament win screen.
    /// </summary>
    public class TournamentTreeNode : Node
    {
        private BaseTournamentManager tm;
        private bool endTransition;

        public TournamentTreeNode(bool endTransition = false) : base()
        {
            this.endTransition = endTransition;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) => tm = ev.instance);
        }

        /// <summary>
        /// The plain tree needs a running tournament, the end transition a finished one.
        /// </summary>
        public override bool IsValid(object args)
        {
            TournamentModel tournament = tm == null ? null : tm.GetCurrentTournamentModel() as TournamentModel;
            if (tournament == null)
            {
                return false;
            }
            return endTransition ? tournament.IsFinishedWithFinalePlayed() : tm.IsTournamentStarted();
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("TreeModal"), screen);
        }

        protected override void CustomModalSetup(GameObject contentInstance)
        {
            TreeViewModel tree = contentInstance.GetComponentInChildren<TreeViewModel>(true);
            if (tree != null)
            {
                tree.isWithTransition = endTransition;
            }
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "TreeModal";
        }
    }
}
