/*
 * Plays the animation for a light card being used: the card face scales up and rises while a dummy
 * container slides to its local origin, then the card's light object grows, flies to a basement
 * slot on the tower and fades, and finally the face fades out and is destroyed. AnimateLightCard
 * builds the first part as a paused sequence and plays it. The second part is either appended to
 * that sequence or, when a tutorial or reward modal must show, started from the modal's callback.
 * Top-level sequences are kept in runningLightCardAnimations so CustomRelease can finish those
 * still playing. The board's animationBlocker is set at the start and cleared only when the second
 * part completes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2.Animations
{
	public class LightCardAnimator : SolitaireBoardComponent
	{
		/// <summary>
		/// Top-level sequences started here; each removes itself in its own OnComplete, so the list
		/// holds only unfinished ones.
		/// </summary>
		private List<Tween> runningLightCardAnimations;
		
		/// <summary>
		/// Durations and delays below are in seconds.
		/// </summary>
		private float smallDelay = 0.1f;
		private float cardFaceGrowDuration = 0.5f;
		private float cardFaceFadeDuration = 0.5f;
		private float lightObjectGrowDuration = 0.3f;
		private float lightObjectMoveDuration = 1f;
		private float lightObjectFadeDuration = 1f;
		
		private Vector3 growScale = new Vector3(1.2f, 1.2f, 1.2f);
		private Vector3 shrinkScale = new Vector3(0.3f, 0.3f, 0.3f);
		/// <summary>
		/// Local target position of the card face during the rise; cardFaceGrowSize is its target
		/// scale.
		/// </summary>
		private Vector3 cardFaceDestination = new Vector3(0f, 118f, 0f);
		private Vector3 cardFaceGrowSize = new Vector3(0.96f, 0.96f, 0.96f);

		public LightCardAnimator(SolitaireBoardModel boardModel) : base(boardModel)
		{
			runningLightCardAnimations = new List<Tween>();
		}

		protected override void CustomRelease()
		{
			CleanRunningAnimations();
			runningLightCardAnimations = null;
		}

		public void AnimateLightCard(LightCardView cv, Transform dummy)
		{
			myBoard.boardController.myBoardView.animationBlocker.Set(true, false);
			EventBus.Instance.Publish(new BasementChannel.LightCardAnimationStart());

			// The sequence comes back paused, so it is registered in the list before it starts
			// playing.
			var seq = LightCardAnimtion(cv, dummy);
			runningLightCardAnimations.Add(seq);
			seq.Play();
		}

		/// <summary>
		/// First part: a 0.1s wait, then CardUpAnimation (0.6s), then a callback that starts the
		/// light-object stage. Which of the three branches below is used is decided here, when the
		/// sequence is built, not when the callback fires.
		/// </summary>
		private Tween LightCardAnimtion(LightCardView cv, Transform dummy)
		{
			string id = "light_card_animation_" + cv;
			GameObject cvFace = cv.GetCardFaceGO();
			Sequence seq = DOTween.Sequence();
			seq.SetId(id);
			
			seq.AppendInterval(smallDelay);
			seq.Append(CardUpAnimation(cvFace, dummy));
			seq.AppendCallback(delegate()
			{
				myBoard.boardController.myBoardView.animationBlocker.SetAnimated(true, 0.3f);
				EventBus.Instance.Publish(new BasementChannel.LightCardObjectAnimationStart(cv.myCard.AsLightCard));
			});
			// With a modal, the outer sequence completes right after opening it and removes itself
			// from the list; the second part is started and tracked separately once the modal's
			// callback runs.
			if (BasementTutorialManager.Instance.ShouldShowTutorialModal(cv.myCard.AsLightCard))
			{
				seq.AppendCallback(delegate()
				{
					BasementTutorialManager.Instance.ShowTutorialModal(delegate()
					{
						var seq2 = LightCardAnimationSecondPart(cv, dummy);
						runningLightCardAnimations.Add(seq2);
						seq2.Play();
					});
				});
			}
			else if (BasementTutorialManager.Instance.ShouldShowRewardModal(cv.myCard.AsLightCard))
			{
				seq.AppendCallback(delegate()
				{
					BasementTutorialManager.Instance.ShowRewardModal(delegate()
					{
						var seq2 = LightCardAnimationSecondPart(cv, dummy);
						runningLightCardAnimations.Add(seq2);
						seq2.Play();
					});
				});
			}
			else
			{
				// Without a modal, the second part is nested here, so it is never added to the
				// list itself and only the outer sequence is tracked.
				seq.Append(LightCardAnimationSecondPart(cv, dummy));
			}

			seq.OnComplete(delegate()
			{
				runningLightCardAnimations.Remove(seq);
			});

			seq.Pause();
			return seq;
		}

		/// <summary>
		/// Second part: the light-object flight, 0.1s, release of the animated flag set in the
		/// first part, a 0.6s face fade, 0.1s, then cleanup.
		/// </summary>
		private Tween LightCardAnimationSecondPart(LightCardView cv, Transform dummy)
		{
			GameObject cvFace = cv.GetCardFaceGO();
			Sequence seq = DOTween.Sequence();

			seq.Append(CardLightObjectAnimation(cv, cvFace));
			seq.AppendInterval(smallDelay);
			seq.AppendCallback(delegate()
			{
				myBoard.boardController.myBoardView.animationBlocker.SetAnimated(false, 0.3f);
			});
			seq.Append(CardFadeAnimation(cvFace));
			seq.AppendInterval(smallDelay);
			// Cleanup destroys the face, removes the dummy container and clears the blocker set in
			// AnimateLightCard. The Contains check covers the nested case, where this sequence was
			// never listed.
			seq.OnComplete(delegate()
			{
				cvFace.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(cvFace);

				if (runningLightCardAnimations.Contains(seq))
				{
					runningLightCardAnimations.Remove(seq);
				}

				myBoardView.RemoveDummyContainer(dummy);
				
				myBoard.boardController.myBoardView.animationBlocker.Set(false, false);
				EventBus.Instance.Publish(new BasementChannel.LightCardAnimationFinished());
			});

			seq.Pause();
			return seq;
		}

		/// <summary>
		/// All three tweens start together at 0.1s and run for 0.5s, so this part lasts 0.6s.
		/// </summary>
		private Tween CardUpAnimation(GameObject cvFace, Transform dummy)
		{
			Sequence seq = DOTween.Sequence();
			seq.Insert(smallDelay, cvFace.transform.DOScale(cardFaceGrowSize, cardFaceGrowDuration));
			seq.Insert(smallDelay, cvFace.transform.DOLocalMove(cardFaceDestination, cardFaceGrowDuration));
			seq.Insert(smallDelay, dummy.DOLocalMove(Vector3.zero, cardFaceGrowDuration));
			return seq;
		}

		private Tween CardLightObjectAnimation(LightCardView cv, GameObject cvFace)
		{
			Sequence seq = DOTween.Sequence();
			GameObject go = cv.AsLightCardView.GetCardFace().GetLightObjectToAnimate();

			// Without a light object this step is an empty sequence, and
			// LightCardObjectAnimationEnd is not published.
			if (go == null)
			{
				return seq;
			}
			
			// Timing with the defaults: the object grows from 0.1 to 0.4s, then shrinks and flies
			// from 0.4 to 1.4s. The image fade runs from 1s to 2s, overlapping the flight, and the
			// end event fires at 1.4s.
			seq.Insert(smallDelay, go.transform.DOScale(growScale, lightObjectGrowDuration));
			seq.Insert(lightObjectGrowDuration + smallDelay, go.transform.DOScale(shrinkScale, lightObjectMoveDuration));
			seq.Insert(lightObjectGrowDuration + smallDelay, go.transform.DOMove(GetLightObjectDestination(cv), lightObjectMoveDuration));
			
			Image image = go.GetComponent<Image>();
			if (image != null)
			{
				seq.Insert(lightObjectFadeDuration, image.DOFade(0f, lightObjectFadeDuration));
			}
			
			seq.InsertCallback(lightObjectGrowDuration + smallDelay + lightObjectFadeDuration, delegate()
			{
				EventBus.Instance.Publish(new BasementChannel.LightCardObjectAnimationEnd(cv.myCard.AsLightCard));
			});
			
			return seq;
		}

		private Tween CardFadeAnimation(GameObject cvFace)
		{
			Sequence seq = DOTween.Sequence();
			// Expects the face to carry a CanvasGroup, so that fading it hides all of the face's
			// graphics together.
			seq.Insert(smallDelay, cvFace.GetComponent<CanvasGroup>().DOFade(0f, cardFaceFadeDuration));

			return seq;
		}

		/// <summary>
		/// Returns a world position, since it is used with DOMove. Battery cards go to the battery
		/// slot, and lamp, charger and generator cards go to the banner slot. A null view or card
		/// gives Vector3.zero, and so does an unknown type, which also logs an error.
		/// </summary>
		private Vector3 GetLightObjectDestination(LightCardView cv)
		{
			Vector3 vector = Vector3.zero;
			if (cv == null || cv.myCard == null)
			{
				return vector;
			}

			// The cast requires the running game instance to be a GameTowerBoardV2; any other type
			// throws InvalidCastException.
			Jalbelio.Tower.GameTowerBoardV2 tower = (Jalbelio.Tower.GameTowerBoardV2)GameKlondikeBase.Instance;

			switch (cv.myCard.AsLightCard.lightType)
			{
				case LightCard.LightType.Battery:
					vector = tower.basementBatterySlot.position;
				break;

				case LightCard.LightType.Lamp:
				case LightCard.LightType.Charger:
				case LightCard.LightType.Generator:
					vector = tower.basementBannerSlot.position;
				break;

				default:
					Debug.LogError("LightCard.LightType unknown: " + cv.myCard.AsLightCard.lightType);
					break;
			}

			return vector;
		}

		private void CleanRunningAnimations()
		{
			if (runningLightCardAnimations == null || runningLightCardAnimations.Count == 0)
			{
				return;
			}
			// Iterates over a copy because Kill(true) completes the tween, and its OnComplete
			// removes it from the live list. Paused tweens are not killed, only dropped from the
			// list.
			List<Tween> list = new List<Tween>(runningLightCardAnimations);
			foreach (Tween tween in list)
			{
				if (tween.IsPlaying())
				{
					tween.Kill(true);
				}
			}
			runningLightCardAnimations.Clear();
		}
	}
}
