/*
 * Drives the tower leaderboard modal. From the provider's latest rank data it picks which prefab
 * panels to attach through SlotChannel events (no data, no wins, full or top-four list, plus
 * info), lays four rank rows into slots and animates rows whose order changed. Init subscribes,
 * and the provider event stores ldb and starts listening for rank updates. AutoUpdate chooses the
 * panels, and attaching the rows records slot positions and calls PrearrangeSlotsPosition, which
 * shows each row at its old slot. TriggerSlotDragAnimation then moves rows to their new slots, and
 * when slot animations finish the before-values are reset to the after-values.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.Leaderboard
{
    public class TowerLeaderboardRanksViewModel : LeaderboardRanksViewModel
    {
        #region Variables and Properties
        /// <summary>
        /// When set, every AutoUpdate that shows the rank list plays the rank-up animation.
        /// autoPlayAnimationAtUpdate does the same only once: a LeaderboardUpdateWithCurrentScore
        /// event sets it, and it is cleared when the animation is triggered.
        /// </summary>
        public bool autoPlayAnimationAtStart;
        protected bool autoPlayAnimationAtUpdate;
        /// <summary>
        /// Cached panel instances; while one is non-null, its Add method publishes nothing. One
        /// elements field serves both the full and the top-four list, so whichever list slug is
        /// attached first blocks the other.
        /// </summary>
        protected GameObject leaderboardInfoGO;
        protected GameObject leaderboardElementsGO;
        /// <summary>
        /// Number of rank rows, with modal orders 0 to 3, that AddElements requests.
        /// </summary>
        protected const int numberOfElements = 4;
        /// <summary>
        /// Seconds used by TriggerSlotDragAnimationForRows. With these defaults the user row waits
        /// 0.5 and gets 0.75 for its points text. It then moves from 1.25 to 1.60, growing to 1.2
        /// until 1.53 and shrinking back, its particles play at 1.53, and it completes at 2.10
        /// after the 0.5 delay. Any other row moves from 1.25 to 1.55 and completes at 2.05.
        /// </summary>
        public float waitDuration = 0.5f;
        public float growDuration = 0.28f;
        public float shrinkDuration = 0.07f;
        public float textAnimationDuration = 0.75f;
        public float opponentMoveDuration = 0.3f;
        public float growScaleFactor = 1.2f;
        public float delayBeforeShowingTheNewRank = 0.5f;
        #endregion


        #region Public methods

        /// <summary>
        /// Every finished slot animation resets the before-values, so a later run starts from the
        /// shown state. The ldb check runs right after subscribing, so ldb is set here only if the
        /// provider answered during AddListener; otherwise the no-data panel is shown.
        /// </summary>
        public override void Init() {
            AtSlotAnimationsFinished.AddListener(delegate { ResetRankUpdatedDifferences(); });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, AtLeaderboardManager);
            EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardUpdateWithCurrentScore>(this, ev => {
                autoPlayAnimationAtUpdate = true;
            });

            if (this.ldb == null) {
                Logger.Error("LDB noone responded to provider LeaderboardBase");
                ShowErrorNoData();
            }
        }

        /// <summary>
        /// Rank updates are only listened for once ldb is known.
        /// </summary>
        public override void AtLeaderboardManager(StickyChannel.ProviderRequestAsync<LeaderboardBase> ev) {
            this.ldb = ev.instance;

            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, AtRankUpdate);
        }

        /// <summary>
        /// Publishes a detach for each of the five other panel slugs, then attaches the no-data
        /// panel if none is cached.
        /// </summary>
        public override void ShowErrorNoData() {
            RemoveElement("leaderboard_landmarks_elemets");
            RemoveElement("leaderboard_elemets");
            RemoveElement("leaderboard_elemets_top_four");
            RemoveElement("leaderboard_info");
            RemoveElement("leaderboard_no_wins");

            AddLeaderboardErrorNoData();
        }

        /// <summary>
        /// The latest rank data must be landmark data or the cast throws. The no-wins panel gets
        /// the first-place row, and the info panel is added as well.
        /// </summary>
        public override void ShowErrorNoWins() {
            RemoveElement("leaderboard_no_data");

            TowerLeaderboardLandmarksRanksServerData ldataLandmark = (TowerLeaderboardLandmarksRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
            AddLeaderboardNoWins(ldataLandmark.leaderboardFirstPlace);
            AddLeaderboardInfo();
        }

        public override void ShowElements() {
            RemoveElement("leaderboard_no_data");
            AddElements("leaderboard_elemets");
            AddLeaderboardInfo();
        }

        protected virtual void ShowElementsTopFour() {
            RemoveElement("leaderboard_no_data");
            AddElements("leaderboard_elemets_top_four");
            AddLeaderboardInfo();
        }

        /// <summary>
        /// Hides every slot, then for each non-null modalRanks4 row fills the view chosen by its
        /// order after the animation, but places it at the position of its order before it, so the
        /// drag animation later moves it home. For example, a user row going from order 3 to order
        /// 1 fills slot 1's view, shown at slot 3's position. The pool of unused default avatars is
        /// cleared first, so this pass hands them out afresh.
        /// </summary>
        protected override void PrearrangeSlotsPosition() {
            TowerLeaderboardRanksServerData ldata = (TowerLeaderboardRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
            foreach (var slot in slotsByOrderAfterAnim.Values) {
                slot.SetVisibility(false);
            }
            bool animNeeded = false;
            defaultAvatarIndexesNotUsed.Clear();
            foreach (var rankRow in ldata.modalRanks4) {
                if (rankRow == null) {
                    continue;
                }

                bool landmark = false;
                if (ldata.leaderboardFirstPlace != null) {
                    landmark = rankRow.rank == ldata.leaderboardFirstPlace.rank;
                }

                // Relies on slotsByOrderAfterAnim and slotsOriginalLocalPositions having been
                // filled by SetRankRowViewsOrderAndPosition.
                PrearrangeSingleSlot(rankRow, slotsByOrderAfterAnim[rankRow.orderInModalAfterAnim], rankRow.orderInModalBeforeAnim, landmark);
                if (rankRow.isUser) {
                    userRow = rankRow;
                    userRowView = slotsByOrderAfterAnim[rankRow.orderInModalAfterAnim];

                    // The user's view starts from the old rank only when both rank-up animation
                    // checks pass and an old rank is known.
                    if (HasInAnimationForRankUp() && HasRankUpAnimation() && userRow.HasOldRank()) {
                        // start from the previous slot position
                        userRow.visibleRankBeforeAnim = userRow.oldRank;
                    }
                }

                animNeeded = animNeeded || rankRow.orderInModalBeforeAnim != rankRow.orderInModalAfterAnim;
                Logger.Info("Leaderboard ranks [" + rankRow.orderInModalAfterAnim + "] " + rankRow.rank + " " + rankRow.points + " points " + (rankRow.name == null ? "null" : rankRow.name) + (rankRow.isUser ? " ME " : ""));
            }
        }

        /// <summary>
        /// Gives opponent rows a default avatar index from GetUniqueDefaultAvatar. It applies
        /// landmark styling only for non-HOF types, and rowView must then be a
        /// TowerLeaderboardRankRowViewModel. It then attaches the row and moves the container to
        /// the recorded local position for order.
        /// </summary>
        protected virtual void PrearrangeSingleSlot(LeaderboardRanksRow row, LeaderboardRankRowViewModel rowView, int order, bool landmarkRow = false) {
            RectTransform rt = rowView.GetContainer().gameObject.GetComponent<RectTransform>();

            if (!row.isUser) {
                row.GetDummyPlayer().defaultPictureAvatarIndex = GetUniqueDefaultAvatar();
            }

            if (landmarkRow && !LeaderboardTypes.IsHOFType(GetLdbTypeManager().GetCurrentLeaderboardType())) {
                TowerLeaderboardRankRowViewModel trrvm = (TowerLeaderboardRankRowViewModel)rowView;
                trrvm.SetLandmarkRow(landmarkRow);
            }

            rowView.AttachModel(row);
            rt.localPosition = slotsOriginalLocalPositions[order];
            rowView.SetVisibility(true);
            if (rowView.pointsNumber != null) {
                Logger.Info("Leaderboard ranks in view " + rowView.pointsNumber.text + " activeInHierarchy " + rowView.pointsNumber.gameObject.activeInHierarchy);
            }

        }

        /// <summary>
        /// Shows nothing without ldb, and the no-data panel when there are no ranks for the current
        /// type. Non-tower data falls back to the base behaviour. If the user is in the leaderboard
        /// it shows the top-four or full list, plus the rank-up animation when that is enabled and
        /// an auto-play flag is set; otherwise it shows the no-wins panel.
        /// </summary>
        public override void AutoUpdate() {
            if (ldb == null) {
                return;
            }

            if (ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType())) {
                LeaderboardRanksServerData _ldata = ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
                TowerLeaderboardRanksServerData ldata = _ldata as TowerLeaderboardRanksServerData; 
                if (ldata == null) {
                    base.AutoUpdate();
                    return;
                }
                
                if (ldata.UserIsInLeaderboard()) {
                    if (ldata.UserIsInTopFour()) {
                        ShowElementsTopFour();
                    }
                    else {
                        ShowElements();
                    }
                    if(HasRankUpAnimation()) {
                        if (autoPlayAnimationAtStart || autoPlayAnimationAtUpdate) {
                            // Cleared before triggering, so one update event plays the animation
                            // once.
                            autoPlayAnimationAtUpdate = false;
                            TriggerSlotDragAnimation();
                        }
                    }
                } else {
                    AddLeaderboardNoWins(ldata.leaderboardFirstPlace);
                    ShowErrorNoWins();
                }
            } else {
                ShowErrorNoData();
            }
        }

        /// <summary>
        /// SwipeAnimationFinished runs first in every case. Without ranks, the finished event fires
        /// at once, so its listeners, including the reset added in Init, still run. The latest data
        /// must be landmark data for the cast to succeed.
        /// </summary>
        public override void TriggerSlotDragAnimation() {

            SwipeAnimationFinished();

            if (!(ldb != null && ldb.HasRanksFor(GetLdbTypeManager().GetCurrentLeaderboardType()))) {
                AtSlotAnimationsFinished.Invoke();
                return;
            }

            TowerLeaderboardLandmarksRanksServerData ldata = (TowerLeaderboardLandmarksRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());

            TriggerSlotDragAnimationForRows(ldata.modalRanks4);
        }

        /// <summary>
        /// Builds one DOTween sequence per row whose order before and after differ; unchanged rows
        /// get none. Each sequence is tracked in activeAnimations. On completion it hands itself
        /// and its view to SlotDragAnimationFinished, and any exception is logged rather than
        /// thrown out of the DOTween callback.
        /// </summary>
        protected override void TriggerSlotDragAnimationForRows(List<LeaderboardRanksRow> ranksToAnimate) {

            float wait = waitDuration;
            float growDur = growDuration;
            float shrink = shrinkDuration;
            // The user row's move lasts the grow plus shrink time, so the scale pulse ends as the
            // row arrives.
            float totalDuration = growDur + shrink;

            // anim values
            Vector3 v3grow = new Vector3(growScaleFactor, growScaleFactor);

            foreach (LeaderboardRanksRow ldrcRow in ranksToAnimate) {
                LeaderboardRankRowViewModel rowView = slotsByOrderAfterAnim[ldrcRow.orderInModalAfterAnim];
                bool userRank = ldrcRow.isUser;

                this.Log("TOW LDB vm", "Animate row " + ldrcRow.orderInModalBeforeAnim + " to " + ldrcRow.orderInModalAfterAnim);
                // needs to animate
                if (ldrcRow.orderInModalBeforeAnim != ldrcRow.orderInModalAfterAnim) {

                    Sequence tweenSeq = DOTween.Sequence();
                    tweenSeq.AppendInterval(wait);

                    if (userRank) {
                        Vector3 moveToLocalPos = slotsOriginalLocalPositions[ldrcRow.orderInModalAfterAnim];

                        rowView.UpdatePointsWithDataAfterAnim();
                        tweenSeq.AppendInterval(textAnimationDuration);
                        tweenSeq.AppendCallback(delegate {
                            // As last sibling the container draws above the rows it passes; the
                            // highlight jumps straight to the destination slot.
                            rowView.GetContainer().SetAsLastSibling();
                            if (highlightObject != null) {
                                highlightObject.transform.localPosition = moveToLocalPos;
                            }
                        });

                        tweenSeq.Append(rowView.GetContainer().DOLocalMove(moveToLocalPos, totalDuration));
                        // Inserted at absolute times inside the sequence: growth starts with the
                        // move, and shrinking starts when growth ends.
                        tweenSeq.Insert(wait + textAnimationDuration, rowView.GetContainer().DOScale(v3grow, growDur));
                        tweenSeq.Insert(wait + textAnimationDuration + growDur, rowView.GetContainer().DOScale(Vector3.one, shrink));

                        // Anim user particle on rate up
                        Sequence seq = DOTween.Sequence();
                        // A separate sequence fires the particles at the peak of the growth; it is
                        // not added to activeAnimations.
                        seq.AppendInterval(wait + textAnimationDuration + growDur);
                        seq.AppendCallback(delegate{
                            TowerLeaderboardRankRowViewModel trrvm = (TowerLeaderboardRankRowViewModel)rowView;
                            trrvm.particleAnimation.Play();
                        });
                        seq.Play();

                    } else {
                        tweenSeq.AppendInterval(textAnimationDuration);
                        tweenSeq.Append(rowView.GetContainer().DOLocalMove(slotsOriginalLocalPositions[ldrcRow.orderInModalAfterAnim], opponentMoveDuration));
                    }

                    //wait before rank upadte
                    tweenSeq.AppendInterval(delayBeforeShowingTheNewRank);
                    tweenSeq.OnComplete(delegate {
                        try {
                            this.SlotDragAnimationFinished(tweenSeq, rowView);
                        } catch(Exception e) {
                            Debug.LogError(e);
                        }
                    });

                    tweenSeq.Play();
                    activeAnimations.Add(tweenSeq);
                }
            }
        }

        
        /// <summary>
        /// The user's avatar and score objects that a node transition moves between modals; this
        /// view has none.
        /// </summary>
        public virtual GameObject GetUserAvatarGO() {
            return null;
        }

        public virtual GameObject GetUserScoreGO() {
            return null;
        }

        /// <summary>
        /// Runs after slot animations finish. It copies rank, points and order after the animation
        /// into the before-values of serverRanks, modalRanks3 and modalRanks4, so a repeat trigger
        /// on the same data finds no order change and moves no rows.
        /// </summary>
        public virtual void ResetRankUpdatedDifferences() {
            TowerLeaderboardRanksServerData ldata = (TowerLeaderboardRanksServerData)ldb.GetLatestRank(GetLdbTypeManager().GetCurrentLeaderboardType());
            
            if(ldata == null) {
                return;
            }
            
            foreach(var item in ldata.serverRanks) {
                item.visibleRankBeforeAnim = item.visibleRankAfterAnim;
                item.visiblePointsBeforeAnim = item.visiblePointsAfterAnim;
                item.orderInModalBeforeAnim = item.orderInModalAfterAnim;
            }
            foreach(var item in ldata.modalRanks3) {
                item.visibleRankBeforeAnim = item.visibleRankAfterAnim;
                item.visiblePointsBeforeAnim = item.visiblePointsAfterAnim;
                item.orderInModalBeforeAnim = item.orderInModalAfterAnim;
            }
            foreach(var item in ldata.modalRanks4) {
                item.visibleRankBeforeAnim = item.visibleRankAfterAnim;
                item.visiblePointsBeforeAnim = item.visiblePointsAfterAnim;
                item.orderInModalBeforeAnim = item.orderInModalAfterAnim;
            }
        }

        /// <summary>
        /// Attaches the info panel once. The field is set only inside the setup callback, so it
        /// stays null until the prefab has been attached. Publishing errors are logged by message
        /// only.
        /// </summary>
        protected virtual void AddLeaderboardInfo()
        {
            try
            {
                if (leaderboardInfoGO == null)
                {
                    EventBus.Instance.Publish(
                        new SlotChannel.AttachPrefab("TowerLeaderboard", "leaderboard_info", "leaderboard_info",
                            new SlotChannel.CustomModalSetup((GameObject go) =>
                            {
                                leaderboardInfoGO = go;
                                leaderboardInfoGO.SetStretched();
                                TowerLeaderboardInfo tli = leaderboardInfoGO.GetComponent<TowerLeaderboardInfo>();

                                if (tli != null)
                                {
                                    tli.UpdateInfoText(GetLdbTypeManager());
                                }
                            }), gameObject, false)
                    );
                }
            }
            catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }
        protected virtual void AddLeaderboardErrorNoData()
        {
            try
            {
                if (errorNoData == null)
                {
                    EventBus.Instance.Publish(
                    new SlotChannel.AttachPrefab("TowerLeaderboard", "leaderboard_no_data", "leaderboard_no_data",
                        new SlotChannel.CustomModalSetup((GameObject go) =>
                        {
                            errorNoData = go;
                            errorNoData.SetStretched();
                        }), gameObject, false)
                    );
                }
            }
            catch (Exception e){
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// On attach, the elements panel, if present, is deactivated so only the no-wins panel
        /// shows, and the first-place row is passed to the new panel.
        /// </summary>
        protected virtual void AddLeaderboardNoWins(LeaderboardRanksRow firstPlaceRanksRow)
        {
            try
            {
                if (errorNoWins == null)
                {
                    EventBus.Instance.Publish(
                    new SlotChannel.AttachPrefab("TowerLeaderboard", "leaderboard_no_wins", "leaderboard_no_wins",
                        new SlotChannel.CustomModalSetup((GameObject go) =>
                        {
                            errorNoWins = go;
                            errorNoWins.SetStretched();
                            TowerLeaderboardNoWins tlnw = errorNoWins.GetComponent<TowerLeaderboardNoWins>();
                            if(leaderboardElementsGO!= null) {
                                leaderboardElementsGO.SetActive(false);
                            }
                            if(tlnw!=null) {
                                tlnw.AddFirstPlaceRow(firstPlaceRanksRow);
                            }
                            
                        }), gameObject, false)
                    );
                }
            }
            catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Cached fields are not cleared here. The Add methods attach a slug again only once the
        /// cached object compares equal to null, as Unity does for destroyed objects.
        /// </summary>
        protected void RemoveElement(string prefabSlug)
        {
            EventBus.Instance.Publish(new SlotChannel.DetachPrefab(prefabSlug, null));
        }

        /// <summary>
        /// Once attached, the panel's animation callbacks are forwarded, and numberOfElements rank
        /// rows from order 0 are built, which then prearranges the slots.
        /// </summary>
        protected virtual void AddElements(string prefabSlug)
        {
            try
            {
                if (leaderboardElementsGO == null)
                {
                    EventBus.Instance.Publish(
                        new SlotChannel.AttachPrefab("TowerLeaderboard", prefabSlug, prefabSlug,
                            new SlotChannel.CustomModalSetup((GameObject go) =>
                            {
                                leaderboardElementsGO = go;
                                leaderboardElementsGO.SetStretched();
                                TowerLeaderboardElements tle = leaderboardElementsGO.GetComponent<TowerLeaderboardElements>();

                                // adding the animations to the first group of animations in each leaderboard
                                AddAnimationsListeners();

                                // starting the set of rank row views
                                SetRankRowViewsOrderAndPosition(tle, 0, numberOfElements);

                            }), gameObject, false)
                    );
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Does nothing for a null component or for an empty or null row list. Each view is stored
        /// by its order after the animation, together with its container's current local position;
        /// those positions are the slot targets for prearranging and for the drag animation.
        /// </summary>
        protected virtual void SetRankRowViewsOrderAndPosition(TowerLeaderboardElements leaderboardElements, int startOrderInModal, int numberOfRows)
        {
            if (leaderboardElements != null)
            {
                leaderboardElements.AddRankRows(startOrderInModal, numberOfRows, delegate (List<LeaderboardRankRowViewModel> rankRowViewList)
                {
                    if (rankRowViewList != null && rankRowViewList.Count > 0)
                    {
                        // save views by order
                        foreach (var rankRowView in rankRowViewList)
                        {
                            slotsByOrderAfterAnim[rankRowView.orderInModalAfterAnim] = rankRowView;
                            slotsOriginalLocalPositions[rankRowView.orderInModalAfterAnim] = rankRowView.GetContainer().localPosition;
                        }

                        PrearrangeSlotsPosition();
                    }
                });
            }
        }

        /// <summary>
        /// Searches children, including inactive ones, and forwards only the enter and exit
        /// finished events of the first one found. At least one LeaderboardAnimationsCallbacks must
        /// exist under this object.
        /// </summary>
        protected void AddAnimationsListeners()
        {
            LeaderboardAnimationsCallbacks[] animCallbacks = GetComponentsInChildren<LeaderboardAnimationsCallbacks>(true);
            animCallbacks[0].AtEnterAnimationFinished.AddListener(delegate {
                AtEnterAnimationFinished.Invoke();
            });
            animCallbacks[0].AtExitAnimationFinished.AddListener(delegate {
                AtExitAnimationFinished.Invoke();
            });
        }

        #endregion
    }
}
