/*
 * Tournament variant of the tower landmarks rank view: it sets its own animation offsets and
 * attaches tournament prefabs for the elements, the no-data error and the no-wins view.
 * AddElements attaches the elements prefab once, registers animation listeners, then lays out four
 * rank rows starting at order 0. SetRankRowViewsOrderAndPosition reads the latest rank data for
 * the current leaderboard type. It builds before/after rows with top-four flags when both the
 * elements and the data are the landmark kind, otherwise it uses the plain row path; both hand the
 * rows to FillRowViewsWithData.
 */
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using UnityEngine;
using System;
using AlraVex;

namespace Jalbelio.Leaderboard
{
    public class LeaderboardTournamentLandmarksRanksViewModel : TowerLeaderboardLandmarksRanksViewModel
    {
        protected override void SetLandmarksAnimationPositions()
        {
            // Values are local-space offsets; moveToLocalPos is derived as -(0, -916, 0) + (0,
            // -150, 0) = (0, 766, 0).
            growScale = new Vector3(growScaleFactor, growScaleFactor);
            offsetTopFour = new Vector3(0, 122, 0);
            oneCellOffsetBefore = new Vector3(0, 150f, 0);
            containerAfterAnimation = new Vector3(0f, -916f, 0f);
            landmarkPassStop = new Vector3(0f, 550, 0f);
            moveToLocalPos = -containerAfterAnimation + new Vector3(0, -150f, 0f);
            containerLandmarkStop = new Vector3(0f, -600f, 0f);
        }

        /// <summary>
        /// The landmarks elements component is searched from the animation container upward through
        /// its parents; a missing container or component counts as not in the top four.
        /// </summary>
        protected override bool IsUserInTopFourAfterLandmarkAnimation()
        {
            GameObject ldbTopElementsAfter = GetAnimationContainer();
            if (ldbTopElementsAfter != null)
            {
                LeaderboardTournamentLandmarksElements elements = ldbTopElementsAfter.GetComponentInParent<LeaderboardTournamentLandmarksElements>();
                if (elements != null)
                {
                    return elements.IsUserInTopFourAfter();
                }
            }
            return false;
        }

        protected override void AddLeaderboardErrorNoData()
        {
            try
            {
                // The no-data view is attached only while errorNoData is still unset; the field is
                // filled inside the attach callback.
                if (errorNoData == null)
                {
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", "leaderboard_no_data", "leaderboard_no_data", (GameObject go) => {
                        errorNoData = go;
                        GameObjectHelper.SetStretched(errorNoData);
                    }, gameObject));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        protected override void AddLeaderboardNoWins(LeaderboardRanksRow firstPlaceRanksRow)
        {
            try
            {
                if (errorNoWins == null)
                {
                    // The callback hides the regular elements, then asks the no-wins component to
                    // build a row for the first-place entry.
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", "leaderboard_no_wins", "leaderboard_no_wins", (GameObject go) => {
                        errorNoWins = go;
                        GameObjectHelper.SetStretched(errorNoWins);
                        LeaderboardTournamentNoWins leaderboardTournamentNoWins = errorNoWins.GetComponent<LeaderboardTournamentNoWins>();
                        if (leaderboardElementsGO != null)
                        {
                            leaderboardElementsGO.SetActive(false);
                        }

                        if (leaderboardTournamentNoWins != null)
                        {
                            LeaderboardRankRowViewModel leaderboardRow = leaderboardTournamentNoWins.AddFirstPlaceRow(firstPlaceRanksRow);
                            if (leaderboardRow != null)
                            {
                                // The first-place row is the only row here, so it gets order 0; it
                                // is registered under that order and its container's current local
                                // position is stored before PrearrangeSingleSlot places it with
                                // the first-place data.
                                leaderboardRow.container = leaderboardRow.transform.parent.transform;
                                leaderboardRow.orderInModalAfterAnim = 0;

                                slotsByOrderAfterAnim[leaderboardRow.orderInModalAfterAnim] = leaderboardRow;
                                slotsOriginalLocalPositions[leaderboardRow.orderInModalAfterAnim] = leaderboardRow.GetContainer().localPosition;

                                PrearrangeSingleSlot(firstPlaceRanksRow, leaderboardRow, leaderboardRow.orderInModalAfterAnim, true);
                            }
                        }
                    }, gameObject));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        protected override void AddElements(string prefabSlug)
        {
            try
            {
                if (leaderboardElementsGO == null)
                {
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", prefabSlug, prefabSlug, (GameObject go) => {
                        leaderboardElementsGO = go;
                        GameObjectHelper.SetStretched(leaderboardElementsGO);
                        // GetComponent of LeaderboardTournamentElements also returns the landmarks
                        // subclass, which is what lets SetRankRowViewsOrderAndPosition take its
                        // landmark branch.
                        TowerLeaderboardElements leaderboardElements = leaderboardElementsGO.GetComponent<LeaderboardTournamentElements>();

                        // Animation listeners are registered before the four rank rows (orders 0
                        // to 3) are created.
                        AddAnimationsListeners();

                        //Initialise the rank rows
                        SetRankRowViewsOrderAndPosition(leaderboardElements, 0, 4);
                    }, gameObject));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        protected override void SetRankRowViewsOrderAndPosition(TowerLeaderboardElements leaderboardElements, int startOrderInModal, int numberOfRows)
        {
            // If the prefab has no elements component this is null and no rows are built.
            if (leaderboardElements != null)
            {
                LeaderboardRanksServerData ldbData = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());

                TowerLeaderboardLandmarksRanksServerData serverData = ldbData as TowerLeaderboardLandmarksRanksServerData;
                // The as-cast yields null for non-landmark data, which sends non-landmark data
                // down the plain AddRankRows path even for landmark elements.
                if (leaderboardElements is LeaderboardTournamentLandmarksElements && serverData != null)
                {
                    // Either the regular or the landmark top-four check is enough to choose the
                    // top-four holder, for the before and the after state alike.
                    bool userInTopFourBefore = serverData.UserIsInTopFourBeforeAnimation() || serverData.UserIsInTopFourLandmarkBeforeAnimation();
                    bool userInTopFourAfter = serverData.UserIsInTopFour() || serverData.UserIsInTopFourLandmark();

                    LeaderboardTournamentLandmarksElements leaderboardLandmarksElements = (LeaderboardTournamentLandmarksElements)leaderboardElements;

                    leaderboardLandmarksElements.AddRankRowsBasedOnData(startOrderInModal, numberOfRows, userInTopFourBefore, userInTopFourAfter, rankRowViewList =>
                    {
                        FillRowViewsWithData(rankRowViewList);
                    });
                }
                else
                {
                    leaderboardElements.AddRankRows(startOrderInModal, numberOfRows, rankRowViewList =>
                    {
                        FillRowViewsWithData(rankRowViewList);
                    });
                }
            }
        }

        /// <summary>
        /// Left empty, so this variant attaches no leaderboard info view.
        /// </summary>
        protected override void AddLeaderboardInfo()
        {
        }

        public override void SetUserAvatarVisibility(bool visible)
        {
            if (userRowView == null)
            {
                Debug.LogWarning("Cannot find userRowView SetUserAvatarVisibility");
                return;
            }

            // Transform.Find with a plain name searches direct children, so the user row needs a
            // child named "AvatarSlot"; without one, the .gameObject access throws.
            userRowView.transform.Find("AvatarSlot").gameObject.SetActive(visible);
        }

        public override GameObject GetUserAvatarGO()
        {
            if (userRowView != null)
            {
                return userRowView.transform.Find("AvatarSlot").gameObject;
            }
            return null;
        }

        public override GameObject GetUserScoreGO()
        {
            if (userRowView != null)
            {
                // Returns the user row's direct child "ScoreRight", or null when no user row
                // exists yet.
                return userRowView.transform.Find("ScoreRight").gameObject;
            }
            return null;
        }
    }
}
