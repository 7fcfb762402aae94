using AlraVex;
using Jalbelio.Events;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// First screen of a tournament. With the cooldown of a lost tournament still running it shows
    /// the cooldown (leaderboard lose) modal, and the tournament starts when that modal closes
    /// with the cooldown over; otherwise the tournament starts at once behind the dummy start
    /// screen. Valid only while no tournament is running.
    /// </summary>
    public class TournamentStartScreenNode : Node
    {
        private TournamentManager tm;

        public TournamentStartScreenNode() : base()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (StickyChannel.ProviderRequestAsync<BaseTournamentManager> ev) => tm = ev.instance as TournamentManager);
        }

        public override bool IsValid(object args)
        {
            return tm != null && !tm.IsTournamentStarted();
        }

        public override void Attach(MHScreen screen, object args)
        {
            if (tm.GetCooldownSecondsRemained() > 0)
            {
                AttachModalWithCallback(new FeatureSkinElementSlugs("LeaderboardLoseModal", "LeaderboardLose"), screen);
            }
            else
            {
                tm.StartNewTournament();
                AttachModalWithCallback(GetResourceSlug("DummyTournamentStart"), screen);
            }
        }

        public override void Deattach(MHScreen screen, object args)
        {
            if (!tm.IsTournamentStarted() && tm.GetCooldownSecondsRemained() == 0)
            {
                tm.StartNewTournament();
            }
        }

        public override string GetFeatureSlug()
        {
            return "TreeModal";
        }
    }
}
