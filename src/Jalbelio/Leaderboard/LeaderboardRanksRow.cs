/*
 * Holds one leaderboard entry as the server sent it: rank, points, previous rank and points, and
 * player identity. Each display value comes in a before-animation and after-animation pair. The
 * constructor seeds both sides of each pair from the current values, then SetValuesBeforeAnim
 * moves the before side to the old rank and points when an old rank exists. GetDummyPlayer builds
 * and caches a player object from the row's identity fields.
 */
using System;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
	public class LeaderboardRanksRow : Base.BelriLin, ICloneable
	{
		public int oldRank;
		AlraVex.Player dummyPlayer;

		public int orderInModalBeforeAnim;
		public int orderInModalAfterAnim;
		public int visibleRankBeforeAnim;
		public int visibleRankAfterAnim;
		public long visiblePointsBeforeAnim;
		public long visiblePointsAfterAnim;

		public int visibleRewardAmountBeforeAnim;
		public int visibleRewardAmountAfterAnim;
		public int visibleSecondaryRewardAmountBeforeAnim;
		public int visibleSecondaryRewardAmountAfterAnim;


		public LeaderboardRanksRow (string fbid, int rank,int oldRank,long points, long oldPoints, int countryId, string name, bool isUser,int orderInServerData, string ldbId)
		{
			this.fbid = fbid;
			this.name = name;
			this.isUser = isUser;
			this.countryId = countryId;
			this.ldbId = ldbId;

			this.oldRank = oldRank;
			// The chained assignment gives both animation sides the current rank, order and
			// points; only SetValuesBeforeAnim below replaces the before side.
			this.rank = visibleRankBeforeAnim = visibleRankAfterAnim = rank;
			this.orderInServerData = orderInModalBeforeAnim = orderInModalAfterAnim = orderInServerData;
			this.points =visiblePointsBeforeAnim = visiblePointsAfterAnim = points ;

			// Only the user's row keeps the server's oldPoints; other rows reuse current points.
			// Example: a non-user row with rank 5, oldRank 7 and points 100 ends with
			// visibleRankBeforeAnim 7 but visiblePointsBeforeAnim 100.
			if(isUser)
				this.oldPoints = oldPoints;
			else
				this.oldPoints = points;

			// This must run after oldRank and oldPoints are assigned above, since it reads both.
			SetValuesBeforeAnim ();	
		}

		public int rank { get; private set; }
		public int orderInServerData { get; set; }
		public long points{ get; private set;}
		public long oldPoints{get; private set;}
		public int countryId { get; private set;}
		public string fbid {get; private set; }
		public string name {get; private set; }
		public bool isUser{ get; private set; }
		public string ldbId { get; private set; }

		public void SetValuesBeforeAnim ()
		{
			if (HasOldRank ()) 
			{
				visibleRankBeforeAnim = oldRank;
				visiblePointsBeforeAnim = oldPoints;
			}
		}

		public bool HasOldRank()
		{
			// An oldRank of zero or below counts as no previous rank, so the before-animation
			// values stay equal to the current ones.
			return oldRank > 0;
		}

		/// <summary>
		/// Returns bool is the user has improved his rank ( decreased number).
		/// </summary>
		/// <returns><c>true</c>, if the rank improved, <c>false</c> otherwise.</returns>
		public bool IncreasedInRank()
		{
			// A lower number is a better rank: oldRank 8 and rank 3 gives true, while oldRank 0
			// always gives false.
			return (HasOldRank() && oldRank > rank);
		}

		public AlraVex.Player GetDummyPlayer()
		{
			// The player is built once on first call and cached; its name gets the "_ldb" suffix.
			if (dummyPlayer == null) {
				dummyPlayer = new AlraVex.Player (name + "_ldb");
				dummyPlayer.SetCountry (countryId);
				dummyPlayer.SetFacebookId (fbid);
				dummyPlayer.isLdbPlayer = true;
				dummyPlayer.SetPhotoPath (FacebookManager.BuildAvatarFacebookUrl (fbid));
			}
			return dummyPlayer;
		}

		public override string ToString ()
		{
			return string.Format ("[LeaderboardRanksRow: rank={0}, oldRank={1}, orderInServerData={2}, points={3}, countryId={4}, fbid={5}, name={6}, isUser={7}]", rank, oldRank, orderInServerData, points, countryId, fbid, name, isUser);
		}

		public object Clone()
		{
			// Cloning goes through the constructor, so the order and visible fields are recomputed
			// from the data rather than copied. The cached dummy player is not carried over.
			return new LeaderboardRanksRow (fbid, rank, oldRank, points, oldPoints, countryId, name, isUser, orderInServerData, ldbId);
		}
	}



}
