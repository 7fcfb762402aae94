/*
 * Runs the basement tower's background, whose pieces scroll downward. Once the base start-up finds
 * a Basement tower, Init attaches one basement piece under each slot. AddListeners then swaps the
 * base listeners for a single BuildLastFloor handler. That handler plays every piece's
 * MOVE_FLOOR_BASEMENT tween together, and RecycleTopToBottom then moves the last piece to the
 * front of the list and onto the first slot.
 */
using Jalbelio.Events;
using DG.Tweening;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Jalbelio.Tower
{
    public class TowerBackgroundBasementVM : TowerBackgroundVM
    {
        protected override TowerType validTowerType { get { return TowerType.Basement; } }

        public override void Init()
        {
            // A repeated call keeps the pieces already attached; unlike the base Init, no round is
            // read and no piece is built or pre-scrolled.
            if (pieces != null && pieces.Count > 0)
                return;            // build them only once

            // Attach prefabs to it
            pieces = new List<TowerBackgroundPieceVM>(slotPositions.Length);
            for (int i = 0; i < slotPositions.Length; ++i)
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("TowerCommonSkin", "BackgroundPieceBasement", "back_piece_basement", delegate (GameObject instance)
                {
                    // Runs once per attached instance: only instances carrying the piece component
                    // join the list, but every instance has its local transform reset.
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

        }

        protected override void AddListeners()
        {
            EventBus.Instance.AddListener<TowerChannel.BuildLastFloor>(this, delegate (TowerChannel.BuildLastFloor e) {
                StartLevelDownAnimation();
            });
        }

        private void StartLevelDownAnimation()
        {
            try
            {
                Sequence sequence = DOTween.Sequence();
                foreach (TowerBackgroundPieceVM p in pieces)
                {
                    // Each matching tween is killed and rebuilt so it starts from where the piece
                    // now sits; all are inserted at time 0 so they run in parallel, and the
                    // appended callback fires after the longest.
                    foreach (DOTweenAnimation anim in p.gameObject.GetComponentsInChildren<DOTweenAnimation>())
                        if (anim.id == "MOVE_FLOOR_BASEMENT")
                            if (anim.isActiveAndEnabled)
                            {
                                if (anim.tween != null)
                                    anim.tween.Kill();
                                anim.CreateTween();

                                sequence.Insert(0, anim.tween);
                            }
                }

                sequence.AppendCallback(delegate () { RecycleTopToBottom(); });
                sequence.SetAutoKill(true);
                sequence.Play();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

        }

        private void RecycleTopToBottom()
        {
            try
            {
                // Only one piece moves per call, e.g. list [A, B, C] becomes [C, A, B] and C is
                // placed at slot 0.
                TowerBackgroundPieceVM piece = pieces[pieces.Count - 1];
                pieces.RemoveAt(pieces.Count - 1);
                pieces.Insert(0, piece);

                piece.transform.position = slotPositions[0].transform.position;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


    }
}
