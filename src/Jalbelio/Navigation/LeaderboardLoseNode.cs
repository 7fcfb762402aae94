/*
 * Navigation node for the leaderboard-lose modal. Its constructor subscribes to the sticky
 * tournament-manager provider, IsValid decides whether the node applies, and Attach opens the
 * modal with callbacks.
 */
using UnityEngine;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
	public class LeaderboardLoseNode : Node
	{
		private AlraVex.TournamentManager tournamentManager;

		public LeaderboardLoseNode() :
			base()
		{
			ignoreExitTransition = true;

			EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(
			this,
			delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager> ev) {
				// The as-cast leaves the field null when the provided manager is not a
				// TournamentManager; IsValid then throws.
				tournamentManager = ev.instance as AlraVex.TournamentManager;
			});
		}

		public override bool IsValid(object args)
		{
			// A bool argument decides validity directly and skips the cooldown lookup entirely.
			if (args is bool)
			{
				return (bool) args;
			}

			if (tournamentManager == null)
			{
				throw new UnityEngine.UnityException("TournamentCooldownNode ProviderRequest did not returned tournamentManager");
			}

			// Valid only while cooldown time is left; for example, 0 seconds remaining gives
			// false.
			return tournamentManager.GetCooldownSecondsRemained() > 0;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("LeaderboardLose"), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{
		}

		public override string GetFeatureSlug()
		{
			return ("LeaderboardLoseModal");
		}
	}
}
