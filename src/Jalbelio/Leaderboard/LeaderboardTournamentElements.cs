/*
 * Attaches tournament rank-row prefabs into numbered slots under this object and passes the
 * collected row view models to the callback. Each attach request carries a callback that stretches
 * the new object, looks up its tournament rank-row component, records the parent transform as the
 * row's container and gives it the next modal order. The callback receives the list once every
 * request is published, so it holds the rows whose attach callbacks have run by then.
 */
using Jalbelio.Events;
using AlraVex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardTournamentElements : TowerLeaderboardElements
    {
        public override void AddRankRows(int startOrderInModal, int numberOfRows, Action<List<LeaderboardRankRowViewModel>> callback)
        {
            try
            {
                List<LeaderboardRankRowViewModel> viewList = new List<LeaderboardRankRowViewModel>();
                for (int i = 1; i <= numberOfRows; i++)
                {
                    // Slot names run "rank_row_1" to "rank_row_N"; a numberOfRows of zero or less
                    // publishes nothing, and the callback gets an empty list.
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", "rank_row", "rank_row_" + i, (GameObject go) => {
                        GameObject root = go;
                        GameObjectHelper.SetStretched(root);

                        LeaderboardRankRowViewModel leaderboardRow = root.GetComponent<LeaderboardTournamentRankRowViewModel>();
                        if (leaderboardRow != null)
                        {
                            leaderboardRow.container = root.transform.parent.transform;
                            leaderboardRow.orderInModalAfterAnim = startOrderInModal;
                            viewList.Add(leaderboardRow);

                            // The captured startOrderInModal advances only for rows that have the
                            // component, so orders stay consecutive; start 0 with four rows gives
                            // 0, 1, 2, 3.
                            startOrderInModal += 1;
                        }
                    }, gameObject));
                }

                if (callback != null)
                {
                    callback(viewList);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }
    }
}
