// Replacement for the DOTween Pro components DOTweenAnimation (a tween set up in a view: move,
// rotate, scale...) and DOTweenPath (a path of waypoints), built from their fields when the
// object wakes. Written from their callers in src/; only the members they read. The UnityEvent
// onComplete and the fade of UI components are in ShortcutsUI.cs.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Fade }

    public abstract partial class ABSAnimationComponent : MonoBehaviour
    {
        public string id = "";
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isRelative;
        public bool autoPlay = true;
        public bool autoKill = true;
        public bool hasOnComplete;
        public Tween tween;

        /// <summary>Applies the common settings to a freshly built tween.</summary>
        protected void Configure(Tween built)
        {
            tween = built.SetId(id).SetTarget(gameObject).SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType)
                .SetAutoKill(autoKill).SetRelative(isRelative);
            if (hasOnComplete) tween.OnComplete(InvokeOnComplete);
            if (!autoPlay) tween.Pause();
        }

        private void InvokeOnComplete() => InvokeUnityEvent();
        partial void InvokeUnityEvent();
    }

    public partial class DOTweenAnimation : ABSAnimationComponent
    {
        public bool isActive = true;
        public bool isFrom;
        public DOTweenAnimationType animationType;
        public float endValueFloat;
        public Vector3 endValueV3;
        public RotateMode optionalRotationMode;
        public bool optionalBool0;

        private void Awake()
        {
            if (isActive) CreateTween();
        }

        /// <summary>Builds the tween of this component from its fields (the previous one is left as it is).</summary>
        public void CreateTween()
        {
            Tween built = null;
            switch (animationType)
            {
                case DOTweenAnimationType.Move: built = transform.DOMove(endValueV3, duration); break;
                case DOTweenAnimationType.LocalMove: built = transform.DOLocalMove(endValueV3, duration); break;
                case DOTweenAnimationType.Rotate: built = transform.DORotate(endValueV3, duration, optionalRotationMode); break;
                case DOTweenAnimationType.LocalRotate: built = transform.DOLocalRotate(endValueV3, duration, optionalRotationMode); break;
                case DOTweenAnimationType.Scale:
                    built = transform.DOScale(optionalBool0 ? new Vector3(endValueFloat, endValueFloat, endValueFloat) : endValueV3, duration);
                    break;
                default: CreateUITween(ref built); break;
            }
            if (built == null) return;
            if (isFrom && built is Tweener tweener) tweener.isFrom = true;
            Configure(built);
        }
        partial void CreateUITween(ref Tween built);

        public void DORestart(bool fromHere = false)
        {
            if (tween == null) return;
            if (fromHere && isRelative) { tween.Kill(); CreateTween(); }
            tween.Restart();
        }

        public void DORewind()
        {
            if (tween != null) tween.Rewind();
        }
    }

    public class DOTweenPath : ABSAnimationComponent
    {
        public List<Vector3> wps = new List<Vector3>();
        public PathType pathType = PathType.Linear;
        public PathMode pathMode = PathMode.Full3D;
        public int pathResolution = 10;
        public bool isLocal;

        private void Awake()
        {
            var path = wps.ToArray();
            Configure(isLocal ? transform.DOLocalPath(path, duration, pathType, pathMode, pathResolution)
                              : transform.DOPath(path, duration, pathType, pathMode, pathResolution));
        }

        public Tween GetTween() => tween;
    }
}
