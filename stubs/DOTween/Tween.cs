// Replacement for the DOTween tween engine (DG.Tweening): tweens, value tweeners, path tweeners
// and sequences, run on the engine stand-in's frame time (UnityEngine.StandIn.Engine.Tick), with
// delays, loops (Restart, Yoyo, Incremental), ease curves, relative and speed-based values and the
// callbacks. A tween that reaches its end is set exactly to its end value. Written from its
// callers in src/; only the members they use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub has only the linear, sine and power (quad to quint) curves. DOTween also has
    /// others, such as Expo, Circ, Elastic, Back and Bounce, which callers cannot name here.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint
    }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sideways2D }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    internal static class EaseCurve
    {
        /// <summary>Eased share (0..1) of a time share t (0..1).</summary>
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return Power(t, 2, 0);
                case Ease.InOutQuad: return Power(t, 2, 2);
                case Ease.InCubic: return Power(t, 3, 0);
                case Ease.OutCubic: return Power(t, 3, 1);
                case Ease.InOutCubic: return Power(t, 3, 2);
                case Ease.InQuart: return Power(t, 4, 0);
                case Ease.OutQuart: return Power(t, 4, 1);
                case Ease.InOutQuart: return Power(t, 4, 2);
                case Ease.InQuint: return Power(t, 5, 0);
                case Ease.OutQuint: return Power(t, 5, 1);
                case Ease.InOutQuint: return Power(t, 5, 2);
                default: return Power(t, 2, 1);   // OutQuad, DOTween's default
            }
        }

        // kind 0: in (t^n), 1: out (1-(1-t)^n), 2: in-out (in for the first half, out for the second)
        private static float Power(float t, int n, int kind)
        {
            switch (kind)
            {
                case 0: return (float)Math.Pow(t, n);
                case 1: return 1f - (float)Math.Pow(1f - t, n);
                default: return t < 0.5f ? (float)Math.Pow(2f * t, n) / 2f : 1f - (float)Math.Pow(2f - 2f * t, n) / 2f;
            }
        }
    }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onStart, onPlay, onUpdate, onStepComplete, onComplete, onKill;

        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal bool isRelative, isSpeedBased, isIndependentUpdate, autoKill = true;
        internal bool active = true, isPlaying = true, isBackwards, isComplete;
        internal bool startupDone, startFired, playFired;
        internal float elapsedDelay, position;
        internal Sequence sequenceParent;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        /// <summary>The time the tween takes inside a sequence: its delay and its loops (infinite loops count once).</summary>
        internal float Span => delay + duration * Math.Max(1, loops);
        internal bool DelayComplete => elapsedDelay >= delay;

        /// <summary>Takes the start values (tweeners) and works out what depends on them.</summary>
        internal virtual void Startup() { startupDone = true; }
        /// <summary>Shows the tween at time t (0..duration) of loop number loopIndex, t already mapped for yoyo.</summary>
        internal abstract void Render(int loopIndex, float from, float to, bool withCallbacks);

        internal float Eased(float time) => duration <= 0f ? 1f : EaseCurve.Evaluate(easeType, time / duration);

        private (int loop, float time) Split(float pos)
        {
            if (duration <= 0f) return (Math.Max(0, loops - 1), 0f);
            int k = (int)Math.Floor(pos / duration + 1e-6);
            if (loops >= 0 && k >= loops) return (loops - 1, duration);
            return (k, Math.Max(0f, pos - k * duration));
        }

        private float LoopTime(int loop, float time) =>
            loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - time : time;

        private void RenderSegment(int loop, float a, float b, bool withCallbacks) =>
            Render(loop, LoopTime(loop, a), LoopTime(loop, b), withCallbacks);

        /// <summary>Moves the tween to a position (0..full duration, delay not included), firing the callbacks passed on the way.</summary>
        internal void GotoPosition(float newPos, bool withCallbacks)
        {
            if (!startupDone) Startup();
            float full = FullDuration;
            if (newPos >= full - 1e-4f) newPos = full;
            if (newPos < 1e-6f) newPos = 0f;
            float prev = position;
            position = newPos;
            var (pk, pt) = Split(prev);
            var (nk, nt) = Split(newPos);
            if (duration <= 0f) Render(nk, 0f, 0f, withCallbacks);
            else if (pk == nk) RenderSegment(nk, pt, nt, withCallbacks);
            else if (nk > pk)
            {
                RenderSegment(pk, pt, duration, withCallbacks);
                for (int k = pk + 1; k <= nk; k++)
                {
                    if (withCallbacks) onStepComplete?.Invoke();
                    if (!active) return;
                    if (loopType != LoopType.Yoyo) RenderSegment(k, duration, 0f, false);
                    RenderSegment(k, 0f, k == nk ? nt : duration, withCallbacks);
                }
            }
            else
            {
                RenderSegment(pk, pt, 0f, withCallbacks);
                for (int k = pk - 1; k >= nk; k--)
                {
                    if (loopType != LoopType.Yoyo) RenderSegment(k, 0f, duration, false);
                    RenderSegment(k, duration, k == nk ? nt : 0f, withCallbacks);
                }
            }
            // A callback that rewound or moved the tween leaves it where it put it, not complete.
            bool reachedEnd = position >= full && !isBackwards;
            if (reachedEnd && !isComplete)
            {
                if (withCallbacks && duration > 0f) onStepComplete?.Invoke();
                isComplete = true;
                isPlaying = false;
                if (withCallbacks) onComplete?.Invoke();
                if (autoKill && sequenceParent == null && active) Kill();
            }
            else if (!reachedEnd)
            {
                isComplete = false;
                if (newPos <= 0f && isBackwards) isPlaying = false;
            }
        }

        /// <summary>Goes to a time of the tween counted from its start, delay included (sequences place tweens so).</summary>
        internal void GotoTime(float time, bool withCallbacks)
        {
            elapsedDelay = Math.Min(Math.Max(time, 0f), delay);
            if (time < delay && !startupDone) return;
            if (!startFired && time >= delay) FireStart(withCallbacks);
            GotoPosition(time - delay, withCallbacks);
        }

        private void FireStart(bool withCallbacks)
        {
            if (!startupDone) Startup();
            startFired = true;
            if (withCallbacks) onStart?.Invoke();
        }

        /// <summary>One frame of a top-level tween.</summary>
        internal void Update(float dt)
        {
            if (!active || !isPlaying || sequenceParent != null) return;
            if (target is UnityEngine.Object unityTarget && unityTarget == null) { Kill(); return; }
            dt *= timeScale;
            if (!DelayComplete)
            {
                elapsedDelay += dt;
                if (!DelayComplete) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            if (!startFired) FireStart(true);
            if (!playFired) { playFired = true; onPlay?.Invoke(); }
            if (!active || !isPlaying) return;
            GotoPosition(position + (isBackwards ? -dt : dt), true);
            if (active) onUpdate?.Invoke();
        }

        internal void Play()
        {
            if (!active) return;
            if (!isPlaying) playFired = false;
            isPlaying = true;
        }

        internal void Pause() { isPlaying = false; }

        internal void Kill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            DOTween.Remove(this);
            OnKilled();
            onKill?.Invoke();
        }
        internal virtual void OnKilled() { }

        internal void Complete()
        {
            if (!active || loops < 0) return;
            elapsedDelay = delay;
            if (!startFired) FireStart(true);
            isBackwards = false;
            if (!isComplete) GotoPosition(FullDuration, true);
        }

        internal void Rewind(bool includeDelay)
        {
            if (!active) return;
            isPlaying = false;
            playFired = false;
            isBackwards = false;
            if (startupDone) GotoPosition(0f, false);
            isComplete = false;
            elapsedDelay = includeDelay ? 0f : delay;
        }

        internal void Restart(bool includeDelay, float changeDelayTo)
        {
            if (!active) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            Rewind(includeDelay);
            startFired = false;
            isPlaying = true;
        }
    }

    public abstract class Tweener : Tween
    {
        internal bool isFrom;

        /// <summary>Gives the tween new start and end values (and duration, when not negative) and rewinds it without pausing.</summary>
        public Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1)
        {
            SetValues(newStartValue, newEndValue);
            if (newDuration >= 0f) duration = newDuration;
            position = 0f;
            isComplete = false;
            return this;
        }
        internal virtual void SetValues(object start, object end) { }
    }

    /// <summary>A tweener of one value reached through a getter and a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly Func<T, T, T> add;
        private readonly Func<T, T, float> distance;
        private readonly T endOption;
        private T startValue, endValue;
        /// <summary>Changes the end value once the start is known (shortest rotation).</summary>
        internal Func<T, T, T> adjustEnd;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance)
        {
            this.getter = getter; this.setter = setter; endOption = endValue; this.duration = duration;
            this.lerp = lerp; this.add = add; this.distance = distance;
        }

        internal override void Startup()
        {
            base.Startup();
            T current = getter();
            T end = isRelative ? add(current, endOption) : endOption;
            if (isFrom) { startValue = end; endValue = current; }
            else { startValue = current; endValue = end; }
            if (adjustEnd != null) endValue = adjustEnd(startValue, endValue);
            if (isSpeedBased) duration = duration > 0f ? distance(startValue, endValue) / duration : 0f;
        }

        internal override void SetValues(object start, object end)
        {
            startupDone = true;
            startValue = (T)start;
            endValue = (T)end;
        }

        internal override void Render(int loopIndex, float from, float to, bool withCallbacks)
        {
            float share = Eased(to);
            T start = startValue, end = endValue;
            if (loopType == LoopType.Incremental && loopIndex > 0)
            {
                start = lerp(startValue, endValue, loopIndex);
                end = lerp(startValue, endValue, loopIndex + 1);
            }
            T value = share >= 1f ? end : share <= 0f ? start : lerp(start, end, share);
            setter(value);
        }
    }

    /// <summary>A tweener that moves a position along waypoints, starting where the target stands.</summary>
    internal sealed class PathTweener : Tweener
    {
        private readonly DOGetter<Vector3> getter;
        private readonly DOSetter<Vector3> setter;
        private readonly Vector3[] waypoints;
        private readonly PathType pathType;
        private readonly int resolution;
        private readonly List<Vector3> points = new List<Vector3>();
        private readonly List<float> lengths = new List<float>();
        private Vector3 startPosition;

        public PathTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] waypoints, float duration, PathType pathType, int resolution)
        {
            this.getter = getter; this.setter = setter; this.waypoints = waypoints; this.duration = duration;
            this.pathType = pathType; this.resolution = Math.Max(1, resolution);
        }

        internal float Length => lengths.Count == 0 ? 0f : lengths[lengths.Count - 1];

        internal override void Startup()
        {
            base.Startup();
            startPosition = getter();
            var controls = new List<Vector3> { startPosition };
            controls.AddRange(waypoints.Select(w => isRelative ? startPosition + w : w));
            points.Clear(); lengths.Clear();
            points.Add(controls[0]);
            for (int i = 0; i < controls.Count - 1; i++)
            {
                if (pathType == PathType.Linear) { points.Add(controls[i + 1]); continue; }
                Vector3 p0 = controls[Math.Max(0, i - 1)], p1 = controls[i], p2 = controls[i + 1], p3 = controls[Math.Min(controls.Count - 1, i + 2)];
                for (int s = 1; s <= resolution; s++) points.Add(CatmullRom(p0, p1, p2, p3, s / (float)resolution));
            }
            float total = 0f;
            lengths.Add(0f);
            for (int i = 1; i < points.Count; i++) { total += Vector3.Distance(points[i - 1], points[i]); lengths.Add(total); }
            if (isSpeedBased) duration = duration > 0f ? total / duration : 0f;
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        /// <summary>The point at a share of the path's length.</summary>
        internal Vector3 PointAt(float share)
        {
            if (points.Count == 0) return Vector3.zero;
            if (share <= 0f || Length <= 0f) return share >= 1f ? points[points.Count - 1] : points[0];
            if (share >= 1f) return points[points.Count - 1];
            float want = share * Length;
            int i = lengths.FindIndex(l => l >= want);
            float segment = lengths[i] - lengths[i - 1];
            return Vector3.LerpUnclamped(points[i - 1], points[i], segment <= 0f ? 1f : (want - lengths[i - 1]) / segment);
        }

        internal override void Render(int loopIndex, float from, float to, bool withCallbacks)
        {
            Vector3 offset = loopType == LoopType.Incremental ? (PointAt(1f) - startPosition) * loopIndex : Vector3.zero;
            setter(PointAt(Eased(to)) + offset);
        }
    }

    public sealed class Sequence : Tween
    {
        private class Item { public float time; public Tween tween; public TweenCallback callback; }
        private readonly List<Item> items = new List<Item>();
        private float lastAppendTime;

        internal Sequence() { easeType = Ease.Linear; }

        internal void Add(float time, Tween tween)
        {
            if (tween == null || !tween.active) return;
            DOTween.Remove(tween);
            tween.sequenceParent = this;
            tween.isPlaying = true;
            items.Add(new Item { time = time, tween = tween });
            duration = Math.Max(duration, time + tween.Span);
        }

        internal void AddCallback(float time, TweenCallback callback)
        {
            items.Add(new Item { time = time, callback = callback });
            duration = Math.Max(duration, time);
        }

        internal Sequence Append(Tween tween) { lastAppendTime = duration; Add(duration, tween); return this; }
        internal Sequence Join(Tween tween) { Add(lastAppendTime, tween); return this; }
        internal Sequence Insert(float time, Tween tween) { Add(time, tween); return this; }
        internal Sequence AppendInterval(float interval) { lastAppendTime = duration; duration += interval; return this; }

        internal override void Render(int loopIndex, float from, float to, bool withCallbacks)
        {
            float a = Eased(from) * duration, b = Eased(to) * duration;
            bool forward = b >= a;
            bool atStart = forward && a <= 0f;
            var ordered = forward ? items.ToList() : Enumerable.Reverse(items).ToList();
            foreach (var item in ordered)
            {
                if (!active) return;
                if (item.callback != null)
                {
                    bool passed = forward ? (item.time > a || atStart && item.time <= 0f) && item.time <= b
                                          : item.time < a && item.time >= b;
                    if (passed && withCallbacks) item.callback();
                    continue;
                }
                float start = item.time, end = item.time + item.tween.Span;
                float lo = Math.Min(a, b), hi = Math.Max(a, b);
                if (!item.tween.active || hi < start || lo > end) continue;
                if (forward && item.tween.isComplete && b >= end) continue;
                if (!forward && a < start) continue;
                item.tween.GotoTime(b - start, withCallbacks);
            }
        }

        internal override void OnKilled()
        {
            foreach (var item in items) if (item.tween != null) item.tween.Kill();
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.Tick += Update;
            Engine.ResetHooks += () => { tweens.Clear(); Engine.Tick += Update; };
        }

        private static void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                try { tween.Update(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { Engine.Report(e); tween.Kill(); }
            }
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            Hook();
            tweens.Add(tween);
            return tween;
        }
        internal static void Remove(Tween tween) => tweens.Remove(tween);

        private static bool Matches(Tween tween, object targetOrId) =>
            ReferenceEquals(tween.target, targetOrId) || tween.id != null && tween.id.Equals(targetOrId);

        /// <summary>
        /// All three arguments are ignored in this stub, which only hooks the update loop. In
        /// DOTween they set tween recycling, safe mode and the logging level.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { Hook(); }
        /// <summary>
        /// This does nothing in this stub. In DOTween it sets the capacity of the tweener and
        /// sequence pools, so they need not grow later.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => Math.Abs(b - a)));
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Add(new ValueTweener<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b, (a, b) => Math.Abs(b - a)));
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b, Vector3.Distance));

        internal static Tweener ToPath(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] path, float duration, PathType pathType, int resolution) =>
            Add(new PathTweener(getter, setter, path, duration, pathType, resolution));

        /// <summary>Kills the tweens with this target or id; with complete, they jump to their end first.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var found = tweens.Where(t => Matches(t, targetOrId)).ToList();
            foreach (var tween in found)
            {
                if (complete) tween.Complete();
                tween.Kill();
            }
            return found.Count;
        }

        /// <summary>
        /// This gives an empty list when no tween matches, whereas DOTween returns null in that
        /// case.
        /// </summary>
        public static List<Tween> TweensById(object id, bool playingOnly = false) =>
            tweens.Where(t => t.id != null && t.id.Equals(id) && (!playingOnly || t.isPlaying)).ToList();

        private static List<Tween> ByTargetAndId(object target, object id) =>
            tweens.Where(t => ReferenceEquals(t.target, target) && t.id != null && t.id.Equals(id)).ToList();

        public static int Restart(object target, object id, bool includeDelay = true, float changeDelayTo = -1)
        {
            var found = ByTargetAndId(target, id);
            foreach (var tween in found) tween.Restart(includeDelay, changeDelayTo);
            return found.Count;
        }

        public static int Play(object target, object id)
        {
            var found = ByTargetAndId(target, id);
            foreach (var tween in found) tween.Play();
            return found.Count;
        }
    }
}
