// Replacement for DOTween's shortcuts on UI components (DOFade of CanvasGroup and Graphic: Image,
// Text...) and the parts of the DOTween Pro components that use UnityEngine.UI/Events: the
// UnityEvent onComplete and the Fade animation type. Written from their callers in src/.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).SetTarget(target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration).SetTarget(target);
    }

    public abstract partial class ABSAnimationComponent
    {
        public UnityEvent onComplete;

        partial void InvokeUnityEvent()
        {
            if (onComplete != null) onComplete.Invoke();
        }
    }

    public partial class DOTweenAnimation
    {
        /// <summary>Fade works on the object's CanvasGroup, else on its Graphic.</summary>
        partial void CreateUITween(ref Tween built)
        {
            if (animationType != DOTweenAnimationType.Fade) return;
            var group = GetComponent<CanvasGroup>();
            if (group != null) { built = group.DOFade(endValueFloat, duration); return; }
            var graphic = GetComponent<Graphic>();
            if (graphic != null) built = graphic.DOFade(endValueFloat, duration);
        }
    }
}
