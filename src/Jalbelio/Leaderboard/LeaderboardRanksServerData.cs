using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

namespace Jalbelio.Leaderboard
{
	/// <summary>
	/// Parsed leaderboard for one type: the full server list, a window of up to three rows around
	/// the user for the rank-up modal, and reset/version timing.
	/// </summary>
	public class LeaderboardRanksServerData : Base.BelriLin
	{
		private int secondsTimeWhenFecthed;
		private int version_payload_seconds;
		private int version_payload_version;
		private int last_version_rank;
		private long last_version_points;
		private int last_version_magic_reward;
		private int last_version_version;

		public LeaderboardRanksServerData (LeaderboardTypes.Types type, JSONNode serverResponse, bool switchPointsAndRank = true)
		{
			this.leaderboardType = type;
			this.serverRanks = ParseRanksJson (serverResponse, "players");
			// Parsing has to come first, because the window is picked from serverRanks.
			this.modalRanks3 = ProcessRanksForAnimations (3, serverRanks, switchPointsAndRank);
			// Whole seconds since startup; GetSecondsUntilReset counts down from this point.
			secondsTimeWhenFecthed  = (int)Time.realtimeSinceStartup;
			GetPayloadsFromJson (serverResponse);
		}

		public LeaderboardRanksServerData(LeaderboardTypes.Types type, List<LeaderboardRanksRow> serverRanks, int resetSeconds = 0, int version = 0)
		{
			this.leaderboardType = type;
			this.serverRanks = serverRanks;
			this.modalRanks3 = ProcessRanksForAnimations (3, this.serverRanks);
			secondsTimeWhenFecthed = (int)Time.realtimeSinceStartup;
			this.version_payload_seconds = resetSeconds;
			this.version_payload_version = version;
		}

		public LeaderboardTypes.Types leaderboardType { get; private set; }
		public List<LeaderboardRanksRow> serverRanks  { get; private set;}
		public List<LeaderboardRanksRow> modalRanks3  { get; private set;}

		/// <summary>
		/// This function parses the leaderboard data from data json.
		/// WARINING!! tis function automatically removes duplicate current user leaderboardrow entries, beacause of a android bug
		/// </summary>
		/// <returns>The ranks json.</returns>
		/// <param name="serverResponse">Server response.</param>
		/// <param name="dataField">Data field.</param>
		protected virtual List<LeaderboardRanksRow> ParseRanksJson (JSONNode serverResponse, string dataField)
		{
			if (serverResponse == null)
				throw new UnityException ("LDB JSON for request is empty!");

			List<LeaderboardRanksRow> serverRanks = new List<LeaderboardRanksRow> ();
			// The list must be at data.<dataField>; a missing array throws instead of returning an
			// empty list.
			JSONArray playerList = serverResponse ["data"] [dataField].AsArray;

			if (playerList == null)
				throw new UnityException ("LDB JSON for request is malformed." + serverResponse.ToString());

			int loginOrder = 0;

			List<string> requiredFields = new List<string>() {"fbid", "name", "rank", "points", "isMe", "country"};

			// A row missing any required field is logged and skipped, and gets no loginOrder, so
			// the orders of kept rows stay contiguous from 0.
			foreach (JSONNode player in playerList) {
		
				bool validData = true;
				foreach (string entryString in requiredFields) {
					if (player [entryString] == null) {
						Logger.Error ("LDB Cannot find field " + entryString + " in " + player.ToString ());
						validData = false;
					}
				}
				if (!validData)
					continue;

				// oldRank, oldPoints and ldbid are optional; when absent, AsInt gives 0, and 0
				// means no old rank.
				serverRanks.Add (new LeaderboardRanksRow (player ["fbid"], player ["rank"].AsInt, player ["oldRank"].AsInt, player ["points"].AsLong, player ["oldPoints"].AsInt, player ["country"].AsInt, player ["name"], player ["isMe"].AsBool, loginOrder,player["ldbid"]));
				loginOrder++;
			}

			//Find an fix duplicate user entry bug (android)
			List<LeaderboardRanksRow> userRows = new List<LeaderboardRanksRow>();
			for(int i = 0; i < serverRanks.Count; ++i)
			{
				if(serverRanks[i].isUser)
					userRows.Add ( serverRanks[i] );
			}

			// When several isMe rows come back, only rows with both oldPoints and oldRank at zero
			// are dropped. If every user row is zero, the first is kept. Remaining rows are then
			// renumbered so orderInServerData matches the list index.
			if (userRows.Count > 1) 
			{
				List<LeaderboardRanksRow> zeroUserRows = new List<LeaderboardRanksRow>();
				//There should be only one zeropoints row, this is the real one, but find bothe of them...
				for(int i = 0; i < userRows.Count; ++i)
				{
					if (userRows[i].oldPoints == 0 && userRows[i].oldRank == 0)
						zeroUserRows.Add(userRows[i]);
				}

				//If both of th rows are zerorow, we have to keep one, in case of not zeroran rows, remove both
				int startIndex = 0;
				if(zeroUserRows.Count == userRows.Count)
					startIndex = 1;

				for(int i = startIndex; i < zeroUserRows.Count; ++i)
				{
					serverRanks.Remove(zeroUserRows[i]);
				}

				for(int i = 0; i < serverRanks.Count; ++i)
				{
					serverRanks[i].orderInServerData = i;
				}
			}

			return serverRanks;
		}

		void GetPayloadsFromJson (JSONNode serverResponse)
		{
			if (IsResetable())
			{
				// Read before the null checks, so a missing field is still logged and also yields
				// 0.
				version_payload_seconds = serverResponse["data"]["version_payload"]["reset_at"].AsInt;
				version_payload_version = serverResponse["data"]["version_payload"]["version"].AsInt;

				if(serverResponse["data"]["version_payload"]["reset_at"] == null)
					Logger.Error("LDB cannot find data in json version_payload.reset_at");

				if(serverResponse["data"]["version_payload"]["version"] == null)
					Logger.Error("LDB cannot find data in json version_payload.version");


				// A negative reset time throws, and the constructor fails with it.
				if (version_payload_seconds <0)
					throw new UnityException ("Leaderboard sent old data, did not reset properly?"+ leaderboardType + " " + ConfigManager.ConfigMain.Leaderboard_game + " " + ConfigManager.ConfigMain.App_name );

				//if both are > 0 then they are set, otherwise they are not set, as they are not needed
				last_version_rank = serverResponse["data"]["last_version"]["rank"].AsInt;
				last_version_points = serverResponse["data"]["last_version"]["points"].AsLong;
				last_version_magic_reward = serverResponse["data"]["last_version"]["reward"].AsInt;
				last_version_version = serverResponse["data"]["last_version"]["version"].AsInt;
			} 
		}

		public bool HasRanks(int atLeast = 2)
		{
			return serverRanks.Count >= atLeast;
		}

		public bool UserIsInLeaderboard()
		{
			// Only the modal window is searched; it holds the user when the user is in
			// serverRanks.
			LeaderboardRanksRow r = GetUserRow (modalRanks3);

			return r != null;
		}

		public bool UserIsInLeaderboardAndHasRankUpAnimation()
		{
			LeaderboardRanksRow r = GetUserRow (modalRanks3);

			if (r == null)
				return false;

			// The orders differ only when a rank-up swap ran in ProcessRanksForAnimations.
			return r.orderInModalBeforeAnim != r.orderInModalAfterAnim;
		}

		public LeaderboardRanksRow GetUserRow(List<LeaderboardRanksRow> ranks)
		{
			LeaderboardRanksRow r = null;

			foreach (LeaderboardRanksRow row in ranks) {
				if(row.isUser ){
					// A second isMe row throws, so duplicates must be removed during parsing.
					if (r == null) 
						r = row;
					else
						throw new UnityException ("Duplicate isMe entry found in server data leaderboard");
				}
			}
			return r;
		}

		public LeaderboardRanksRow GetRowByOrderBeforeAnim(int orderBeforeAnim, List<LeaderboardRanksRow> ranks)
		{ 
			foreach (LeaderboardRanksRow row in ranks) {
				if (row.orderInModalBeforeAnim == orderBeforeAnim)
					return row;
			}
			return null;
		}

		/// <summary>
		/// This function parses server ranks data to
		/// </summary>
		/// <param name="maxRanksTokeep">Max rank count to keep, must be more than 0</param>

		/// <param name="ranksToParse">Ranks to parse, includes current user row</param>
		/// <param name="switchPointsAndRank">Should points and positions animation inside the ranking ralk list be switched, true as default</param>
		/// <returns>List of ranks containing the user and other ranks up to maxRanksToKeep count</returns>
		protected List<LeaderboardRanksRow> ProcessRanksForAnimations(int maxRanksTokeep, List<LeaderboardRanksRow> ranksToParse, bool switchPointsAndRank = true, bool putUserInLastPlace= true)
		{
			// Picks the user's row plus nearby rows, nearest first, alternating above and below:
			// offsets -1, 1, -2, 2, and so on. With three rows the user is usually in the middle.
			if (maxRanksTokeep < 1)
				throw new UnityException ("Bad developer detected");

			//Ranks that will be placed just in front of user
			List<LeaderboardRanksRow> frontRanks = new List<LeaderboardRanksRow> ();
			//Ranks tha will be placed behind user
			List<LeaderboardRanksRow> behindRanks = new List<LeaderboardRanksRow> ();

			List<LeaderboardRanksRow> result = new List<LeaderboardRanksRow> ();

			LeaderboardRanksRow currentRow = GetUserRow (ranksToParse);
			if (currentRow != null) {
				// Every kept row is a clone, so the animation fields set here never touch
				// serverRanks.
				currentRow = (LeaderboardRanksRow)currentRow.Clone ();
				result.Add (currentRow);
			} else {
				return result;
			}
			
			if (maxRanksTokeep == 1) {
				return result;
			}

			LeaderboardRanksRow tempRow;
			int offset = -1;
			int offsetSign = (int)Mathf.Sign ((float)offset);
			int counter = 1;
			int tempIndex;

			//NOTE!!! offset will grow bigger when it loops until the sign changes, force offset below -1, to get sizes -1,1,-2,2,-3...
			while (result.Count < maxRanksTokeep && counter < ranksToParse.Count) {

				// Uses orderInServerData as a list index, so the rows' orders must match their
				// index in ranksToParse.
				tempIndex = currentRow.orderInServerData + offset;

				if (tempIndex >= 0 && tempIndex < ranksToParse.Count) {
					tempRow = (LeaderboardRanksRow)ranksToParse [tempIndex].Clone ();
					counter++;
					if (offset < 0) {
						frontRanks.Insert (0, tempRow);
						result.Insert (0, tempRow);
					} else {
						behindRanks.Add (tempRow);
						result.Add (tempRow);
					}
				}

				// Offset goes -1, 1, then since 1 has the wrong sign it flips to -1 and is pushed
				// to -2, then 2, and so on.
				offset = offset * -1;
				if (Mathf.Sign (offset) == offsetSign) {
					// make offset a extra bigger if it has same sign as the first round
					offset = offsetSign * (Mathf.Abs (offset) + 1);
				}
			}
			// luupataa
			for (int tempIndex2 = 0; tempIndex2 < result.Count; tempIndex2++) {
				// Once the window is set, each row's modal order is its index, both before and
				// after the animation.
				result [tempIndex2].orderInModalBeforeAnim = result [tempIndex2].orderInModalAfterAnim = tempIndex2;
			}

			// sorting, if person is promoted
			// current row gets ranking places, other ranked players position of old ranked players


			if (currentRow.IncreasedInRank () && behindRanks.Count > 0) {
				if(putUserInLastPlace)
				{
					// The user starts in the last slot and takes that row's start values. Each row
					// behind then starts one slot higher, at the slot just above where it ends.
					HelperSwitchAnimationRowsBefore (currentRow, result [result.Count - 1], switchPointsAndRank);
					for (int i = 0; i < behindRanks.Count; i++) {
						HelperSwitchAnimationRowsBefore (behindRanks [i], result [currentRow.orderInModalAfterAnim + i], switchPointsAndRank);
					}
				}
				else
				{
					//make a temp copy of result
					List<LeaderboardRanksRow> tempSorted = new List<LeaderboardRanksRow>(result);
					// sorting the tempCopy by old points, descending
					tempSorted.Sort((LeaderboardRanksRow x, LeaderboardRanksRow y) => {
						// Sorted by old points, highest first; the user's index there is where the
						// user starts.
						return -x.oldPoints.CompareTo(y.oldPoints);
					});

					int movedIndex = tempSorted.IndexOf(currentRow);
					int orignalIndex = result.IndexOf(currentRow);

					if(movedIndex <= orignalIndex)
					{
						Debug.LogWarning(string.Format("Sorting leaderboard ranks failed. New position {0}({2}) in lower or equal than old position {1}({3})! ", orignalIndex, movedIndex, currentRow.points, currentRow.oldPoints));
						// If the old-points index is not below the current one, the user starts
						// from the last slot.
						movedIndex = tempSorted.Count -1;
					}

					HelperSwitchAnimationRowsBefore (currentRow, result [movedIndex], switchPointsAndRank);
					for (int prefix = orignalIndex+1; prefix <= movedIndex; prefix++) {
						HelperSwitchAnimationRowsBefore (result [prefix], result [prefix-1], switchPointsAndRank);
					}
				}
			}
			return result;
		}

		private void HelperSwitchAnimationRowsBefore(LeaderboardRanksRow rowA, LeaderboardRanksRow rowB, bool switchPointsAndRank = true)
		{
			// Only start values are changed. End values stay as they are, and rowB must already
			// have its final values.
			rowA.orderInModalBeforeAnim = rowB.orderInModalAfterAnim;

			if (switchPointsAndRank) {
				rowA.visiblePointsBeforeAnim = rowB.visiblePointsAfterAnim;
				rowA.visibleRankBeforeAnim = rowB.visibleRankAfterAnim;
			}else{

				if(!rowA.isUser)//if we are moving others than current user , then only rank should be changed
					rowA.visibleRankBeforeAnim = rowB.visibleRankAfterAnim;
			}
		}

		public int GetCurrentVersion()
		{
			return version_payload_version;
		}


		public bool IsResetable()
		{
			return LeaderboardTypes.IsResetable (leaderboardType);
		}

		/// <summary>
		/// Gets the seconds until reset, zero means the ldb has already resetted or could not reset.
		/// </summary>
		/// <returns>The seconds until reset.</returns>
		public int GetSecondsUntilReset() 
		{
			if (IsResetable()) 
			{
				// Example: reset_at 600 and 100 seconds since the fetch gives 500; it stops at 0.
				int secondsFromRequest = (int)Time.realtimeSinceStartup - secondsTimeWhenFecthed;
				int secondsRemaining = version_payload_seconds - secondsFromRequest;
				return Mathf.Max(0, secondsRemaining);
			}
			return 0 ;
		}

		/// <summary>
		/// Determines whether this instance is from last version.
		/// </summary>
		/// <returns><c>true</c> if this instance is from last version; otherwise, <c>false</c>.</returns>
		public bool IsFromLastVersion()
		{
			return GetSecondsUntilReset() > 0;
		}

		public int GetLastVersionRank()
		{
			return last_version_rank;
		}

		public long GetLastVersionPoints()
		{
			return last_version_points;
		}

		public bool HasLastVersionData()
		{
			// Both must be positive; the server leaves them at zero when there is no previous
			// version.
			return last_version_rank > 0 && last_version_points >0;
		}

		public int GetLastVersionVersion()
		{
			return last_version_version;
		}

		public int GetLastVersionReward()
		{
			return last_version_magic_reward;
		}

		public int? GetCurrentVersionRank()
		{
			LeaderboardRanksRow r = GetUserRow (modalRanks3);
			if (r == null)
				return null;
			return r.rank;
		}

		public long? GetCurrentVersionPoints()
		{
			LeaderboardRanksRow r = GetUserRow (modalRanks3);
			if (r == null)
				return null;
			return r.points;
		}

		public List<LeaderboardRanksRow> ClearPlayersUnderRank(int rank, List<LeaderboardRanksRow> rows)
		{
			List<LeaderboardRanksRow> retVal = new List<LeaderboardRanksRow> ();
			if (rows != null && rows.Count > 0) {
				foreach (var row in rows) {
					if (row.rank >= rank) {
						retVal.Add (row);
					}
				}
			}
			for (int i = 0; i < retVal.Count; i++) {
				// Renumbered from 0 to match the new list, which ProcessRanksForAnimations needs.
				// These are the same row objects, so they change in place.
				retVal [i].orderInServerData = i;
			}
			return retVal;
		}

		public bool RanksContainsRank(int rank, List<LeaderboardRanksRow> rows)
		{
			foreach (var row in rows) {
				if (row.rank == rank)
					return true;
			}
			return false;
		}

		public bool RanksContainsRank(LeaderboardRanksRow rank, List<LeaderboardRanksRow> rows)
		{
			foreach (var row in rows) {
				if (row == rank)
					return true;
			}
			return false;
		}

		public virtual List<LeaderboardRanksRow> GetRanksRowsFromAll()
		{
			return modalRanks3;
		}

		public void LogRanks(List<LeaderboardRanksRow> ranks)
		{
			foreach(var row in ranks)
			{
				Debug.Log (row.ToString ());
			}
		}
	}
}
