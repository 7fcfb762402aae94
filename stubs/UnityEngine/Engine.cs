// Stand-in for the Unity player loop: the scene's objects, the life-cycle messages (Awake,
// OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy... found by name, private ones too,
// as Unity does), coroutines, Invoke, destruction at the end of the frame and simulated time
// (1/60 s a frame). The player and the tests drive it through Engine.Step/Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>
        /// Every frame here advances time by exactly this amount, whereas in Unity the frame time
        /// follows the real frame rate and varies from frame to frame.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static bool inEndOfFrame;

        /// <summary>Run each frame after Update (DOTween, Loom, web requests hook in here).</summary>
        public static event Action Tick;
        /// <summary>Exceptions thrown by game code inside messages and coroutines (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        private class InvokeEntry { public MonoBehaviour target; public string method; public float at; public float repeat; }

        // ---------- scene ----------
        internal static void RegisterRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void UnregisterRoot(GameObject go) => roots.Remove(go);
        internal static int RootIndex(GameObject go) => roots.IndexOf(go);
        public static IReadOnlyList<GameObject> Roots => roots.Where(r => !r.isDestroyed).ToList();

        public static IEnumerable<GameObject> AllGameObjects(bool includeInactive) =>
            roots.ToArray().Where(r => !r.isDestroyed).SelectMany(r => r.SelfAndDescendants(includeInactive));

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive) =>
            AllGameObjects(includeInactive).SelectMany(g => g.Live).Where(type.IsInstanceOfType).Cast<Object>()
                .Where(o => includeInactive || !(o is Behaviour b) || b.enabled);

        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                // As in Unity, a path without the leading '/' may start below a root.
                foreach (var r in name.StartsWith("/") ? roots.ToArray() : AllGameObjects(false).ToArray())
                {
                    if (r.isDestroyed || !r.activeInHierarchy || r.name != first) continue;
                    var rest = path.Substring(first.Length).TrimStart('/');
                    var t = rest.Length == 0 ? r.transform : r.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllGameObjects(false).FirstOrDefault(g => g.name == name);
        }

        /// <summary>A prefab part parented into the scene becomes a scene object.</summary>
        internal static void AdoptAsset(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(true).ToList())
            {
                g.isAsset = false;
                foreach (var c in g.components.ToList()) if (c is Behaviour b && !behaviours.Contains(b)) { }
            }
        }

        // ---------- life cycle ----------
        internal static void ComponentAdded(Component c)
        {
            var go = c.gameObject;
            if (go.isAsset) return;
            if (go.activeInHierarchy) Wake(c);
        }

        private static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is Behaviour b && !behaviours.Contains(b)) behaviours.Add(b);
                SendMessage(c, "Awake", null);
            }
            if (c is Behaviour be && be.m_Enabled && !be.enableNotified && !be.isDestroyed && be.gameObject.activeInHierarchy)
            {
                be.enableNotified = true;
                SendMessage(be, "OnEnable", null);
            }
        }

        private static void Sleep(Component c)
        {
            if (c is Behaviour be && be.enableNotified)
            {
                be.enableNotified = false;
                SendMessage(be, "OnDisable", null);
            }
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || go.isDestroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now)
            {
                foreach (var g in go.SelfAndDescendants(false).ToList())
                    foreach (var c in g.components.ToList()) if (!c.isDestroyed && g.activeInHierarchy) Wake(c);
            }
            else
            {
                foreach (var g in go.SelfAndDescendants(true).ToList())
                    foreach (var c in g.components.ToList()) Sleep(c);
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
            if (b.m_Enabled) Wake(b);
            else if (b.enableNotified) { b.enableNotified = false; SendMessage(b, "OnDisable", null); }
        }

        internal static void TransformParentChanged(Transform t)
        {
            if (t.gameObject.isAsset) return;
            foreach (var c in t.gameObject.components.OfType<MonoBehaviour>().ToList()) SendMessage(c, "OnTransformParentChanged", null);
        }

        // ---------- messages ----------
        public static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methodCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>Calls the named message on the object if it has one; exceptions are logged, as Unity does.</summary>
        public static object SendMessage(Object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? (arg != null ? null : null);
            if (m == null && arg == null)
            {
                var m1 = FindMethod(target.GetType(), name, 1);
                if (m1 != null && !m1.GetParameters()[0].ParameterType.IsValueType) m = m1;
            }
            if (m == null) return null;
            try
            {
                var args = m.GetParameters().Length == 0 ? null : new[] { arg };
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            return null;
        }

        public static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---------- frames ----------
        /// <summary>Runs one frame: Start, Update, ticks, Invoke, coroutines, LateUpdate, end of frame, destruction.</summary>
        public static void Step()
        {
            // Unity also calls FixedUpdate on its own fixed time step, before Update; this loop
            // sends no FixedUpdate message at all, so behaviours that rely on it never run that
            // code here.
            Time.Advance(FrameTime);
            foreach (var b in behaviours.ToArray())
            {
                if (b is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    SendMessage(mb, "Start", null);
                }
            }
            foreach (var b in behaviours.ToArray())
                if (b is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) SendMessage(mb, "Update", null);
            try { Tick?.Invoke(); } catch (Exception e) { Report(e); }
            RunInvokes();
            RunCoroutines(false);
            foreach (var b in behaviours.ToArray())
                if (b is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) SendMessage(mb, "LateUpdate", null);
            inEndOfFrame = true;
            RunCoroutines(true);
            inEndOfFrame = false;
            // Unity carries out a Destroy whose delay has passed after the current Update loop and
            // before rendering, so the object is already gone when WaitForEndOfFrame coroutines
            // resume. Here the destruction happens only after those coroutines, so they can still
            // see and use the object during the same frame.
            RunDestroys();
        }

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs frames until the condition holds or the time is up; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            int frames = (int)(maxSeconds / FrameTime);
            for (int i = 0; i < frames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Sends OnApplicationPause/OnApplicationQuit to every live behaviour.</summary>
        public static void Broadcast(string message, object arg)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.isDestroyed && b is MonoBehaviour) SendMessage(b, message, arg);
        }

        /// <summary>
        /// The app goes to the background for that many seconds and comes back: OnApplicationPause
        /// true, real time passes with no frames (as on a device), OnApplicationPause false.
        /// </summary>
        public static void Background(float seconds)
        {
            Broadcast("OnApplicationPause", true);
            Time.backgroundTime += seconds;
            Broadcast("OnApplicationPause", false);
        }

        /// <summary>Destroys the whole scene and forgets all schedules (tests start from here).</summary>
        public static void Reset()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            Exceptions.Clear();
            Tick = null;
            Time.Reset();
            ResetHooks?.Invoke();
        }
        /// <summary>Stand-ins with static state of their own clear it here.</summary>
        public static event Action ResetHooks;

        // ---------- destruction ----------
        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.isDestroyed) return;
            destroyQueue.Add((obj, Time.time + t));
        }

        private static void RunDestroys()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time + 1e-5f).ToList();
            foreach (var d in due) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.isDestroyed) return;
            switch (obj)
            {
                case GameObject go:
                    bool active = go.activeInHierarchy;
                    if (active) HierarchyActivationChanged2Off(go);
                    var hierarchy = go.SelfAndDescendants(true).Reverse().ToList();
                    // As in Unity, the whole hierarchy stays there (Find, GetComponent) until every
                    // OnDestroy in it has run.
                    foreach (var g in hierarchy)
                        foreach (var c in g.components.ToList())
                            if (!c.isDestroyed && c.awoken && c is MonoBehaviour) { c.destroySent = true; SendMessage(c, "OnDestroy", null); }
                    foreach (var g in hierarchy)
                    {
                        foreach (var c in g.components.ToList()) DestroyComponent(c, false);
                        g.isDestroyed = true;
                    }
                    if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
                    roots.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    c.gameObject?.components.Remove(c);
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        private static void HierarchyActivationChanged2Off(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants(false).ToList())
                foreach (var c in g.components.ToList()) Sleep(c);
        }

        private static void DestroyComponent(Component c, bool single)
        {
            if (c.isDestroyed) return;
            if (single) Sleep(c);
            if (c.awoken && c is MonoBehaviour && !c.destroySent) SendMessage(c, "OnDestroy", null);
            c.isDestroyed = true;
            if (c is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); }
            if (c is Behaviour b) behaviours.Remove(b);
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy || owner.isDestroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object which)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.owner != owner) continue;
                if (ReferenceEquals(co, which) || ReferenceEquals(co.root, which) || (which is string s && co.methodName == s))
                    Finish(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray()) if (co.owner == owner) Finish(co);
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        private static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0 && !co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); Finish(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested && !(cur is Coroutine)) { co.stack.Push(nested); continue; }
                co.wait = cur;
                co.waitFrame = Time.frameCount;
                co.waitTime = Time.time;
                co.waitRealtime = Time.unscaledTime;
                co.waitEndOfFrame = inEndOfFrame;
                return;
            }
            Finish(co);
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.wait)
            {
                case WaitForEndOfFrame _: return endOfFrame && (co.waitFrame < Time.frameCount || !co.waitEndOfFrame);
                case WaitForSeconds w: return !endOfFrame && Time.time >= co.waitTime + w.seconds - 1e-5f;
                case WaitForSecondsRealtime wr: return !endOfFrame && Time.unscaledTime >= co.waitRealtime + wr.waitTime - 1e-5f;
                case Coroutine c: return !endOfFrame && c.done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame && co.waitFrame < Time.frameCount;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co)) continue;
                if (co.owner.isDestroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        // ---------- Invoke ----------
        internal static void Invoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            invokes.Any(i => i.target == target && (method == null || i.method == method));

        private static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at - 1e-5f) continue;
                if (i.target.isDestroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                if (i.target.gameObject.activeInHierarchy) SendMessage(i.target, i.method, null);
            }
        }
    }

    /// <summary>Finds types by full or short name in the loaded assemblies.</summary>
    public static class TypeCache
    {
        private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        public static Type Find(string name)
        {
            if (cache.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = asm.GetType(name, false);
                if (t != null) break;
            }
            if (t == null)
                t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .FirstOrDefault(x => x.Name == name || x.FullName == name);
            cache[name] = t;
            return t;
        }
    }
}
