/*
 * A navigation node for a modal that starts a practice match when attached. It receives the
 * tournament manager through the BaseTournamentManager provider event. It is valid only while no
 * tournament is started.
 */
using Jalbelio.Navigation;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;

namespace Jalbelio.Navigation
{
    public class PracticeTournamentStartScreenNode : Node
    {
        private TournamentManager tm;

        public PracticeTournamentStartScreenNode() : base()
        {
            // The as cast leaves tm null if the provided manager is not a TournamentManager.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) => tm = ev.instance as TournamentManager);
            hasModal = true;
        }

        public override bool IsValid(object args)
        {
            return !tm.IsTournamentStarted();
        }

        public override void Attach(MHScreen screen, object args)
        {
            // Without a manager it only logs. The modal below is still attached either way.
            if (tm == null)
            {
                UnityEngine.Debug.LogError("TournamentMetaScreenNode does not have tournamentManager");
            }
            else
            {
                // Called before the modal is attached, so the practice model already exists when
                // the modal opens.
                tm.StartPracticeMatch();
            }

            var res = GetResourceSlug("DummyTournamentStart", null);
            AttachModalWithCallback(res, screen);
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
