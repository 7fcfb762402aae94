/*
 * Cycles through generatorImages, showing one at a time. A looping DOTween sequence does the
 * cycling until StopAnimation kills it.
 */
using Jalbelio.Base;
using UnityEngine;

using DG.Tweening;

namespace Jalbelio.Tower.Basement
{
    public class BasementRewardItem : LanmeLia
    {
        public GameObject[] generatorImages;

        private Sequence generatorAnimation;
        private int currentGeneratorImage;
        private const float generatorAnimationLoopDuration = 0.75f;

        public void AnimateItem()
        {
            // Shows only the current image before the loop starts, so exactly one is visible.
            for (int i = 0; i < generatorImages.Length; i++) {
                if (i == currentGeneratorImage)
                    generatorImages[i].SetActive(true);
                else
                    generatorImages[i].SetActive(false);
            }

            generatorAnimation = DOTween.Sequence();

            // Each loop waits generatorAnimationLoopDuration, then hides the current image and
            // shows the next one. The index wraps modulo the array length, so with 3 images the
            // order is 0, 1, 2, 0. SetLoops(-1) repeats forever.
            generatorAnimation
                .SetDelay(generatorAnimationLoopDuration)
                .AppendInterval(generatorAnimationLoopDuration)
				.AppendCallback(() => {
                    generatorImages[currentGeneratorImage].SetActive(false);
					currentGeneratorImage++;
                    currentGeneratorImage = currentGeneratorImage % generatorImages.Length;
                    generatorImages[currentGeneratorImage].SetActive(true);
					});
            generatorAnimation.SetLoops(-1, LoopType.Restart);
			
            generatorAnimation.Play();
		}

        public void StopAnimation()
        {
            // Kills the sequence only while it is playing.
            if (generatorAnimation != null && generatorAnimation.IsPlaying())
                generatorAnimation.Kill();
		}
    }
}
