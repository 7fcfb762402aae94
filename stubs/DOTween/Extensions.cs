// Replacement for DOTween's fluent API: the settings and control extension methods of tweens and
// sequences, and the Transform/RectTransform shortcuts (DOMove, DOScale, DORotate, DOPath,
// DOAnchorPos...). Written from its callers in src/; only the members they use. The shortcuts on
// UI components (DOFade on CanvasGroup and Graphic) are in ShortcutsUI.cs.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeType = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.isSpeedBased = isSpeedBased; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Insert(atPosition, t);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.AppendInterval(interval);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(s.duration, callback); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s.AddCallback(atPosition, callback); return s; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.Play(); return t; }
        public static T Pause<T>(this T t) where T : Tween { t.Pause(); return t; }
        public static void PlayForward(this Tween t) { t.isBackwards = false; t.Play(); }
        public static void PlayBackwards(this Tween t) { t.isBackwards = true; t.Play(); }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1) => t.Restart(includeDelay, changeDelayTo);
        public static void Rewind(this Tween t, bool includeDelay = true) => t.Rewind(includeDelay);
        /// <summary>Jumps to the end, running the callbacks passed on the way and OnComplete.</summary>
        public static void Complete(this Tween t) => t.Complete();
        /// <summary>
        /// withCallbacks is ignored here, so the tween completes exactly as the overload above
        /// does, callbacks included. In DOTween, this argument decides whether a sequence's
        /// internal callbacks fire.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks) => t.Complete();
        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete) t.Complete();
            t.Kill();
        }
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!t.active) return;
            t.elapsedDelay = t.delay;
            t.GotoPosition(Math.Max(0f, to), true);
            if (t.active) t.isPlaying = andPlay;
        }
        public static void ForceInit(this Tween t) { if (!t.startupDone) t.Startup(); }

        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t.active && t.isPlaying;
        public static bool IsInitialized(this Tween t) => t.startupDone;
        public static float Delay(this Tween t) => t.delay;
        public static float Duration(this Tween t, bool includeLoops = true) =>
            includeLoops ? (t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops) : t.duration;

        public static float PathLength(this Tween t) => t is PathTweener p && p.startupDone ? p.Length : -1f;
        public static Vector3 PathGetPoint(this Tween t, float pathPercentage) => t is PathTweener p && p.startupDone ? p.PointAt(pathPercentage) : Vector3.zero;
    }

    public static class ShortcutExtensions
    {
        private static float Snap(float v) => (float)Math.Round(v);
        private static Vector3 Snap(Vector3 v) => new Vector3(Snap(v.x), Snap(v.y), Snap(v.z));

        private static Tweener Vector(object target, Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
        {
            var tween = DOTween.To(getter, snapping ? v => setter(Snap(v)) : setter, endValue, duration);
            return tween.SetTarget(target);
        }

        private static Tweener Axis(object target, Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration, bool snapping)
        {
            var tween = DOTween.To(getter, snapping ? v => setter(Snap(v)) : setter, endValue, duration);
            return tween.SetTarget(target);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Axis(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Axis(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, false, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, true, endValue, duration, mode);

        private static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
            {
                // The tweened value is the angle added so far, applied to the rotation the tween started from.
                Quaternion start = Quaternion.identity;
                bool onLocalAxis = mode == RotateMode.LocalAxisAdd;
                var add = DOTween.To(() =>
                {
                    start = local ? target.localRotation : target.rotation;
                    return Vector3.zero;
                }, v =>
                {
                    var rotation = onLocalAxis ? start * Quaternion.Euler(v) : Quaternion.Euler(v) * start;
                    if (local) target.localRotation = rotation; else target.rotation = rotation;
                }, endValue, duration);
                return add.SetRelative().SetTarget(target);
            }
            var tween = (ValueTweener<Vector3>)DOTween.To(() => local ? target.localEulerAngles : target.eulerAngles,
                v => { if (local) target.localEulerAngles = v; else target.eulerAngles = v; }, endValue, duration);
            if (mode == RotateMode.Fast) tween.adjustEnd = ShortestEnd;
            return tween.SetTarget(target);
        }

        /// <summary>Each axis turns the short way round (at most 180 degrees).</summary>
        private static Vector3 ShortestEnd(Vector3 start, Vector3 end)
        {
            float Near(float from, float to)
            {
                float delta = (to - from) % 360f;
                if (delta > 180f) delta -= 360f;
                if (delta < -180f) delta += 360f;
                return from + delta;
            }
            return new Vector3(Near(start.x, end.x), Near(start.y, end.y), Near(start.z, end.z));
        }

        /// <summary>
        /// pathMode and gizmoColor are ignored in this stub, so no path orientation mode is applied
        /// and no gizmo is drawn. In DOTween, pathMode sets how a look-at orientation along the
        /// path is worked out, and gizmoColor colours the path in the editor.
        /// </summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            DOTween.ToPath(() => target.position, v => target.position = v, path, duration, pathType, resolution).SetTarget(target);
        /// <summary>
        /// As in DOPath, pathMode and gizmoColor are ignored here.
        /// </summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            DOTween.ToPath(() => target.localPosition, v => target.localPosition = v, path, duration, pathType, resolution).SetTarget(target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Axis(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, snapping);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Axis(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, snapping);
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);

        /// <summary>Kills the tweens that run on this component; with complete, they jump to their end first.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
