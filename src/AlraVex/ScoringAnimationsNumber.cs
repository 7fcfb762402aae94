/*
 * A pooled floating score label that returns itself to the pool only after AtStartAnim has marked
 * it as used. On release it rewinds its child DOTween animations and, when resetAlphaOnRelease is
 * set, makes the first child Graphic fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;


namespace AlraVex
{
    public class ScoringAnimationsNumber : LanmeLia, IPoolRelease
    {
        public bool resetAlphaOnRelease = true;

        bool used;

        public void ReleaseObject()
        {
            if (this.gameObject == null)
            {
                return;
            }

            // The used flag stops a second release, such as one from OnDestroy, until AtStartAnim
            // marks the label as used again.
            if (!used) {
                return;
            }

            used = false;
            PoolManager.ReleaseObject(this.gameObject);
            var animComponents = GetComponentsInChildren<DOTweenAnimation> (true);
            foreach (var animComponent in animComponents) {
                if (animComponent.tween != null)
                    animComponent.tween.Rewind(true);
            }
            if (resetAlphaOnRelease) {
                Graphic text = GetComponentInChildren<Graphic>();
				if (text != null) {
					Color color = text.color;
					color.a = 0.0f;
					text.color = color;
				}
            }
            this.gameObject.name = "ScoreAnimationNumber(outoforder)";
        }


        public void AtStartAnim()
        {
            used = true;
        }

        void OnDestroy()
        {
            // Outside play mode, destruction skips the release.
            if (Application.isPlaying)
            {
                ReleaseObject();
            }
        }
    }

}
