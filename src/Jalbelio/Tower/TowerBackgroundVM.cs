/*
 * Drives the default tower's background, a stack of pieces, one per slot, that scroll upward with
 * the elevator and are reused once out of view. Start waits a frame and takes the office from a
 * sticky provider. It disables the object unless the tower type matches validTowerType; otherwise
 * it runs Init and then AddListeners, both of which subclasses override. Init attaches the pieces,
 * builds each for a floor range derived from the current round, and pre-scrolls them so the bottom
 * piece matches the round. StartElevatorUp or BuildLastFloor tweens the pieces up together, and
 * RecycleBottomToTop moves the bottom piece to the top with a new range. The pieces list stays
 * ordered bottom to top, matching slotPositions.
 */
using System.Collections;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using AlraVex;
using DG.Tweening;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.Tower
{
    [DisallowMultipleComponent]
    public class TowerBackgroundVM : LanmeLia
    {
        /// <summary>
        /// Ordered bottom to top: index 0 receives the lowest piece, and the last index is where
        /// recycled pieces are placed.
        /// </summary>
        public Transform[] slotPositions;

        protected List<TowerBackgroundPieceVM> pieces;
        protected int currentRound;
        /// <summary>
        /// Single-floor scrolls applied in Init so that the bottom piece's range lines up with
        /// currentRound; for positive rounds it lies between 0 and floorsHeight - 1.
        /// </summary>
        protected int scrollsDownNeeded;
        protected TowerManagerOffice towerManagerOffice;
        protected DashboardEventsManager dashboardEventsManager;

        protected virtual TowerType validTowerType => TowerType.Default;

        private void Start()
        {
            base.Start();

            StartCoroutine(StartDelayed());
        }

        private IEnumerator StartDelayed()
        {
            // Any non-null yield resumes the coroutine on the next frame, so everything below runs
            // a frame after Start.
            yield return true;

            EventBus.Instance.AddListener(this, delegate (StickyChannel.ProviderRequestAsync<TowerManagerOffice> ev) {
                towerManagerOffice = ev.instance;
            });

            // Reads the office set by the listener above; any other tower type deactivates the
            // object and skips Init and AddListeners.
            if (towerManagerOffice.currentTowerType != validTowerType)
            {
                gameObject.SetActive(false);
                yield break;
            }

            EventBus.Instance.AddListener(this, delegate (StickyChannel.ProviderRequestAsync<DashboardEventsManager> ev) {
                dashboardEventsManager = ev.instance;
            });

            Init();
            AddListeners();
        }

        protected virtual void AddListeners()
        {
            EventBus.Instance.AddListener<TowerChannel.StartElevatorUp>(this, AtStartElevatorUp);
            EventBus.Instance.AddListener<TowerChannel.BuildLastFloor>(this, AtBuildLastFloor);
        }

        /// <summary>
        /// With the tower at the bottom of the screen, the pieces tween up and the bottom one is
        /// recycled. At the top nothing moves; only the recycle check runs after a wait. Any other
        /// position does nothing.
        /// </summary>
        private void AtStartElevatorUp(TowerChannel.StartElevatorUp e)
        {
            if (towerManagerOffice.towerPositionOnScreen == TowerManagerOffice.TowerPositionOnScreen.Bottom)
                StartLevelUpAnimation(true);
            else if (towerManagerOffice.towerPositionOnScreen == TowerManagerOffice.TowerPositionOnScreen.Top)
                FakeLevelUpAnimation(true);
        }

        /// <summary>
        /// With the tower at the top, the last floor's build is what scrolls this background, and
        /// nothing is recycled.
        /// </summary>
        private void AtBuildLastFloor(TowerChannel.BuildLastFloor e)
        {
            if (towerManagerOffice.towerPositionOnScreen == TowerManagerOffice.TowerPositionOnScreen.Top)
                StartLevelUpAnimation(false);
        }

        protected void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        void OnDestroy()
        {
            RemoveListeners();
            if (pieces != null)
                pieces.Clear();
            pieces = null;
            slotPositions = null;
        }

        public virtual void Init()
        {
            // The instance is cast to TowerTournamentManager, so a manager of another type throws
            // here; if no value arrives before the code below uses it, currentRound stays 0.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, delegate (StickyChannel.ProviderRequestAsync<BaseTournamentManager> e) {
                currentRound = ((TowerTournamentManager)e.instance).modelAsTower.GetRoundNumber();
            });

            try
            {
                if (pieces != null && pieces.Count > 0)
                    return;            // build them only once

                // Attach prefabs to it
                pieces = new List<TowerBackgroundPieceVM>(slotPositions.Length);
                for (int i = 0; i < slotPositions.Length; ++i)
                    EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("TowerCommonSkin", "BackgroundPiece", "back_piece", delegate (GameObject instance)
                {
                    TowerBackgroundPieceVM p = instance.GetComponent<TowerBackgroundPieceVM>();
                    if (p == null)
                        Debug.LogError("BackgroundPiece prefab does not have TowerBackgroundPieceVM !");
                    else
                        pieces.Add(p);

                    GameObjectHelper.ResetLocalPositionScaleRotation(instance);
                }, slotPositions[i].gameObject, false));

                if (pieces.Count == 0)
                {
                    Debug.LogError("No pieces were generated, abort");
                    return;
                }

                // The first piece's floorsHeight is used for every piece.
                int floorsHeight = pieces[0].floorsHeight;
                // calculate how many background pieces need to scroll down from univisible anchored height to reach the correct current floor
                scrollsDownNeeded = ((currentRound - 1) % floorsHeight);             // height is 3 floors, so the bottom one depends if on floor 6,7,8,9
                for (int i = 0; i < pieces.Count; i++)
                {
                    pieces[i].Init(this.towerManagerOffice);
                    pieces[i].Build(currentRound + i * floorsHeight - scrollsDownNeeded);
                }

                // scroll them down intentionaly
                for (int i = 0; i < scrollsDownNeeded; ++i)
                {
                    foreach (TowerBackgroundPieceVM p in pieces)
                    {
                        // Completing a freshly created MOVE_FLOOR_ELEVATOR tween applies one
                        // floor's movement at once, and this is repeated scrollsDownNeeded times.
                        foreach (DOTweenAnimation anim in p.gameObject.GetComponentsInChildren<DOTweenAnimation>())
                            if (anim.id == "MOVE_FLOOR_ELEVATOR")
                                if (anim.isActiveAndEnabled)
                                {
                                    if (anim.tween != null)
                                        anim.tween.Kill();
                                    anim.CreateTween();

                                    anim.tween.Complete();
                                }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void StartLevelUpAnimation(bool recycleAtEnd)
        {
            try
            {
                string FLOOR_ANIM_NAME = "MOVE_FLOOR_ELEVATOR";
                // floor up!
                currentRound += 1;
                // While the the_elevator dashboard event is active, the round advances by two and
                // the two-floor tween is used instead.
                if (dashboardEventsManager != null && dashboardEventsManager.IsEventActive("the_elevator"))
                {
                    currentRound += 1;
                    FLOOR_ANIM_NAME = "MOVE_TWO_FLOORS_ELEVATOR";
                }

                Sequence sequence = DOTween.Sequence();
                // Matching tweens are rebuilt from each piece's current position and inserted at
                // time 0, so all pieces move in parallel; the appended callback fires after the
                // longest.
                foreach (TowerBackgroundPieceVM p in pieces)
                {
                    foreach (DOTweenAnimation anim in p.gameObject.GetComponentsInChildren<DOTweenAnimation>())
                        if (anim.id == FLOOR_ANIM_NAME)
                            if (anim.isActiveAndEnabled)
                            {
                                if (anim.tween != null)
                                    anim.tween.Kill();
                                anim.CreateTween();

                                sequence.Insert(0, anim.tween);
                            }
                }

                sequence.AppendCallback(delegate () {
                    if (recycleAtEnd)
                        RecycleBottomToTop();
                });
                sequence.SetAutoKill(true);
                sequence.Play();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Moves at most one piece per call, and only when CanBeRecycled holds for it. Example:
        /// [A(7-9), B, C] at currentRound 12 with two floors visible below gives 9 &lt; 10, so A
        /// moves to the end, is rebuilt from floor 15 and placed at the last slot.
        /// </summary>
        public void RecycleBottomToTop()
        {
            try
            {
                TowerBackgroundPieceVM piece = pieces[0];

                if (!piece.CanBeRecycled(currentRound))
                    return;

                pieces.RemoveAt(0);
                pieces.Add(piece);

                piece.Build(currentRound + piece.floorsHeight);
                piece.transform.position = slotPositions[slotPositions.Length - 1].transform.position;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Copies the level-up timing without moving anything or changing currentRound. It waits
        /// the duration of the first piece's first active MOVE_FLOOR_ELEVATOR animation, or 0 if
        /// there is none, and then runs the recycle check.
        /// </summary>
        private void FakeLevelUpAnimation(bool recycleAtEnd)
        {
            Sequence sequence = DOTween.Sequence();
            TowerBackgroundPieceVM p = pieces[0];
            float duration = 0;

            foreach (DOTweenAnimation anim in p.gameObject.GetComponentsInChildren<DOTweenAnimation>())
                if (anim.id == "MOVE_FLOOR_ELEVATOR")
                    if (anim.isActiveAndEnabled)
                    {
                        duration = anim.duration;
                        break;
                    }

            sequence.AppendInterval(duration);
            sequence.AppendCallback(delegate () {
                if (recycleAtEnd)
                    RecycleBottomToTop();
            });
        }
    }
}
