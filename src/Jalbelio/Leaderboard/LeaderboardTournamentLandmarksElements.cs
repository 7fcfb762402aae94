/*
 * Builds a landmark layout with two holder containers, "after" and "before", and fills each with
 * the same number of rank rows. AddRankRowsBasedOnData stores the two top-four flags first,
 * because AddRowContainers picks each holder prefab from them. It then attaches the after rows
 * followed by the before rows with consecutive modal orders, and hands the shared view-model list
 * to the callback. The flags stay readable afterwards through the two accessors.
 */
using Jalbelio.Events;
using AlraVex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardTournamentLandmarksElements : LeaderboardTournamentElements
    {
        public GameObject slotsContainer;
        protected GameObject afterRanksContainer;
        protected GameObject beforeRanksContainer;
        protected bool userInTopFourBefore;
        protected bool userInTopFourAfter;
        /// <summary>
        /// Rows are appended here by AddRowIntoContainer; this class only adds to the list, so a
        /// second AddRankRowsBasedOnData call appends to the rows of the first.
        /// </summary>
        protected List<LeaderboardRankRowViewModel> rankRowViewModelList = new List<LeaderboardRankRowViewModel>();

        public void AddRankRowsBasedOnData(int startOrderInModal, int numberOfRows, bool userInTopFourBefore, bool userInTopFourAfter, Action<List<LeaderboardRankRowViewModel>> callback)
        {
            this.userInTopFourBefore = userInTopFourBefore;
            this.userInTopFourAfter = userInTopFourAfter;

            // Each row below takes afterRanksContainer or beforeRanksContainer as its parent at
            // the moment it is requested, so the holders have to be attached before any row.
            AddRowContainers();
            for (int i = 1; i <= numberOfRows; i++)
            {
                // Orders continue across both loops: start 0 with four rows gives after rows 0 to
                // 3, named "rank_row_1_after" to "rank_row_4_after", and before rows 4 to 7.
                AddRowIntoContainer(afterRanksContainer, startOrderInModal, "rank_row_" + i + "_after");
                startOrderInModal += 1;
            }

            for (int i = 1; i <= numberOfRows; i++)
            {
                AddRowIntoContainer(beforeRanksContainer, startOrderInModal, "rank_row_" + i + "_before");
                startOrderInModal += 1;
            }

            if (callback != null)
            {
                callback(rankRowViewModelList);
            }
        }

        protected void AddRowContainers()
        {
            try
            {
                // A user in the top four gets the "_top_four" holder prefab; the slot name is the
                // prefab name plus "_after" or "_before", so the slot differs with the flag.
                string prefabSlotafter = userInTopFourAfter ? "leaderboard_landmarks_holder_top_four" : "leaderboard_landmarks_holder";
                string prefabSlotBefore = userInTopFourBefore ? "leaderboard_landmarks_holder_top_four" : "leaderboard_landmarks_holder";

                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", prefabSlotafter, prefabSlotafter + "_after", (GameObject go) => {
                    afterRanksContainer = go;
                    GameObjectHelper.SetStretched(afterRanksContainer);
                }, gameObject));

                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", prefabSlotBefore, prefabSlotBefore + "_before", (GameObject go) => {
                    beforeRanksContainer = go;
                    GameObjectHelper.SetStretched(beforeRanksContainer);
                }, gameObject));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        protected void AddRowIntoContainer(GameObject container, int startOrderInModal, string slotName)
        {
            try
            {
                // The order is fixed by the caller for each slot, so a row without the tournament
                // component is simply not added and leaves a gap in the orders.
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", "rank_row", slotName, (GameObject go) => {
                    GameObject root = go;
                    GameObjectHelper.SetStretched(root);

                    LeaderboardRankRowViewModel leaderboardRow = root.GetComponent<LeaderboardTournamentRankRowViewModel>();
                    if (leaderboardRow != null)
                    {
                        leaderboardRow.container = root.transform.parent.transform;
                        leaderboardRow.orderInModalAfterAnim = startOrderInModal;
                        rankRowViewModelList.Add(leaderboardRow);
                    }
                }, container));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        public bool IsUserInTopFourBefore()
        {
            return userInTopFourBefore;
        }

        public bool IsUserInTopFourAfter()
        {
            return userInTopFourAfter;
        }
    }
}
