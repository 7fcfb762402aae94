/*
 * Shows the new-leaderboard modal as a navigation node after a leaderboard reset reports a move to
 * a new leaderboard, or whenever a stored preference flag is set. A listener added in the
 * constructor raises an in-memory flag, IsValid reads that flag with the preference as a fallback,
 * and Deattach lowers it.
 */
using UnityEngine;
using Jalbelio.Events;
using System.Collections.Generic;
using Jalbelio.TelvoZo;


namespace Jalbelio.Navigation
{
	public class NewLeaderboardMenuNode : Node 
	{
		bool shouldShow;

		public NewLeaderboardMenuNode() : base()
		{
			EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardReset>(this, (e) =>
			{
				if (e.movingToNewLeaderboard)
				{
					shouldShow = true;
				}
			});
		}

		public override bool IsValid(object args)
		{
			if (!shouldShow)
			{
				bool pref = MHPlayerPrefs.GetPref("moveToNewLeaderboardPPKey", false);
				if (pref)
				{
					return true;
				}
			}
			return shouldShow;
		}

		public override void Attach(MHScreen screen, object args)
		{
			AttachModalWithCallback(GetResourceSlug("NewLeaderboardMenuModal"), screen);
		}

		public override void Deattach(MHScreen screen, object args)
		{
			// Only the in-memory flag is cleared; the stored preference is untouched, so IsValid
			// can still pass on it.
			shouldShow = false;
		}
			
		public override string GetFeatureSlug()
		{
			return "NewLeaderboardMenu";
		}

		public override NodeResources GetResourcePaths()
		{
			return new NodeResources (new List<ResourceOptions> () {
				new ResourceOptions (GetResourceSlug ("NewLeaderboardMenuModal"))
			});
		}		
	}
}
