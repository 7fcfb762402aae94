using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;

namespace Jalbelio.BoardV2
{
    public class MagicButtonIconSpinAndGlow : LanmeLia
    {
        public Button linkedButton;

        public GameObject animationTarget;
        Sequence loop;
        public float loopTime = 15f;

        private void Start()
        {
            loop = DOTween.Sequence();
            // The first spin comes after one delay of loopTime, then once per interval. The
            // sequence loops without end, so with the 15 default it fires at 15 s, 30 s, 45 s and
            // so on.
            loop.SetDelay(loopTime);
            loop.SetLoops(-1);

            loop.AppendCallback(() =>
            {
                StartAnimation();
            });
            loop.AppendInterval(loopTime);

            // Clearing the field when the tween is killed stops OnDestroy from killing a tween
            // that has already finished.
            loop.OnKill(() =>
            {
                loop = null;
            });
            loop.Play();
        }

        private void StartAnimation()
        {
            // A button that is set but not interactable skips this run only; a later run still
            // checks again.
            if(linkedButton != null && linkedButton.interactable == false) {
                return;
            }

            GameObject targetObject = animationTarget;
            if (animationTarget == null)
            {
                targetObject = gameObject;
            }

            AnimationHelper.StartAllAnimationsInChildren(targetObject, "MAGIC_SPIN_GLOW");
        }

        private void OnDestroy()
        {
            if (loop != null)
            {
                loop.Kill();
                loop = null;
            }
        }
    }
}
