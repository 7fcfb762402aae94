/*
 * Pulses a UI Outline by tweening its alpha and its offset together, from zero up to the size
 * recorded at Start and back, for a set number of loops.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class TowerItemOutlineAnimation : Jalbelio.Base.LanmeLia
    {
        public Outline target;
        public float animationDuration = .5f;
        public int loops = 2;

        private Tween runningTween;
        private float outlineSize;

        private void Start()
        {
            base.Start();
            
            if (target == null)
            {
                target = GetComponent<Outline>();
            }

            // Only the x offset is recorded, and both axes animate up to this value.
            outlineSize = target.effectDistance.x;
        }

        public void StartAnimation()
        {
            // Any running pulse is killed first, so two tweens never write the outline at once.
            if (runningTween != null)
            {
                runningTween.Kill();
            }
            
            // Outline does not have DOFade, so we need to use DoTween manually
            float alpha = 0f;
            // Always starts from alpha 0. With the defaults (loops 2, Yoyo, 0.5 s), a call goes
            // from 0 to 1 in 0.5 s and back to 0, so the outline ends invisible.
            runningTween = DOTween.To(() => alpha, (x) =>
            {
                alpha = x;
                var color = target.effectColor;
                color.a = alpha;
                target.effectColor = color;
                float newOutlineSize = Mathf.Lerp(0f, outlineSize, alpha);
                target.effectDistance = new Vector2(newOutlineSize, newOutlineSize);
            }, 1f, animationDuration)
                .SetLoops(loops, LoopType.Yoyo)
                .SetEase(Ease.Linear);
        }

        /// <summary>
        /// Kill leaves the outline at whatever alpha and size the tween had reached.
        /// </summary>
        public void StopAnimation()
        {
            if (runningTween != null)
            {
                runningTween.Kill();
            }
        }
    }
}
