/*
 * Places a floating score object above the foundation for the scored card's suit and floats it
 * upward with DOTween. Only the first card in the list decides which foundation is used, and any
 * error is logged instead of thrown.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.BoardV2;

namespace AlraVex 
{
	public class SinglePlayerScoringAnimationsVM : ScoringAnimationsViewModel
	{
		/// <summary>
		/// Local-space values: the score starts foundationYOffset above the foundation and then
		/// moves verticalMovement further up.
		/// </summary>
		public float foundationYOffset = 100;
		public int verticalMovement = 100;
		public bool addRandomXOffset = true;
		protected override void PositionAnStartAnimate(GameObject floatingScoreInstance, List<Card> cards,float animationDelay = 0) 
		{
			if (!enabled)
				return;
			
			try {
				if (floatingScoreInstance == null) {
					throw new UnityEngine.UnityException ("lastFloatingScoreInstance is null after generate");
				}

				if (boardView == null || boardView.getModel() == null || boardView.getModel().player == null) {
					throw new UnityEngine.UnityException ("boardView/is null after cards destination");
				}

				// set position of score instance
				floatingScoreInstance.transform.position = boardView.pileFoundationsView [cards [0].Suit].gameObject.transform.position;

				Vector3 localPos = floatingScoreInstance.transform.localPosition;
				localPos += new Vector3(0f, foundationYOffset, 0f);

				if (addRandomXOffset){ 
					// Computed once and then cached: the RectTransform width times
					// widthRandomFactor. For example, a width of 200 and a factor of 0.25 give a
					// random shift of up to ±50.
					if (maxRandomOffset == 0) {
						maxRandomOffset = floatingScoreInstance.GetComponent<RectTransform> ().sizeDelta.x * widthRandomFactor;
					}
					float offset = UnityEngine.Random.Range (-maxRandomOffset, maxRandomOffset);
					localPos.x += offset;
				}

				floatingScoreInstance.transform.localPosition = localPos;
				floatingScoreInstance.gameObject.SetActive (true);

				// SetRelative makes verticalMovement a distance added to the current y, not a
				// target y.
				floatingScoreInstance.transform.DOLocalMoveY (verticalMovement, numberMoveAnimDuration).SetRelative ();
                
                AnimationHelper.StartAllAnimationsInChildren(floatingScoreInstance, "SCORE");

				if (floatingScoreInstance == null) {
					throw new UnityEngine.UnityException ("lastFloatingScoreInstance is null after generate (2)");
				}

			} catch (System.Exception e) {
				UnityEngine.Debug.LogException (e);
			}
		}

	}
}
