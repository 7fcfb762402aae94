using AlraVex;
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.DashboardEvents;
using Jalbelio.Base;
using Jalbelio.Utils;

namespace Jalbelio.Leaderboard
{
    public class TowerLeaderboardNoWins : LanmeLia
    {
        /// <summary>
        /// Creates the first place row and returns its rank row view model.
        ///
        /// The row is enabled only if there's a first place player. If yes, the row slot will contain the no wins variant of the row.
        /// </summary>
        public virtual LeaderboardRankRowViewModel AddFirstPlaceRow(LeaderboardRanksRow firstPlaceRanksRow)
        {
            // Stays null when the prefab callback never runs or the spawned object has no row view
            // model, so callers must handle null even with a first place row.
            TowerLeaderboardRankRowViewModel rowRankViewModel = null;
            try
            {
                // pick the challenge Row Prefab selected for the slotID in use
                EventBus.Instance.Publish(
                    new SlotChannel.AttachPrefab("TowerLeaderboard", "rank_row", // prefab slot
                                                 "rank_row_no_wins", // prefab type id
                                                 new SlotChannel.CustomModalSetup((GameObject go) =>
                                                 {
                                                      GameObjectHelper.SetStretched(go);
                                                      // get a reference to the rank row view model
                                                      rowRankViewModel = go.GetComponent<TowerLeaderboardRankRowViewModel>();
                                                      // An empty first place slot still gets the prefab,
                                                      // but it is hidden so no blank row shows.
                                                      if (rowRankViewModel != null && firstPlaceRanksRow == null)
                                                      {
                                                          go.SetActive(false);
                                                      }
                                                 }),
                                                 gameObject));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                // Any failure while attaching the prefab is logged and reported to the caller as
                // no row.
                return null;
            }

            // Without a first place player the spawned row is hidden and null is returned, so
            // callers never fill an empty row.
            if (firstPlaceRanksRow != null)
            {
                return rowRankViewModel;
            }

            return null;
        }
    }
}
