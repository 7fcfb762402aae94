/*
 * Shows the floor reached and generator progress as the modal's first page, and attaches a
 * generator built from the current generator parts. FadeIn enables the claim button at once.
 * FadeOut moves the generator into the modal's shared container and raises the finished event when
 * the tween sequence completes.
 */
using DG.Tweening;
using Jalbelio.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement
{
	public class BasementUpgradeModalPage_First : BasementUpgradeModalPage {

		protected const float generatorAnimationDelay = 0.1f;
		protected const float generatorAnimationDuration = 1.0f;
		protected const float generatorAnimationFinalScale = 0.6f;

		public Text floorReachedText;
		public Button claimRewardButton;
		public Text generatorLabel;
		public Text generatorProgressText;
		public Transform generator;

		protected Transform generatorContainer;

		public override void Init(BasementUpgradeModal modalParent) {
			// Cached here for FadeOut, so Init must run before any fade-out.
			this.generatorContainer = modalParent.generatorContainer;
			claimRewardButton.interactable = false;

			floorReachedText.text = BasementLocalizations.GetMadeItToFloorText();
			generatorLabel.text = BasementLocalizations.GetGeneratorName();
			// With 4 parts of a maximum of 10, this reads "4 / 10".
			generatorProgressText.text = BasementPlayerStorage.Instance.generatorParts + " / " + BasementPlayerStorage.Instance.maxGeneratorParts;

			BasementPrefabHelper.AttachGeneratorPrefab("basement_generator_maker", (gm) => {
				gm.MakeGenerator(BasementPlayerStorage.Instance.generatorParts, false, false);
			}, gameObject, false);
		}

		public override void FadeIn() {
			FadeInAnimationFinished();
		}

		public override void FadeOut() {
			// SetParent keeps the world position, so the generator starts where it was and then
			// tweens to the container's local origin.
			generator.transform.SetParent(generatorContainer);
			AnimationHelper.StartAllAnimationsInChildren(floorReachedText.gameObject, "FADE_OUT");
			var seq = DG.Tweening.DOTween.Sequence();
			seq.AppendInterval(generatorAnimationDelay);
			// Timeline: a 0.1 s delay, then the move from 0.1 s to 1.1 s. The scale to 0.6 is
			// inserted at 0.1 s, so it runs alongside the move.
			seq.Append(generator.DOLocalMove(Vector3.zero, generatorAnimationDuration, true));
			seq.Insert(generatorAnimationDelay, generator.DOScale(generatorAnimationFinalScale, generatorAnimationDuration));
			// The finished event fires at about 1.1 s, while the claim button's fade-out below
			// runs at the same time.
			seq.OnComplete(() => {
				FadeOutAnimationFinished();
			});
			seq.Play();
			claimRewardButton.interactable = false;
			AnimationHelper.DoButtonFadeOutAnimation(claimRewardButton.gameObject, BasementUpgradeModal.buttonAnimationDuration, null);
		}

		public override void FadeInAnimationFinished() {
			claimRewardButton.interactable = true;
		}
	}
}
