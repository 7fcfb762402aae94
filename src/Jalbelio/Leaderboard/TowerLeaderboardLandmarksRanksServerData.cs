/*
 * Extends the base rank data with landmark rows parsed from data.landmarks and an older ranking
 * from players_old, for the before and after states of the leaderboard animation. The constructor
 * runs after the base has parsed the response. When any landmark exists, it takes the passed
 * landmark, the one with the largest rank number, and builds modalRanks4Old from the players_old
 * rows reduced by that rank. The query methods then compare the user row against first place or
 * the passed landmark.
 */
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Events;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
	public class TowerLeaderboardLandmarksRanksServerData : TowerLeaderboardRanksServerData
	{
		public List<LeaderboardRanksRow> leaderboardLandmakrs { get; private set; }
		public List<LeaderboardRanksRow> modalRanks4Old { get; protected set; }

		public LeaderboardRanksRow leaderboardLandmarkPassed;

		public TowerLeaderboardLandmarksRanksServerData(LeaderboardTypes.Types type, JSONNode serverResponse) : base(type, serverResponse)
		{
			leaderboardLandmakrs = ProcessLeaderboardLandmarks(serverResponse);

			// With no landmarks, leaderboardLandmarkPassed and modalRanks4Old stay null, which
			// OldRanksAvailable and HasLandmarkPassedInNewData treat as absent.
			if (leaderboardLandmakrs != null && leaderboardLandmakrs.Count > 0)
			{
				leaderboardLandmarkPassed = ProcessLeaderboardLandmarkPassed(leaderboardLandmakrs);

				var oldServerData = ClearPlayersUnderRank(leaderboardLandmarkPassed.rank, ParseRanksJson(serverResponse, "players_old"));
				modalRanks4Old = ProcessRanksForAnimationsOld(oldServerData);
			}
		}

		protected List<LeaderboardRanksRow> ProcessRanksForAnimationsOld(List<LeaderboardRanksRow> rawRanks)
		{
			if (rawRanks != null && rawRanks.Count > 0)
			{
				var processedRank = ProcessRanksForAnimations(4, rawRanks, false, false);

				// Requires leaderboardLandmarkPassed to be set. If that landmark is not among the
				// four processed rows, it replaces the first row with both orders set to 0, so the
				// old view shows it at the top.
				if (RanksContainsRank(leaderboardLandmarkPassed.rank, processedRank))
				{
					return processedRank;
				}

				leaderboardLandmarkPassed.orderInModalAfterAnim = 0;
				leaderboardLandmarkPassed.orderInModalBeforeAnim = 0;
				processedRank[0] = leaderboardLandmarkPassed;

				return processedRank;
			}

			return rawRanks;
		}

		protected LeaderboardRanksRow ProcessLeaderboardLandmarkPassed(List<LeaderboardRanksRow> leaderboardLandmakrs)
		{
			LeaderboardRanksRow row = null;
			if (leaderboardLandmakrs != null && leaderboardLandmakrs.Count > 0)
			{
				foreach (var rankRow in leaderboardLandmakrs)
				{
					if (row == null)
					{
						row = rankRow;
					}
					else
					{
						// Keeps the largest rank value, which is the lowest placed landmark: ranks
						// 10, 25 and 50 give 50, and on a tie the earlier row stays.
						if (row.rank < rankRow.rank)
						{
							row = rankRow;
						}
					}
				}
			}

			return row;
		}

		protected override LeaderboardRanksRow ProcessLeaderboardFirstPlace(JSONNode serverResponse)
		{
			if (LeaderboardTypes.IsHOFType(leaderboardType))
			{
				return base.ProcessLeaderboardFirstPlace(serverResponse);
			}

			var firstPlace = serverResponse["data"]["top_landmark"].AsObject;
			if (firstPlace != null)
			{
				// Zero points counts as no first place.
				if (firstPlace["points"].AsLong == 0)
				{
					return null;
				}

				// The first-place row is given position 0.
				return new LeaderboardRanksRow(firstPlace["fbid"], firstPlace["rank"].AsInt, firstPlace["oldRank"].AsInt, firstPlace["points"].AsLong, firstPlace["oldPoints"].AsInt, firstPlace["country"].AsInt, firstPlace["name"], firstPlace["isMe"].AsBool, 0, firstPlace["ldbid"]);
			}

			return null;
		}

		protected virtual List<LeaderboardRanksRow> ProcessLeaderboardLandmarks(JSONNode serverResponse)
		{
			var leaderboardLandmarks = new List<LeaderboardRanksRow>();
			if (LeaderboardTypes.IsHOFType(leaderboardType))
			{
				return leaderboardLandmarks;
			}

			var landmarksJSON = serverResponse["data"]["landmarks"].AsArray;
			if (landmarksJSON == null || landmarksJSON.Count == 0)
			{
				return leaderboardLandmarks;
			}

			int landmarkPosition = 0;

			var mandatoryFields = new List<string>()
			{
				"fbid", "name", "rank", "points", "isMe", "country"
			};

			// Entries missing any of the six mandatory fields are skipped, while oldRank,
			// oldPoints and ldbid are optional. Only accepted entries are counted for position, so
			// valid, invalid, valid yields positions 0 and 1.
			foreach (JSONNode landmark in landmarksJSON)
			{
				bool validJison = true;

				foreach (var field in mandatoryFields)
				{
					if (landmark[field] == null)
					{
						validJison = false;
					}
				}

				if (!validJison)
				{
					continue;
				}

				leaderboardLandmarks.Add(new LeaderboardRanksRow(landmark["fbid"], landmark["rank"].AsInt, landmark["oldRank"].AsInt, landmark["points"].AsLong, landmark["oldPoints"].AsInt, landmark["country"].AsInt, landmark["name"], landmark["isMe"].AsBool, landmarkPosition, landmark["ldbid"]));
				landmarkPosition ++;
			}

			return leaderboardLandmarks;
		}

		public bool HasLeaderboardLandmarks()
		{
			if (leaderboardLandmakrs != null && leaderboardLandmakrs.Count > 0)
			{
				return true;
			}

			return false;
		}

		public bool HasLandmarkPassedInNewData()
		{
			if (leaderboardLandmarkPassed == null)
			{
				return false;
			}

			// Matching is by ldbId against the new four-row list from the base data.
			foreach (var row in modalRanks4)
			{
				if (row.ldbId == leaderboardLandmarkPassed.ldbId)
				{
					return true;
				}
			}

			return false;
		}

		public bool UserIsInTopFourLandmark()
		{
			if (serverRanks != null)
			{
				var firstPlace = leaderboardFirstPlace;
				var userRow = GetUserRow(serverRanks);

				// The user counts as top four when at most two ranks below first place: first
				// place 1 and user 3 gives a gap of 2, which is true, while user 4 gives false.
				if (userRow != null && firstPlace != null && userRow.rank - firstPlace.rank <= 2)
				{
					return true;
				}
			}

			return false;
		}

		public bool UserIsInTopFourLandmarkBeforeAnimation()
		{
			if (modalRanks4Old != null && modalRanks4Old.Count > 0)
			{
				var firstPlace = leaderboardLandmarkPassed;
				var userRow = GetUserRow(modalRanks4Old);

				// Here the reference is the passed landmark and the gap may be three: landmark 50
				// with user 53 is true, and 54 is false.
				if (userRow != null && firstPlace != null && userRow.rank - firstPlace.rank <= 3)
				{
					return true;
				}
			}

			return false;
		}

		public bool UserIsInTopFourBeforeAnimation()
		{
			if (modalRanks4Old != null && modalRanks4Old.Count > 0)
			{
				var userRow = GetUserRow(modalRanks4Old);
				if (userRow != null)
				{
					// Rank 4 qualifies only when the user row is the last row of the old list,
					// judged by its orderInServerData.
					if (userRow.rank <= 3 || 
					    (userRow.rank == 4 && userRow.orderInServerData == modalRanks4Old.Count - 1)
					    )
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool OldRanksAvailable()
		{
			if (modalRanks4Old != null && modalRanks4Old.Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Concatenates first place, modalRanks3, modalRanks4 and then the old ranks, in that
		/// order.
		/// </summary>
		public override List<LeaderboardRanksRow> GetRanksRowsFromAll()
		{
			var ranksRows = new List<LeaderboardRanksRow>();

			if (leaderboardFirstPlace != null)
			{
				ranksRows.Add(leaderboardFirstPlace);
			}

			if (modalRanks3 != null && modalRanks3.Count > 0)
			{
				ranksRows.AddRange(modalRanks3);
			}
			if (modalRanks4 != null && modalRanks4.Count > 0)
			{
				ranksRows.AddRange(modalRanks4);
			}

			if (OldRanksAvailable())
			{
				ranksRows.AddRange(modalRanks4Old);
			}

			return ranksRows;
		}
	}
}
