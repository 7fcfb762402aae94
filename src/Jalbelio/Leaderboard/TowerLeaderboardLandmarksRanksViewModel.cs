/*
 * Extends the tower leaderboard ranks view with a landmark variant. When the latest rank data has
 * both new and old landmark rows and no landmark was passed in the new data, it shows a separate
 * layout, places slots from two row lists, and plays a scripted DOTween timeline that lifts the
 * user row past a landmark. In every other case it defers to the base class. AutoUpdate picks the
 * layout and may call TriggerSlotDragAnimation, which sends control to either the base animation
 * or DoLandmarksAnimation. Both read the slotsByOrderAfterAnim dictionary that
 * FillRowViewsWithData fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Jalbelio.Events;

namespace Jalbelio.Leaderboard
{
    public class TowerLeaderboardLandmarksRanksViewModel : TowerLeaderboardRanksViewModel
    {
        /// <summary>
        /// These vectors are reassigned by SetLandmarksAnimationPositions at the start of every
        /// DoLandmarksAnimation. The offsets that a run adds to moveToLocalPos therefore never
        /// carry over into the next run.
        /// </summary>
        protected Vector3 growScale;
        protected Vector3 offsetTopFour;
        protected Vector3 oneCellOffsetBefore;
        protected Vector3 containerAfterAnimation;
        /// <summary>
        /// Local position that the user row moves to while it pauses at the landmark.
        /// </summary>
        protected Vector3 landmarkPassStop;
        /// <summary>
        /// Final local target for the user row and the highlight. It starts at (0, 950) and grows
        /// with extra moving rows and the top-four offset.
        /// </summary>
        protected Vector3 moveToLocalPos;
        protected Vector3 containerLandmarkStop;
        public TowerLeaderboardLandmarksRanksViewModel()
        {
            
        }
        override public void AtLeaderboardManager(StickyChannel.ProviderRequestAsync<LeaderboardBase> ev)
        {
            base.AtLeaderboardManager(ev);
        }
        /// <summary>
        /// SwipeAnimationFinished runs before any check. When there is no board or no ranks for the
        /// current type, AtSlotAnimationsFinished is still invoked, so listeners waiting for the
        /// end of the animation are released.
        /// </summary>
        override public void TriggerSlotDragAnimation()
        {
            SwipeAnimationFinished();
            if (ldb == null)
            {
                AtSlotAnimationsFinished.Invoke();
                return;
            }
            if (!ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
            {
                AtSlotAnimationsFinished.Invoke();
                return;
            }
            // The argument is ignored by the override below, which takes its rows from modalRanks4
            // of the latest rank.
            TriggerSlotDragAnimationForRows(null);
        }

        /// <summary>
        /// Returns true only when a board exists, the latest rank has landmark rows and old rows,
        /// and no landmark was passed in the new data. PrearrangeSlotsPosition uses the same three
        /// conditions to choose its landmark layout.
        /// </summary>
        public virtual bool HasLandmarkAnimation()
        {
            if (ldb != null)
            {
                TowerLeaderboardLandmarksRanksServerData rank = (TowerLeaderboardLandmarksRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
                var newModalRanksAvailable = rank.HasLeaderboardLandmarks();
                var modalRanksOldAvailable = rank.OldRanksAvailable();
                var landmarkPassedInNewData = rank.HasLandmarkPassedInNewData();
                if (!newModalRanksAvailable || !modalRanksOldAvailable || landmarkPassedInNewData)
                {
                    return false;
                }
                return true;
            }
            return false;
         }
        
        /// <summary>
        /// The landmark timeline runs only when HasLandmarkAnimation holds. Otherwise the base
        /// animation gets the new rows. With no board, neither runs.
        /// </summary>
        override protected void TriggerSlotDragAnimationForRows(List<LeaderboardRanksRow> ranksToAnimate)
        {
            if (ldb != null)
            {
                TowerLeaderboardLandmarksRanksServerData rank = (TowerLeaderboardLandmarksRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
                if (!HasLandmarkAnimation())
                {
                    base.TriggerSlotDragAnimationForRows(rank.modalRanks4);
                }
                else
                {
                    DoLandmarksAnimation(rank.modalRanks4);
                }
            }
        }

        /// <summary>
        /// Worked values: containerAfterAnimation is (0, -1100), so moveToLocalPos = (0, 1100) -
        /// (0, 150) = (0, 950) and containerLandmarkStop = (0, -550). growScale sets x and y to
        /// growScaleFactor and leaves z at 0.
        /// </summary>
        protected virtual void SetLandmarksAnimationPositions()
        {
            growScale = new Vector3(growScaleFactor, growScaleFactor);
            offsetTopFour = new Vector3(0f, 60f);
            oneCellOffsetBefore = new Vector3(0f, 243f);
            containerAfterAnimation = new Vector3(0f, -1100);
            landmarkPassStop = new Vector3(0f, 700);
            moveToLocalPos = -containerAfterAnimation - new Vector3(0f, 150);
            containerLandmarkStop = containerAfterAnimation / 2f;
        }
        /// <summary>
        /// Climbs four parents from the slot with order 0. The dictionary indexer throws if key 0
        /// is missing, so slots must be filled first.
        /// </summary>
        protected virtual GameObject GetAnimationContainer()
        {
            return slotsByOrderAfterAnim[0].transform.parent.parent.parent.parent.gameObject;
        }
        /// <summary>
        /// GetComponentInParent also checks the container itself. The method returns false when no
        /// landmark elements component is found on the container or above it.
        /// </summary>
        protected virtual Boolean IsUserInTopFourAfterLandmarkAnimation()
        {
            var animationContainer = GetAnimationContainer();
            if (animationContainer != null)
            {
                var leaderboardElements = animationContainer.GetComponentInParent<TowerLeaderboardLandmarksElements>();
                if (leaderboardElements != null)
                {
                   return leaderboardElements.IsUserInTopFourAfter();
                }
            }
            return false;
        }
        /// <summary>
        /// The timeline is measured from T0 = waitDuration + textAnimationDuration. The user row
        /// grows at T0, moves with the container to the landmark stop from T0 + 0.2, and pulses
        /// four times. It then moves to moveToLocalPos while opponents slide down one cell, and
        /// shrinks at T0 + growDuration + 2.3.
        /// </summary>
        protected virtual void DoLandmarksAnimation(List<LeaderboardRanksRow> ranksToAnimate)
        {
            SetLandmarksAnimationPositions();

            float presenceDurationWaitAnimation = growDuration + shrinkDuration;
            float bottomWaitAppearInterval = 0.2f;
            float bottomWaitAnimationPresenceScale = 1.1f;
            // Start of the pulse. For example, with wait 1, text 0.5 and grow and shrink 0.3 each,
            // presence is 0.6 and this gives 2 + 0.5 + 0.2 + 0.6 = 3.3.
            float bottomWaitTotalWaitAnimationPresence = waitDuration * 2.0f + textAnimationDuration + bottomWaitAppearInterval + presenceDurationWaitAnimation;
            float layoutMoveBelowTextInterval = 1.3f;

            var animationContainer = GetAnimationContainer();

            AlraVex.LeaderboardRankRowViewModel rowView = null;
            var rowsToMoveDown = new List<AlraVex.LeaderboardRankRowViewModel>();

            // Selects the user row, keeping the last slot found whose model is the user. It also
            // collects every non-user row whose visible rank changes during the animation; those
            // are the rows pushed down.
            foreach (var slot in slotsByOrderAfterAnim.Values)
            {
                if (slot.HasModel() && slot.GetModel().isUser)
                {
                    rowView = slot;
                }
                if (slot.HasModel() && !slot.GetModel().isUser && slot.GetModel().visibleRankBeforeAnim != slot.GetModel().visibleRankAfterAnim)
                {
                    rowsToMoveDown.Add(slot);
                }
            }

            var seq = DOTween.Sequence();

            seq.AppendInterval(waitDuration);

            // Each moving row after the first raises the target by one cell. For example, 3 moving
            // rows give 950 + 2 × 243 = 1436.
            if (rowsToMoveDown.Count > 1)
            {
                moveToLocalPos += oneCellOffsetBefore * (rowsToMoveDown.Count - 1);
            }
            if (IsUserInTopFourAfterLandmarkAnimation())
            {
               moveToLocalPos += offsetTopFour;
            }

            // Requires that a user slot was found above, because rowView is dereferenced here and
            // in the callbacks. The points update plays during the text interval appended next.
            rowView.UpdatePointsWithDataAfterAnim();

            seq.AppendInterval(textAnimationDuration);

            //Position user row in 2 position of top 4
            seq.AppendCallback(() =>
            {
                // Moving the user row to the last sibling draws it above the other rows. The
                // highlight jumps to the final target at the same moment.
                rowView.GetContainer().SetAsLastSibling();
                if (highlightObject != null)
                {
                    highlightObject.transform.localPosition = moveToLocalPos;
                }
            });

            seq.Insert(waitDuration + textAnimationDuration, rowView.GetContainer().DOScale(growScale, growDuration));

            seq.Insert(waitDuration + textAnimationDuration + growDuration + 2.3f, rowView.GetContainer().DOScale(Vector3.one, shrinkDuration));

            //Appear and make shake rank above user
            seq.Insert(waitDuration + textAnimationDuration + 0.2f, animationContainer.transform.DOLocalMove(containerLandmarkStop, presenceDurationWaitAnimation + waitDuration));
            seq.Insert(waitDuration + textAnimationDuration + 0.2f, rowView.GetContainer().DOLocalMove(landmarkPassStop, presenceDurationWaitAnimation + waitDuration));

            // Four 0.2 s steps alternate between 1.1 × growScale and growScale. With the example
            // values they run from 3.3 to 4.1.
            seq.Insert(bottomWaitTotalWaitAnimationPresence, rowView.GetContainer().DOScale(growScale * bottomWaitAnimationPresenceScale, bottomWaitAppearInterval));
            seq.Insert(bottomWaitTotalWaitAnimationPresence + bottomWaitAppearInterval, rowView.GetContainer().DOScale(growScale, bottomWaitAppearInterval));
            seq.Insert(bottomWaitTotalWaitAnimationPresence + bottomWaitAppearInterval*2f, rowView.GetContainer().DOScale(growScale * bottomWaitAnimationPresenceScale, bottomWaitAppearInterval));
            seq.Insert(bottomWaitTotalWaitAnimationPresence + bottomWaitAppearInterval * 3f, rowView.GetContainer().DOScale(growScale, bottomWaitAppearInterval));
            // The second move starts at T0 + presence + 1.3 (3.4 in the example), so it overlaps
            // the end of the pulse.
            seq.Insert(waitDuration + textAnimationDuration + presenceDurationWaitAnimation + layoutMoveBelowTextInterval, animationContainer.transform.DOLocalMove(containerAfterAnimation, presenceDurationWaitAnimation + waitDuration));
            seq.Insert(waitDuration + textAnimationDuration + presenceDurationWaitAnimation + layoutMoveBelowTextInterval, rowView.GetContainer().DOLocalMove(moveToLocalPos, presenceDurationWaitAnimation + waitDuration));

            //Move back opponents rows and animate their trophy and points
            for (int i = 0; i < rowsToMoveDown.Count; i++)
            {
                var slot = rowsToMoveDown[i];
                // The target is computed from the parent's position when the timeline is built,
                // one cell (243) lower.
                var newLocalPosition = slot.transform.parent.localPosition - oneCellOffsetBefore;
                seq.Insert(waitDuration + textAnimationDuration + 2.3f, slot.transform.parent.DOLocalMove(newLocalPosition, opponentMoveDuration));
            }

            // A second, independent sequence. It fires the particles when the shrink starts and
            // updates opponent ranks one second later. Only seq is added to activeAnimations.
            var animationSeq = DOTween.Sequence();

            animationSeq.AppendInterval(waitDuration + textAnimationDuration + growDuration + 2.3f);

            animationSeq.AppendCallback(() =>
            {
                // The cast requires the user row to be a TowerLeaderboardRankRowViewModel.
                var towerRankRowViewModel = (TowerLeaderboardRankRowViewModel)rowView;
                towerRankRowViewModel.particleAnimation.Play();
            });

            animationSeq.AppendInterval(1.0f);

            animationSeq.AppendCallback(() =>
            {
                foreach (var slot in rowsToMoveDown)
                {
                    slot.UpdateRankWithDataAfterAnim();
                }
            });

            animationSeq.Play();
            // Because the inserts extend the sequence, this interval is added after the last
            // inserted tween ends. SlotDragAnimationFinished therefore runs
            // delayBeforeShowingTheNewRank seconds after the timeline.
            seq.AppendInterval(delayBeforeShowingTheNewRank);
            seq.OnComplete(() =>
            {
                // Exceptions from the finish handler are logged rather than thrown out of the
                // tween callback.
                try
                {
                    SlotDragAnimationFinished(seq, rowView);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            });
            seq.Play();
            activeAnimations.Add(seq);
        }
        /// <summary>
        /// Without a board nothing happens. With no ranks for the current type, the no-data error
        /// is shown. When the data is not landmark data, the base class handles it.
        /// </summary>
        public override void AutoUpdate()
        {
            if (ldb == null)
            {
                return;
            }
            if (!ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))
            {
                ShowErrorNoData();
                return;
            }
            var landmarkRanks = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());

            TowerLeaderboardLandmarksRanksServerData leaderboardLandmarkRanks = landmarkRanks as TowerLeaderboardLandmarksRanksServerData;

            if (leaderboardLandmarkRanks == null)
            {
                base.AutoUpdate();
                return;
            }

            if (leaderboardLandmarkRanks.UserIsInLeaderboard())
            {
                var noRankUpAnimation = !HasRankUpAnimation();
                var newModalRanksAvailable = leaderboardLandmarkRanks.HasLeaderboardLandmarks();
                var modalRanksOldAvailable = leaderboardLandmarkRanks.OldRanksAvailable();
                var landmarkPassedInNewData = leaderboardLandmarkRanks.HasLandmarkPassedInNewData();
                // The landmark layout needs the same conditions as HasLandmarkAnimation plus a
                // pending rank-up. In every other case the top-four layout is shown when either
                // top-four check passes, and the regular layout otherwise.
                if (!newModalRanksAvailable || !modalRanksOldAvailable || noRankUpAnimation || landmarkPassedInNewData)
                {
                    if (leaderboardLandmarkRanks.UserIsInTopFour(1) || leaderboardLandmarkRanks.UserIsInTopFourLandmark())
                    {
                        ShowElementsTopFour();
                    }
                    else
                    {
                        ShowElements();
                    }
                }
                else
                {
                    ShowLandmarksElements();
                }
                
                // When there is no rank-up, the layout is shown but no animation starts.
                if (noRankUpAnimation)
                {
                    return;
                }
                if (autoPlayAnimationAtStart || autoPlayAnimationAtUpdate)
                {
                    // The update flag is cleared before triggering, so one update request plays
                    // the animation at most once.
                    autoPlayAnimationAtUpdate = false;
                    TriggerSlotDragAnimation();
                }
            }
            else
            {
                // A user not in the leaderboard sees the no-wins view seeded with the first-place
                // row.
                AddLeaderboardNoWins(leaderboardLandmarkRanks.leaderboardFirstPlace);
                ShowErrorNoWins();
            }
        }
        protected virtual void ShowLandmarksElements()
        {
            RemoveElement("leaderboard_no_data");
            AddElements("leaderboard_landmarks_elemets");
            AddLeaderboardInfo();
        }
        override public void ShowElements()
        {
            RemoveElement("leaderboard_no_data");
            AddElements("leaderboard_elemets");
            AddLeaderboardInfo();
        }
        override protected void ShowElementsTopFour()
        {
            RemoveElement("leaderboard_no_data");
            AddElements("leaderboard_elemets_top_four");
            AddLeaderboardInfo();
        }
        /// <summary>
        /// Landmark elements with landmark data get the user's top-four state before and after the
        /// animation, so they can pick their row set. Any other elements get plain rows. Both paths
        /// register the created rows through FillRowViewsWithData, and null elements add nothing.
        /// </summary>
        override protected void SetRankRowViewsOrderAndPosition(TowerLeaderboardElements leaderboardElements, int startOrderInModal, int numberOfRows)
        {
            if (leaderboardElements != null)
            {
                var landmarkRanks = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
                var landmarkLeaderboard = landmarkRanks as TowerLeaderboardLandmarksRanksServerData;
                var towerLeaderboardElements = leaderboardElements as TowerLeaderboardLandmarksElements;
                if (towerLeaderboardElements is TowerLeaderboardLandmarksElements && landmarkLeaderboard != null)
                {
                    var topFourBefore = landmarkLeaderboard.UserIsInTopFourBeforeAnimation() || landmarkLeaderboard.UserIsInTopFourLandmarkBeforeAnimation();
                    var topFourAfter = landmarkLeaderboard.UserIsInTopFour(1) || landmarkLeaderboard.UserIsInTopFourLandmark();
                    TowerLeaderboardLandmarksElements towerElements = (TowerLeaderboardLandmarksElements)towerLeaderboardElements;
                    towerElements.AddRankRowsBasedOnData(startOrderInModal, numberOfRows, topFourBefore, topFourAfter, (List<AlraVex.LeaderboardRankRowViewModel> rankRowViewList) =>
                    {
                        FillRowViewsWithData(rankRowViewList);
                    });
                }
                else
                {
                    leaderboardElements.AddRankRows(startOrderInModal, numberOfRows, (List<AlraVex.LeaderboardRankRowViewModel> rankRowViewList) =>
                    {
                        FillRowViewsWithData(rankRowViewList);
                    });
                }
            }
        }
        /// <summary>
        /// Indexes each row view by its after-animation order and records its container position at
        /// that moment as the original position. A duplicate order overwrites the earlier entry. An
        /// empty or null list skips PrearrangeSlotsPosition.
        /// </summary>
        protected void FillRowViewsWithData(List<AlraVex.LeaderboardRankRowViewModel> rankRowViewList)
        {
            if (rankRowViewList != null && rankRowViewList.Count > 0)
            {
                foreach (var rowView in rankRowViewList)
                {
                    slotsByOrderAfterAnim[rowView.orderInModalAfterAnim] = rowView;
                    slotsOriginalLocalPositions[rowView.orderInModalAfterAnim] = rowView.GetContainer().localPosition;
                }
                PrearrangeSlotsPosition();
            }
        }
        override protected void PrearrangeSlotsPosition()
        {
            var landmarkRanks = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
            var landmarkLeaderboard = landmarkRanks as TowerLeaderboardLandmarksRanksServerData;
            if (landmarkLeaderboard == null)
            {
                base.PrearrangeSlotsPosition();
                return;
            }
            var newModalRanksAvailable = landmarkLeaderboard.HasLeaderboardLandmarks();
            var modalRanksOldAvailable = landmarkLeaderboard.OldRanksAvailable();
            var landmarkPassedInNewData = landmarkLeaderboard.HasLandmarkPassedInNewData();
            // Same gate as HasLandmarkAnimation; without landmark data the base placement is used.
            if (!newModalRanksAvailable || !modalRanksOldAvailable || landmarkPassedInNewData)
            {
                base.PrearrangeSlotsPosition();
                return;
            }

            // Every slot is hidden first, so slots that the loops below do not place stay hidden.
            foreach (var rowView in slotsByOrderAfterAnim.Values)
            {
                rowView.SetVisibility(false);
            }

            defaultAvatarIndexesNotUsed.Clear();
            LeaderboardRanksRow userRanksRow = null;

            // New rows occupy slots keyed by their after order and start from their before order.
            // A row pulses when its rank equals the first place. The user's row is held back when
            // it has an old rank, so it can be placed among the old rows.
            foreach (var ranksRow in landmarkLeaderboard.modalRanks4)
            {
                var pulseAnimation = ranksRow.rank == landmarkLeaderboard.leaderboardFirstPlace.rank;
                if (ranksRow.isUser && ranksRow.HasOldRank())
                {
                    userRanksRow = ranksRow;
                    continue;
                }
                PrearrangeSingleSlot(ranksRow, slotsByOrderAfterAnim[ranksRow.orderInModalAfterAnim], ranksRow.orderInModalBeforeAnim, pulseAnimation);
            }
            var modalRanks4Old = landmarkLeaderboard.modalRanks4Old;
            var numberOfRowsInModalNew = landmarkLeaderboard.modalRanks4.Count;
            // Old rows use keys shifted by the number of new rows. For example, with 4 new rows,
            // old order 1 maps to slot 5. Rows without such a slot are skipped. A row pulses when
            // its rank equals the passed landmark's rank.
            foreach (var ranksRow in modalRanks4Old)
            {
                var pulseAnimation = ranksRow.rank == landmarkLeaderboard.leaderboardLandmarkPassed.rank;
                if (slotsByOrderAfterAnim.ContainsKey(ranksRow.orderInModalAfterAnim + numberOfRowsInModalNew))
                {
                    if (ranksRow.isUser && userRanksRow != null)
                    {
                        // The user's new data is placed at the user's old position, so the
                        // animation starts with the user below the landmark.
                        PrearrangeSingleSlot(userRanksRow, slotsByOrderAfterAnim[ranksRow.orderInModalAfterAnim + numberOfRowsInModalNew], ranksRow.orderInModalBeforeAnim + numberOfRowsInModalNew, pulseAnimation);
                    }
                    else
                    {
                        PrearrangeSingleSlot(ranksRow, slotsByOrderAfterAnim[ranksRow.orderInModalAfterAnim + numberOfRowsInModalNew], ranksRow.orderInModalBeforeAnim + numberOfRowsInModalNew, pulseAnimation);
                    }
                }
            }

            // Records the last slot whose model is the user as userRowView.
            foreach (var rowView in slotsByOrderAfterAnim.Values)
            {
                if (rowView.HasModel() && rowView.GetModel().isUser)
                {
                    userRowView = rowView;
                }
            }
        }
        /// <summary>
        /// The landmark and old-row lists are emptied in place on the object returned by
        /// GetLatestRank. Later checks of that data then see them empty.
        /// </summary>
        override public void ResetRankUpdatedDifferences()
        {
            base.ResetRankUpdatedDifferences();
            var landmarkRanks = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
            var landmarkLeaderboard = landmarkRanks as TowerLeaderboardLandmarksRanksServerData;
            if (landmarkLeaderboard != null)
            {
                if (landmarkLeaderboard.leaderboardLandmakrs != null)
                {
                    landmarkLeaderboard.leaderboardLandmakrs.Clear();
                }
                if (landmarkLeaderboard.modalRanks4Old != null)
                {
                    landmarkLeaderboard.modalRanks4Old.Clear();
                }
            }
        }
        /// <summary>
        /// The no-wins prefab is attached only once, while errorNoWins is unset. The try block
        /// covers the Publish call, so a failure there is logged by its message only.
        /// </summary>
        override protected void AddLeaderboardNoWins(LeaderboardRanksRow firstPlaceRanksRow)
        {
            try
            {
                if (errorNoWins == null) 
                {
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboard", "leaderboard_no_wins",
                        "leaderboard_no_wins", new SlotChannel.CustomModalSetup((GameObject go) =>
                        {
                            errorNoWins = go;
                            GameObjectHelper.SetStretched(errorNoWins);
                            var noWins = errorNoWins.GetComponent<TowerLeaderboardNoWins>();
                            if (leaderboardElementsGO != null) 
                            {
                                leaderboardElementsGO.SetActive(false);
                            }
                            if (noWins != null) 
                            {
                                var firstPlaceRow = noWins.AddFirstPlaceRow(firstPlaceRanksRow);
                                if (firstPlaceRow != null)
                                {
                                    // The container must be set before GetContainer is read. The
                                    // row is registered as order 0 in both dictionaries, like a
                                    // regular slot, and placed with its pulse on.
                                    firstPlaceRow.container = firstPlaceRow.transform.parent.transform;
                                    firstPlaceRow.orderInModalAfterAnim = 0;
                                    slotsByOrderAfterAnim[firstPlaceRow.orderInModalAfterAnim] = firstPlaceRow;
                                    slotsOriginalLocalPositions[firstPlaceRow.orderInModalAfterAnim] = firstPlaceRow.GetContainer().localPosition;
                                    PrearrangeSingleSlot(firstPlaceRanksRow, firstPlaceRow, firstPlaceRow.orderInModalAfterAnim, true);
                                }
                            }
                        }), gameObject, false));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

    }
}
