/*
 * Shows checkpoint info built from the current round and score as the last page, and reveals its
 * button after a delay.
 */
using DG.Tweening;
using Jalbelio.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement
{
	public class BasementUpgradeModalPage_Final : BasementUpgradeModalPage {

		public Button button;
		public Text detailsText;	

		public override void Init(BasementUpgradeModal parentModal) {
			detailsText.text = BasementLocalizations.GetUpdgradeModalCheckpointInfo(BasementPlayerStorage.Instance.round, BasementPlayerStorage.Instance.score);
		}

		public override void FadeIn() {
			// The button is disabled and hidden first. After a 1-second interval it fades in over
			// buttonAnimationDuration and becomes clickable only when that fade completes.
			button.interactable = false;
			ButtonAnimator.Hide(button.gameObject);

			AnimationHelper.StartAllAnimationsInChildren(gameObject, "FADE_IN");

			var seq = DG.Tweening.DOTween.Sequence();
			seq.AppendInterval(1.0f);
			seq.AppendCallback(() => {
				AnimationHelper.DoButtonFadeInAnimation(button.gameObject, BasementUpgradeModal.buttonAnimationDuration, () => {
					button.interactable = true;
				});
			});
			seq.Play();
		}

		public override void FadeOut() {
			// No animation runs here, so the finished event is raised immediately.
			FadeOutAnimationFinished();
		}
	}
}
