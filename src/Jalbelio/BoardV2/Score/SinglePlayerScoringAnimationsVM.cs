/*
 * Variant of the floating score that starts above the destination pile instead of at the card, and
 * rises straight up instead of flying toward this component. The instance is offset in Y and Z
 * from the pile, optionally jittered in X, moved up by verticalMovement relative to its start, and
 * given its SCORE child animations. The animationDelay argument is not used, so bonus updates
 * start at once. Errors are logged, not thrown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.TelvoZo;

namespace Jalbelio.BoardV2.Score
{
    public class SinglePlayerScoringAnimationsVM : ScoringAnimationsVM
    {
        /// <summary>
        /// Local offsets added to the pile position in Y and Z.
        /// </summary>
        public float foundationYOffset = 100;
        /// <summary>
        /// Distance the number rises, measured from where it starts.
        /// </summary>
        public int verticalMovement = 100;
        public float foundationZOffset = 500;

        public bool addRandomXOffset = true;

        #region Render Floating Score

        protected override void PositionAndStartAnimate(GameObject floatingScoreInstance, MovePayload movePayload, float animationDelay = 0)
        {
            // this is getting trigger after the board is hidden due to dismantle - so all classes are null and we get NullReferenceException here       
            if (enabled == false)
            {
                return;
            }

            try
            {
                if (floatingScoreInstance == null)
                {
                    throw new UnityException("lastFloatingScoreInstance is null after generate");
                }

                if (myBoard == null || myBoard.boardController.myBoardView == null || myBoard.player == null)
                {
                    throw new UnityException("boardView/is null after cards destination");
                }

                // Starts from the destination pile's world position; the local offsets are applied
                // afterwards.
                floatingScoreInstance.transform.position = myBoard.boardController.myBoardView.GetPileView(movePayload.destination).gameObject.transform.position;

                Vector3 pos = floatingScoreInstance.transform.localPosition;
                pos.x -= 0;
                pos.y += foundationYOffset;
                pos.z += foundationZOffset;

                // Lazily computes the same jitter range as the base class, applied to X only; for
                // example, width 200 with factor 0.3 gives ±60.
                if (addRandomXOffset == true)
                {
                    if (maxRandomOffset == 0)
                    {
                        maxRandomOffset = floatingScoreInstance.GetComponent<RectTransform>().sizeDelta.x * widthRandomFactor;
                    }
                    pos.x += UnityEngine.Random.Range(-maxRandomOffset, maxRandomOffset);
                }
                floatingScoreInstance.transform.localPosition = pos;
                floatingScoreInstance.gameObject.SetActive(true);
                // SetRelative makes the end value an offset, so with 100 the number rises 100
                // units over numberMoveAnimDuration seconds, with snapping to whole values turned
                // on.
                floatingScoreInstance.transform.DOLocalMoveY(verticalMovement, numberMoveAnimDuration, true).SetRelative();
                AnimationHelper.StartAllAnimationsInChildren(floatingScoreInstance, "SCORE");

                if (floatingScoreInstance == null)
                {
                    throw new UnityException("lastFloatingScoreInstance is null after generate (2)");
                }
            }
            catch (Exception e1)
            {
                Debug.LogException(e1);
            }
        }

        #endregion
    }
}
