/*
 * Serves canned leaderboard server replies for testing by wrapping fixed JSON strings in
 * WebRequest.Result objects that look like successful HTTP 200 responses. Every public property
 * picks one string field and passes it to GetResponse, which builds a new result on each read.
 * GetHOFData is the only property that branches: it chooses among three hall-of-fame payloads
 * using the static flags IsInHof and beforeReset, so callers set those flags before reading it.
 * CHA1LandmarksData keeps a static counter that rises on each read and is written into the
 * payload's version fields, so successive reads return rising versions.
 */
using UnityEngine;

namespace Jalbelio.Leaderboard.Testing {
	/// <summary>
	/// Every member is static and the constructor is empty, so an instance carries no data and
	/// callers read the properties straight off the type. Payload strings are fields initialized
	/// when the type is first used, and the getters read them at call time, so the textual order of
	/// fields and properties does not matter.
	/// </summary>
	public class LeaderboardMockupServerData
	{
		public static bool dataSwitchPromote = false;
		public static bool dataSwitchPromoteNew = false;

        /// <summary>
        /// Chooses the GetHOFData branch. False, the default, returns one of the two
        /// before-hall-of-fame payloads; true returns after_hof_firstPlace whatever beforeReset
        /// holds.
        /// </summary>
        public static bool IsInHof = false;

        /// <summary>
        /// Holds nothing, because all state is static.
        /// </summary>
        public LeaderboardMockupServerData ()
		{
		}

        /// <summary>
        /// Returns a new OK result whose body depends on two static flags read at call time. With
        /// the defaults (IsInHof false, beforeReset true) the body is
        /// before_hof_firstPlace_noreset. Setting beforeReset to false switches it to
        /// before_hof_firstPlace. Setting IsInHof to true gives after_hof_firstPlace.
        /// </summary>
        public static WebRequest.Result GetHOFData {
			get { 
                if(!IsInHof)
                {
                    // Both before-hall-of-fame payloads show the user alone at rank 1 with 50000
                    // points and differ only in last_version: rank -1 for version "10" in the one
                    // chosen here, and rank 1 with reward "5" for version "15" in the other.
                    if (beforeReset)
                        return GetResponse(before_hof_firstPlace_noreset);
                    else
                        return GetResponse(before_hof_firstPlace);
                }
				        else 
					      return GetResponse(after_hof_firstPlace);
			}
		}

		/// <summary>
		/// Single-entry board whose only player is someone else (isMe false), with no oldRank or
		/// oldPoints.
		/// </summary>
		public static WebRequest.Result OnePlayer_NotMe {
			get { return GetResponse(onePlayer_NotMe_Response); }
		}

		/// <summary>
		/// Single-entry board whose only player is the user, at rank 1 with 1 point, having moved
		/// from oldRank 0 and oldPoints 0.
		/// </summary>
		public static WebRequest.Result OnePlayer_IsMe {
			get { return GetResponse(onePlayer_IsMe_Response); }
		}

		/// <summary>
		/// Two players. The user goes from oldRank 2 with 1 point to rank 1 with 2 points, passing
		/// the other player, who stays on 1 point at rank 2.
		/// </summary>
		public static WebRequest.Result TwoPlayer_MoveToFirst {
			get { return GetResponse(twoPlayer_MoveToFirst_Response); }
		}

		/// <summary>
		/// The same two-player swap, but the user starts from 0 points: oldRank 2 and oldPoints 0
		/// become rank 1 with 1 point, while the other player sits at rank 2 with 0.
		/// </summary>
		public static WebRequest.Result TwoPlayer_MoveToFirstFromZero {
			get { return GetResponse(twoPlayer_MoveToFirstFromZero_Response); }
		}

		/// <summary>
		/// Three players. The user climbs from oldRank 10 with 0 points to rank 1 with 1 point,
		/// tied on points with the player at rank 2.
		/// </summary>
		public static WebRequest.Result ThreePlayer_MoveToFirst {
			get { return GetResponse(threePlayer_MoveToFirst_Response); }
		}

		/// <summary>
		/// An empty players array plus a last_version block (rank 2, reward 0, points 100, version
		/// "15") and a version_payload for version "16".
		/// </summary>
		public static WebRequest.Result NoPlayers_WithLastResult {
			get { return GetResponse(noPlayers_WithLastResult); }
		}

		/// <summary>
		/// An empty players array with only a version_payload (reset_at 600, version "16") and no
		/// last_version block.
		/// </summary>
		public static WebRequest.Result NoPlayers_ResetIn10Minutes {
			get { return GetResponse(noPlayers_ResetIn10Minutes); }
		}

		/// <summary>
		/// Four players plus a top_player block. The user is last at rank 4 with 20000 points, with
		/// oldRank 4 and oldPoints 0.
		/// </summary>
		public static WebRequest.Result Tow4Players_UserInLastPlace { get { return GetResponse (tow4Players_UserInLastPlace); } }

		/// <summary>
		/// The same standings as the four-player case plus a fifth player on 10000 points, which
		/// leaves the user fourth instead of last.
		/// </summary>
		public static WebRequest.Result Tow5Players_UserInFourthPlace { get { return GetResponse (tow5Players_UserInFourthPlace); } }

		/// <summary>
		/// Three listed players. The user is third with 30000 points after an oldRank of 5.
		/// </summary>
		public static WebRequest.Result Tow4Players_UserInThirdPlace { get { return GetResponse (tow4Players_UserInThirdPlace); } }

		/// <summary>
		/// A slice of the board holding ranks 10, 12 and 13. The user moves from oldRank 15 with
		/// 10000 points to rank 12 with 30000.
		/// </summary>
		public static WebRequest.Result Tow_RankUp { get { return GetResponse (tow_rankUp); } }

		/// <summary>
		/// The same shape as Tow_RankUp but deep in the board: the user moves from oldRank 4002 to
		/// rank 4001, while top_player holds 500000 points.
		/// </summary>
		public static WebRequest.Result Tow_RankUp_Lowrank { get { return GetResponse (tow_rankUp_LowRank); } }

		/// <summary>
		/// The user reaches rank 1 with 50000 points from oldRank 5 and 5000 points, and is also
		/// the top_player entry.
		/// </summary>
		public static WebRequest.Result Tow_RankUp_FirstPlace { get { return GetResponse (tow_rankUp_firstPlace); } }

		/// <summary>
		/// Landmark payload in which the user already leads four players at rank 1 with 60000
		/// points, with oldRank 0. It reports version "90" and reset_at 60.
		/// </summary>
		public static WebRequest.Result MoveToHOFInitialData { get { return GetResponse (towLandmarks4Players_UserInDefault_NoRankUp); } }

		/// <summary>
		/// Follow-up landmark payload. It carries last_version 90 with rank 1 and reward 5, a
		/// version_payload for "91", and the user alone in players at rank 1.
		/// </summary>
		public static WebRequest.Result MoveToHOFAfterData { get { return GetResponse (towLandmarks4Players_UserInTop4Landmark_NoRankUp); } }

		/// <summary>
		/// Landmark payload for version "46". The user sits third with 40000 points behind two
		/// other players, with oldRank 0.
		/// </summary>
		public static WebRequest.Result MoveToHOFNewData { get { return GetResponse (towLandmarks4Players_UserInDefaultNew_NoRankUp); } }

		/// <summary>
		/// Landmark-pass payload in which the user jumps from rank 4882 to 1001, past the single
		/// landmarks entry at rank 2000. players_old holds the standings around the old rank.
		/// </summary>
		public static WebRequest.Result TowLandmakrsData { get { return GetResponse (towLandmarks4Players_UserInDefault_LdmPass5_RankUp); } }
		/// <summary>
		/// Counter written into the CHA1LandmarksData payload. It starts at 23 and is raised before
		/// each use, so the first read reports version 24.
		/// </summary>
		private static int cha1_landmarks_version = 23;
		/// <summary>
		/// Builds a fresh body from the cha1_landmarks template on every read, so unlike the other
		/// properties its content changes between reads.
		/// </summary>
		public static WebRequest.Result CHA1LandmarksData { get { 
			// Incrementing first makes the counter the current version and one less the previous
			// version. For example, the first read moves 23 to 24, giving ##version_old## 23 and
			// ##version## 24; the second read gives 24 and 25.
			cha1_landmarks_version++;
			// Any pair of adjacent double quotes is collapsed to one before the placeholders are
			// filled. In the template ##version_old## is unquoted, so last_version.version comes
			// out as a JSON number. ##version## sits inside quotes, so version_payload.version
			// comes out as a JSON string.
			string result = cha1_landmarks.Replace("\"\"","\"").Replace("##version_old##", (cha1_landmarks_version - 1).ToString()).Replace("##version##",cha1_landmarks_version.ToString());
			return GetResponse(result);
			} }

		/// <summary>
		/// Wraps the given text, unparsed, in a new result marked StatusCodes.OK with statusCode
		/// 200. Every success property goes through here, so changing the fields set here changes
		/// all of them at once.
		/// </summary>
		private static WebRequest.Result GetResponse(string responseJsonText) {
			WebRequest.Result result = new WebRequest.Result () {
				response = responseJsonText,
				status = WebRequest.StatusCodes.OK,
				statusCode = 200
			};
			return result;
		}

		/// <summary>
		/// Counterpart to GetResponse that takes no text. It builds a new failed result with a
		/// fixed error JSON body, StatusCodes.ERROR and statusCode 500.
		/// </summary>
		private static WebRequest.Result GetErrorResponse() {
			WebRequest.Result result = new WebRequest.Result () {
				response = "{\"error\":\"Error\"}",
				status = WebRequest.StatusCodes.ERROR,
				statusCode = 500
			};
			return result;
		}

		/// <summary>
		/// The payloads share one shape: a top-level status of 200, a data object holding a players
		/// array, and an execution_time. Each player entry carries rank, points, name, fbid,
		/// country and isMe. The entry with isMe true may also hold oldRank and oldPoints, its
		/// standing before the change.
		/// </summary>
		private static string onePlayer_NotMe_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";

		private static string onePlayer_IsMe_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 1 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":0,\"oldPoints\":0},]},\"execution_time\":0.008}";

		private static string twoPlayer_MoveToFirst_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":2,\"name\":\"R1 2 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":2,\"oldPoints\":1},{\"rank\":2,\"points\":1,\"name\":\"R2 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";

		private static string twoPlayer_MoveToFirstFromZero_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 2 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":2,\"oldPoints\":0},{\"rank\":2,\"points\":0,\"name\":\"R2 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";

		private static string threePlayer_MoveToFirst_Response = "{\"status\":200,\"data\":{\"players\": [{\"rank\":1,\"points\":1,\"name\":\"R1 1 wins (me)\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":true,\"oldRank\":10,\"oldPoints\":0},{\"rank\":2,\"points\":1,\"name\":\"R2 1 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false},{\"rank\":3,\"points\":0,\"name\":\"R3 0 wins\",\"fbid\":\"0\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.008}";


        /// <summary>
        /// last_version describes a finished round through rank, reward, points and version, while
        /// version_payload gives reset_at and the current version. Here the versions run from "15"
        /// to "16".
        /// </summary>
        private static string noPlayers_WithLastResult = "{\"status\":200,\"data\":{\"players\": [],\"last_version\": {\"rank\": 2, \"reward\": 0, \"points\": 100, \"version\": \"15\"},\"version_payload\": {\"reset_at\": 502644, \"version\": \"16\"}},\"execution_time\":0.008}";

		private static string noPlayers_ResetIn10Minutes = "{\"status\":200,\"data\":{\"players\": [],\"version_payload\": {\"reset_at\": 600, \"version\": \"16\"}},\"execution_time\":0.008}";

		private static string tow4Players_UserInLastPlace = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":2,\"points\":40000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":30000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4,\"points\":20000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":4,\"oldPoints\":0, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";

		private static string tow5Players_UserInFourthPlace = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":2,\"points\":40000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":30000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4,\"points\":20000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":4,\"oldPoints\":0, \"country\":\"0\"},{\"rank\":5,\"points\":10000,\"name\":\"Fake 5\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";

		private static string tow4Players_UserInThirdPlace = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":2,\"points\":40000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":30000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":5,\"oldPoints\":0, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";

		private static string tow_rankUp = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":10,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":12,\"points\":30000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":15,\"oldPoints\":10000, \"country\":\"0\"},{\"rank\":13,\"points\":20000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
		private static string tow_rankUp_LowRank = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":500000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":4000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4001,\"points\":30000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":4002,\"oldPoints\":10000, \"country\":\"0\"},{\"rank\":4002,\"points\":20000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
		private static string tow_rankUp_firstPlace = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":5,\"oldPoints\":5000, \"country\":\"0\"},{\"rank\":2,\"points\":30000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":20000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4,\"points\":10000,\"name\":\"Fake 5\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";



        /// <summary>
        /// Read by GetHOFData when IsInHof is false and beforeReset is true. last_version gives
        /// rank -1, with reward and points written as quoted strings.
        /// </summary>
        private static string before_hof_firstPlace_noreset = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":1,\"oldPoints\":0, \"country\":\"0\"},],\"version_payload\": {\"reset_at\":600,\"version\":\"16\"},\"last_version\": {\"rank\": -1,\"reward\":\"0\",\"points\":\"0\",\"version\":\"10\"}},\"execution_time\":0.008}";
        /// <summary>
        /// Read by GetHOFData when IsInHof is false and beforeReset is false. last_version reports
        /// rank 1, reward "5" and points "50000" for version "15".
        /// </summary>
        private static string before_hof_firstPlace = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":1,\"oldPoints\":0, \"country\":\"0\"},],\"version_payload\": {\"reset_at\":600,\"version\":\"16\"},\"last_version\": {\"rank\": 1,\"reward\":\"5\",\"points\":\"50000\",\"version\":\"15\"}},\"execution_time\":0.008}";
        /// <summary>
        /// Read by GetHOFData whenever IsInHof is true. The user's oldPoints is 4000, and
        /// last_version gives rank -1 with reward and points as numbers rather than strings.
        /// </summary>
        private static string after_hof_firstPlace = "{\"status\":200,\"data\":{\"top_player\": {\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":1,\"oldPoints\":4000, \"country\":\"0\"},],\"version_payload\": {\"reset_at\":600,\"version\":\"16\"},\"last_version\": {\"rank\":-1,\"reward\":0,\"points\":0,\"version\":\"15\"}},\"execution_time\":0.008}";



        /// <summary>
        /// Four players with a top_landmark block in place of top_player. The user is fourth with
        /// 20000 points and did not move (oldRank 4).
        /// </summary>
        private static string towLandmarks4Players_UserInTop4_NoRankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":2,\"points\":40000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":30000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4,\"points\":20000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":4,\"oldPoints\":0, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
        /// <summary>
        /// Returned by MoveToHOFAfterData.
        /// </summary>
        private static string towLandmarks4Players_UserInTop4Landmark_NoRankUp = "{\"status\":200,\"data\":{,\"last_version\":{\"rank\":1,\"reward\":5,\"points\":0,\"version\":90},\"top_landmark\": {\"rank\":1,\"points\":60000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":60000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":1,\"oldPoints\":0, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"91\"}},\"execution_time\":0.008}";
        /// <summary>
        /// Returned by MoveToHOFInitialData. Its reset_at is 60, against 600 in most other
        /// payloads.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_NoRankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1,\"points\":60000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":60000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":0,\"oldPoints\":60000, \"country\":\"0\"},{\"rank\":2,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":40000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4,\"points\":20000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 60, \"version\": \"90\"}},\"execution_time\":0.008}";
        /// <summary>
        /// Returned by MoveToHOFNewData.
        /// </summary>
        private static string towLandmarks4Players_UserInDefaultNew_NoRankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1,\"points\":60000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":60000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":2,\"points\":50000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":40000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":0,\"oldPoints\":40000, \"country\":\"0\"},{\"rank\":4,\"points\":30000,\"name\":\"Fake 3\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"46\"}},\"execution_time\":0.008}";

        /// <summary>
        /// The user moves from fourth to third, going from 40000 to 48000 points, in a close
        /// four-player band where points drop by 1000 per rank.
        /// </summary>
        private static string towLandmarks4Players_UserInTop4_NoLdmPass_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":2,\"points\":49000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":3,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":4,\"oldPoints\":40000, \"country\":\"0\"},{\"rank\":4,\"points\":47000,\"name\":\"Fake 4\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
        /// <summary>
        /// The same band shifted to ranks 1000 to 1003. The user goes from oldRank 1003 to 1002,
        /// and top_landmark sits at rank 1000.
        /// </summary>
        private static string towLandmarks4Players_UserInTop4Landmark_NoLdmPass_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1001,\"points\":49000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1002,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":1003,\"oldPoints\":40000, \"country\":\"0\"},{\"rank\":1003,\"points\":47000,\"name\":\"Fake 4\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
        /// <summary>
        /// The same band at ranks 1000, 1010, 1011 and 1012. The user moves from oldRank 1012 to
        /// 1011.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_NoLdmPass_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"players\": [{\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1010,\"points\":49000,\"name\":\"Fake 2\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1011,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":1012,\"oldPoints\":40000, \"country\":\"0\"},{\"rank\":1012,\"points\":47000,\"name\":\"Fake 4\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";

        /// <summary>
        /// Landmark-pass payloads add a landmarks array and players_old, the neighbourhood around
        /// the user before the jump, alongside players, the neighbourhood after it. Here the user
        /// goes from rank 10001 with 9990 points to rank 1001 with 48000, passing the landmark at
        /// rank 10000.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_LdmPass1_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"landmarks\": [{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players_old\": [{\"rank\":9998,\"points\":10002,\"name\":\"Fake 10002\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":9999,\"points\":10001,\"name\":\"Fake 10001\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10001,\"points\":9990,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"country\":\"0\"},{\"rank\":10002,\"points\":9980,\"name\":\"Fake 10059\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10003,\"points\":9970,\"name\":\"Fake 10061\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10004,\"points\":9960,\"name\":\"Fake 10062\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players\": [{\"rank\":998,\"points\":52000,\"name\":\"Fake 1997\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":999,\"points\":51000,\"name\":\"Fake 1998\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1000,\"points\":50000,\"name\":\"Fake 1000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1001,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":10001,\"oldPoints\":9990, \"country\":\"0\"},{\"rank\":1002,\"points\":47000,\"name\":\"Fake 1989\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1003,\"points\":46000,\"name\":\"Fake 1991\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1004,\"points\":45000,\"name\":\"Fake 1990\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
        /// <summary>
        /// As LdmPass1, but the new neighbourhood sits at ranks 1007 to 1013, which puts the user
        /// at 1010.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_LdmPass2_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"landmarks\": [{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players_old\": [{\"rank\":9998,\"points\":10002,\"name\":\"Fake 10002\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":9999,\"points\":10001,\"name\":\"Fake 10001\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10001,\"points\":9990,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"country\":\"0\"},{\"rank\":10002,\"points\":9980,\"name\":\"Fake 10059\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10003,\"points\":9970,\"name\":\"Fake 10061\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10004,\"points\":9960,\"name\":\"Fake 10062\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players\": [{\"rank\":1007,\"points\":52000,\"name\":\"Fake 1997\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1008,\"points\":51000,\"name\":\"Fake 1998\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1009,\"points\":50000,\"name\":\"Fake 1000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1010,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":10001,\"oldPoints\":9990, \"country\":\"0\"},{\"rank\":1011,\"points\":47000,\"name\":\"Fake 1989\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1012,\"points\":46000,\"name\":\"Fake 1991\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1013,\"points\":45000,\"name\":\"Fake 1990\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
        /// <summary>
        /// As LdmPass2, but players_old is shifted to ranks 10007 to 10013. The user starts at
        /// oldRank 10010, and the landmark at rank 10000 lies outside the old neighbourhood.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_LdmPass3_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"landmarks\": [{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players_old\": [{\"rank\":10007,\"points\":9993,\"name\":\"Fake 10002\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10008,\"points\":9992,\"name\":\"Fake 10001\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10009,\"points\":9991,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10010,\"points\":9990,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"country\":\"0\"},{\"rank\":10011,\"points\":9980,\"name\":\"Fake 10059\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10012,\"points\":9970,\"name\":\"Fake 10061\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10013,\"points\":9960,\"name\":\"Fake 10062\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players\": [{\"rank\":1007,\"points\":52000,\"name\":\"Fake 1997\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1008,\"points\":51000,\"name\":\"Fake 1998\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1009,\"points\":50000,\"name\":\"Fake 1000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1010,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":10010,\"oldPoints\":9990, \"country\":\"0\"},{\"rank\":1011,\"points\":47000,\"name\":\"Fake 1989\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1012,\"points\":46000,\"name\":\"Fake 1991\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1013,\"points\":45000,\"name\":\"Fake 1990\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";
        /// <summary>
        /// The same standings as LdmPass2 except that reset_at is 60 instead of 600.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_LdmPass4_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":50000,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"landmarks\": [{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players_old\": [{\"rank\":9998,\"points\":10002,\"name\":\"Fake 10002\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":9999,\"points\":10001,\"name\":\"Fake 10001\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10000,\"points\":10000,\"name\":\"Fake 10000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10001,\"points\":9990,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"country\":\"0\"},{\"rank\":10002,\"points\":9980,\"name\":\"Fake 10059\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10003,\"points\":9970,\"name\":\"Fake 10061\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":10004,\"points\":9960,\"name\":\"Fake 10062\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players\": [{\"rank\":1007,\"points\":52000,\"name\":\"Fake 1997\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1008,\"points\":51000,\"name\":\"Fake 1998\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1009,\"points\":50000,\"name\":\"Fake 1000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1010,\"points\":48000,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":10001,\"oldPoints\":9990, \"country\":\"0\"},{\"rank\":1011,\"points\":47000,\"name\":\"Fake 1989\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1012,\"points\":46000,\"name\":\"Fake 1991\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1013,\"points\":45000,\"name\":\"Fake 1990\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 60, \"version\": \"80\"}},\"execution_time\":0.008}";

		/// <summary>
		/// Returned by TowLandmakrsData. It carries both top_landmark and top_player, and the
		/// user's entry in players_old repeats oldRank 4882 and oldPoints 5990, matching that
		/// entry's own rank and points.
		/// </summary>
		private static string towLandmarks4Players_UserInDefault_LdmPass5_RankUp = "{\"status\":200,\"data\":{\"top_landmark\": {\"rank\":1000,\"points\":9297,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"top_player\": {\"rank\":1,\"points\":99297,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},\"landmarks\": [{\"rank\":2000,\"points\":8478,\"name\":\"Fake 2000\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players_old\": [{\"rank\":4879,\"points\":5992,\"name\":\"Fake 10002\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4880,\"points\":5992,\"name\":\"Fake 10002\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4881,\"points\":5991,\"name\":\"Fake 10001\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":4882,\"points\":5990,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true, \"country\":\"0\", \"oldRank\": 4882, \"oldPoints\": 5990},{\"rank\":4883,\"points\":5988,\"name\":\"Fake 11\",\"fbid\":\"0\",\"isMe\":false,\"country\":\"0\"},{\"rank\":4884,\"points\":5986,\"name\":\"Fake 10059\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"players\": [{\"rank\":998,\"points\":9299,\"name\":\"Fake 1997\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":999,\"points\":9299,\"name\":\"Fake 1998\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1001,\"points\":9297,\"name\":\"Me\",\"fbid\":\"0\",\"isMe\":true,\"oldRank\":4882,\"oldPoints\":5990, \"country\":\"0\"},{\"rank\":1002,\"points\":9296,\"name\":\"Fake 1\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1003,\"points\":9295,\"name\":\"Fake 1989\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},{\"rank\":1004,\"points\":9293,\"name\":\"Fake 1991\",\"fbid\":\"0\",\"isMe\":false, \"country\":\"0\"},],\"version_payload\": {\"reset_at\": 600, \"version\": \"80\"}},\"execution_time\":0.008}";

        /// <summary>
        /// Every entry here has sid and ldbid fields, and the payload ends with a time field. The
        /// user goes from rank 21 with 101200 points to rank 20 with 102200. The landmarks entry is
        /// the player now at rank 21 with 102000 points, who held rank 20 in players_old.
        /// </summary>
        private static string towLandmarks4Players_UserInDefault_LdmPassOverLandmark = "{\"status\":200,\"data\":{\"top_landmark\":{\"sid\":\"59e8c93c42052d77928b4567\",\"rank\":1,\"points\":50101500,\"name\":\"Guest35359\",\"fbid\":\"0\",\"ldbid\":\"59e8c93c42052d77928b4567\",\"country\":\"0\",\"isMe\":false},\"players\":[{\"sid\":\"fake_ldb_id_3\",\"rank\":17,\"points\":500000,\"name\":\"fake_name_3\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_3\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"fake_ldb_id_2\",\"rank\":18,\"points\":500000,\"name\":\"fake_name_2\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_2\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"fake_ldb_id_1\",\"rank\":19,\"points\":500000,\"name\":\"fake_name_1\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_1\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"59e9a8c342052d2d948b4567\",\"rank\":20,\"points\":102200,\"name\":\"Guest29632\",\"fbid\":\"0\",\"ldbid\":\"59e9a8c342052d2d948b4567\",\"country\":\"0\",\"isMe\":true,\"oldRank\":21,\"oldPoints\":101200},{\"sid\":\"59e8c83c42052d5b928b4567\",\"rank\":21,\"points\":102000,\"name\":\"Guest93456\",\"fbid\":\"0\",\"ldbid\":\"59e8c83c42052d5b928b4567\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"59e8bd8a42052de6908b4567\",\"rank\":22,\"points\":101000,\"name\":\"Guest85036\",\"fbid\":\"0\",\"ldbid\":\"59e8bd8a42052de6908b4567\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"fake_ldb_id_9\",\"rank\":23,\"points\":100000,\"name\":\"fake_name_9\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_9\",\"country\":\"0\",\"isMe\":false}],\"last_version\":{\"rank\":-1,\"reward\":0,\"points\":0,\"version\":268},\"version_payload\":{\"reset_at\":32727,\"version\":\"269\"},\"top_rank\":20,\"last_rank\":\"-1\",\"landmarks\":[{\"sid\":\"59e8c83c42052d5b928b4567\",\"rank\":20,\"points\":102000,\"name\":\"Guest93456\",\"fbid\":\"0\",\"ldbid\":\"59e8c83c42052d5b928b4567\",\"country\":\"0\",\"isMe\":false}],\"players_old\":[{\"sid\":\"fake_ldb_id_2\",\"rank\":18,\"points\":500000,\"name\":\"fake_name_2\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_2\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"fake_ldb_id_1\",\"rank\":19,\"points\":500000,\"name\":\"fake_name_1\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_1\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"59e8c83c42052d5b928b4567\",\"rank\":20,\"points\":102000,\"name\":\"Guest93456\",\"fbid\":\"0\",\"ldbid\":\"59e8c83c42052d5b928b4567\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"59e9a8c342052d2d948b4567\",\"rank\":21,\"points\":101200,\"name\":\"Guest29632\",\"fbid\":\"0\",\"ldbid\":\"59e9a8c342052d2d948b4567\",\"country\":\"0\",\"isMe\":true,\"oldRank\":21,\"oldPoints\":101200},{\"sid\":\"59e8bd8a42052de6908b4567\",\"rank\":22,\"points\":101000,\"name\":\"Guest85036\",\"fbid\":\"0\",\"ldbid\":\"59e8bd8a42052de6908b4567\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"fake_ldb_id_9\",\"rank\":23,\"points\":100000,\"name\":\"fake_name_9\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_9\",\"country\":\"0\",\"isMe\":false},{\"sid\":\"fake_ldb_id_8\",\"rank\":24,\"points\":100000,\"name\":\"fake_name_8\",\"fbid\":\"0\",\"ldbid\":\"fake_ldb_id_8\",\"country\":\"0\",\"isMe\":false}]},\"execution_time\":0.01,\"time\":1508486073}";

		/// <summary>
		/// Chooses between the two before-hall-of-fame payloads in GetHOFData and is only read
		/// while IsInHof is false. The default true selects before_hof_firstPlace_noreset.
		/// </summary>
		public static bool beforeReset = true;
		/// <summary>
		/// Template for CHA1LandmarksData, with embedded newlines and indentation. ##version_old##
		/// and ##version## are replaced on each read. The user is at rank 5011 with 4 points after
		/// oldRank 5012 with 0, and last_version gives rank as the string "10".
		/// </summary>
		private static string cha1_landmarks = "{\"status\": 200,\"data\":\n            {\n                \"top_player\": { \"sid\": \"5ac496316f081e6a008b4568\",\"ldbid\": \"5ac496316f081e6a008b4568\",\"rank\": 1,\"points\": 100001,\"name\": \"Guest25315\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": false},\n                \"top_landmark\": {\"sid\": \"fake_ldb_id_10\",\"ldbid\": \"fake_ldb_id_10\",\"rank\": 5000,\"points\": 100,\"name\": \"fake_name_10\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": false},\n                \"players\":\n                [{\"sid\": \"fake_ldb_id_2\",\"ldbid\": \"fake_ldb_id_2\",\"rank\": 5008,\"points\": 20,\"name\": \"fake_name_2\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": false},\n                {\"sid\": \"fake_ldb_id_1\",\"ldbid\": \"fake_ldb_id_1\",\"rank\": 5009,\"points\": 10,\"name\": \"fake_name_1\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": false},\n                {\"sid\": \"5b5723d836fc4b94008b4567\",\"ldbid\": \"5b5723d836fc4b94008b4567\",\"rank\": 5010,\"points\": 7,\"name\": \"Guest17882\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": false},\n                {\"sid\": \"5b57117c36fc4b81008b4567\",\"ldbid\": \"5b57117c36fc4b81008b4567\",\"rank\": 5011,\"points\": 4,\"name\": \"Guest24636\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": true,\"oldRank\": 5012,\"oldPoints\": 0},\n                {\"sid\": \"5b56ebb536fc4b74008b4568\",\"ldbid\": \"5b56ebb536fc4b74008b4568\",\"rank\": 5012,\"points\": 2,\"name\": \"Guest67073\",\"fbid\": \"0\",\"photo\": \" \",\"country\": \"182\",\"isMe\": false}],\n                \"last_version\": {\"rank\": \"10\",\"reward\": 1,\"points\": 1000,\"version\": ##version_old##},\n                \"version_payload\": {\"reset_at\": 445130,\"version\": \"##version##\"},\n                \"top_rank\": 3,\n                \"last_rank\": \"-1\",\n                \"landmarks\": [],\n                \"players_old\": []\n            },\n            \"execution_time\": 0.026,\n            \"time\": 1532438470}";
    }
}
