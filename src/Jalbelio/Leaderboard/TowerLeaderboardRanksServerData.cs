/*
 * Builds the tower leaderboard's modal data from the server response on top of the base ranks
 * data. It reads the all-time top rank and the current first-place player, then fills modalRanks4,
 * the four rows shown in the modal. When the user is near the top and the first-place rank is in
 * the filtered ranks, all four rows come from those ranks. Otherwise the first-place row is placed
 * before three processed rows, whose modal order is pushed down one slot.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Jalbelio.Leaderboard
{
    public class TowerLeaderboardRanksServerData : LeaderboardRanksServerData
    {
        public LeaderboardRanksRow leaderboardFirstPlace; // The tallest tower right now
        /// <summary>
        /// Assigned only in the constructor. It holds four rows in the first branch and up to four
        /// in the second.
        /// </summary>
        public List<LeaderboardRanksRow> modalRanks4 { get; protected set; }  // prizes and first place
        public int topRank;  // The tallest tower ever

        public TowerLeaderboardRanksServerData(LeaderboardTypes.Types type,
            JSONNode serverResponse) : base(type, serverResponse)
        {
            // The tallest tower right now get ranks.
            topRank = ProcessTopRank(serverResponse);

            // get first place.
            leaderboardFirstPlace = ProcessLeaderboardFirstPlace(serverResponse);

            // With no first-place player, the top is taken as rank 1.
            int firstRank = 1;
            // set firstRank
            if (leaderboardFirstPlace != null)
            {
                firstRank = leaderboardFirstPlace.rank;
            }

            List<LeaderboardRanksRow> clearRanks = ClearPlayersUnderRank(firstRank, serverRanks);

            // if user is in the top 4, use only server ranks.
            if (UserIsInTopFour(firstRank) && RanksContainsRank(firstRank, clearRanks))
            {
                modalRanks4 = ProcessRanksForAnimations(4, clearRanks);
            }
            else
            {
                // add first place row and 3 more of the top 4.
                modalRanks4 = new List<LeaderboardRanksRow>();
                // Without a first place the list holds only the three processed rows, and the
                // shift loop below leaves index 0 unshifted.
                if (leaderboardFirstPlace != null)
                {
                    modalRanks4.Add(leaderboardFirstPlace);
                }

                // add the 3 real top ranks after the first place. filler players are added.
                modalRanks4.AddRange(ProcessRanksForAnimations(3, clearRanks));

                // manual fix for animation ranks.
                for (int i = 1; i < modalRanks4.Count; i++)
                {
                    // Moves each row after index 0 one modal slot down in both orders (e.g. 0
                    // becomes 1), leaving slot 0 for the first-place row.
                    modalRanks4[i].orderInModalBeforeAnim += 1;
                    modalRanks4[i].orderInModalAfterAnim += 1;
                }
            }
        }

        protected virtual LeaderboardRanksRow ProcessLeaderboardFirstPlace(JSONNode serverResponse)
        {
            // A top player with 0 points counts as no first place. AddFirstPlaceRow then hides its
            // row and returns null.
            JSONClass firstPlaceJSON = serverResponse["data"]["top_player"].AsObject;
            if (firstPlaceJSON != null)
            {
                if (firstPlaceJSON["points"].AsLong == 0)
                {
                    return null;
                }
                return new LeaderboardRanksRow(
                    firstPlaceJSON["fbid"],
                    firstPlaceJSON["rank"].AsInt,
                    firstPlaceJSON["oldRank"].AsInt,
                    firstPlaceJSON["points"].AsLong,
                    firstPlaceJSON["oldPoints"].AsInt,
                    firstPlaceJSON["country"].AsInt,
                    firstPlaceJSON["name"],
                    firstPlaceJSON["isMe"].AsBool,
                    0, firstPlaceJSON["ldbid"]);
            }
            return null;
        }

        public override List<LeaderboardRanksRow> GetRanksRowsFromAll()
        {
            // When the constructor's second branch put leaderboardFirstPlace into modalRanks4,
            // this list contains that row twice.
            List<LeaderboardRanksRow> allLeaderboardRows = new List<LeaderboardRanksRow>();

            if (leaderboardFirstPlace != null)
                allLeaderboardRows.Add(leaderboardFirstPlace);

            if (modalRanks3 != null && modalRanks3.Count > 0)
            {
                allLeaderboardRows.AddRange(modalRanks3);
            }

            if (modalRanks4 != null && modalRanks4.Count > 0)
            {
                allLeaderboardRows.AddRange(modalRanks4);
            }

            return allLeaderboardRows;
        }

        /// <summary>
        /// Any exception while reading "top_rank" is logged as a warning and gives 0.
        /// </summary>
        protected virtual int ProcessTopRank(JSONNode serverResponse)
        {
            try
            {
                JSONNode topRankJSON = serverResponse["data"]["top_rank"];
                return topRankJSON.AsInt;
            }
            catch (System.Exception ex)
            {
                Logger.Warn("No top rank player! " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Example with firstRank 1: a user ranked 1 to 3 is in; a user ranked 4 counts only if
        /// their orderInServerData is the last index of serverRanks. Without server ranks or a user
        /// row, it returns false.
        /// </summary>
        public bool UserIsInTopFour(int firstRank = 1)
        {
            if (serverRanks != null)
            {
                var userRow = GetUserRow(serverRanks);
                if (userRow != null)
                {
                    // Anti top rank case.
                    if ((userRow.rank <= firstRank + 2)
                        || (userRow.rank == firstRank + 3 && userRow.orderInServerData == serverRanks.Count - 1))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
