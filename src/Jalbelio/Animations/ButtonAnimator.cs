/*
 * Shows, hides and fades a button's foreground and background Graphics by alpha. Show and Hide
 * look up the component on a GameObject and set alpha instantly. FadeIn and FadeOut build one
 * DOTween Sequence. Fade-in lets the foreground lead, while fade-out starts both groups together
 * and gives the background a shorter fade.
 */
using UnityEngine;
using Jalbelio.Base;
using DG.Tweening;
using UnityEngine.UI;
using Jalbelio.Events;
using System;

namespace Jalbelio.Animations {
	public class ButtonAnimator : LanmeLia {

		const float backgroundStartTimePercentage = 0.3f; // fraction of the duration, e.g. 0.3 is 30%

		public Graphic[] foreground;
		public Graphic[] background;

		Sequence activeAnimation;

		// Static methods

		public static void Show(GameObject button) {
			ButtonAnimator animator = button.GetComponent<ButtonAnimator>();
			// Buttons without a ButtonAnimator are left unchanged.
			if (animator != null) animator.SetAlpha(1);
		}

		public static void Hide(GameObject button) {
			ButtonAnimator animator = button.GetComponent<ButtonAnimator>();
			if (animator != null) animator.SetAlpha(0);
		}

		// end static methods

		void SetAlpha(float alpha) {
			foreach (Graphic graphic in foreground) {
				Color color = graphic.color;
				color.a = alpha;
				graphic.color = color;
			}

			foreach (Graphic graphic in background) {
				Color color = graphic.color;
				color.a = alpha;
				graphic.color = color;
			}
		}

		public void FadeIn(float duration, Action callback) {
			AnimateAlpha(1, duration, callback, true);
		}

		public void FadeOut(float duration, Action callback) {
			AnimateAlpha(0, duration, callback, false);
		}

		void AnimateAlpha(float alpha, float duration, Action callback, bool foregroundFirst) {
			// A sequence that is still playing is killed, so two fades never tween the same colors
			// at once.
			if (activeAnimation != null && activeAnimation.IsPlaying()) {
				activeAnimation.Kill();
			}

			activeAnimation = DOTween.Sequence();

			if (foregroundFirst) {
				foreach (Graphic graphic in foreground) {
					activeAnimation.Insert(0f, graphic.DOFade(alpha, duration));
				}

				foreach (Graphic graphic in background) {
					// With a duration of 1, the background starts at 0.3 and lasts 0.7, so both
					// groups reach the target alpha at 1.0.
					activeAnimation.Insert(duration * backgroundStartTimePercentage, graphic.DOFade(alpha, duration * 0.7f));
				}
			} else {
				foreach (Graphic graphic in background) {
					// On fade-out, the background reaches its alpha at 0.7 of the duration, before
					// the foreground does.
					activeAnimation.Insert(0f, graphic.DOFade(alpha, duration * 0.7f));
				}

				foreach (Graphic graphic in foreground) {
					activeAnimation.Insert(0f, graphic.DOFade(alpha, duration));
				}
			}

			if (callback != null) {
				activeAnimation.OnComplete(delegate() { callback(); });
			}

			activeAnimation.Play();
		}
	}
}
