// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// (AddListener/RemoveListener/RemoveAllListeners/Invoke) and the persistent calls a view wires
// in its prefab ({"m_PersistentCalls":[{"m_Target":"#path","m_MethodName":"Name","m_Argument":".."}]}).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine.Events
{
    /// <summary>
    /// UnityEvent first runs the persistent calls wired in the prefab, by reflection, and then a
    /// snapshot of its runtime listeners, in the order they were added.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call set up in a view: a method of the target (or of a component beside it) by name.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        /// <summary>A fixed argument; empty passes the event's own arguments.</summary>
        public string m_Argument = "";

        /// <summary>
        /// Unity calls the method only on the target itself, but this looks on the target first,
        /// then on the other components of its GameObject, and calls the first match.
        /// </summary>
        internal void Invoke(object[] args)
        {
            if (m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
            var go = (m_Target as Component)?.gameObject ?? m_Target as GameObject;
            var targets = go != null ? go.GetComponents<Component>().Cast<Object>().Prepend(m_Target).Distinct() : new[] { m_Target };
            var pass = string.IsNullOrEmpty(m_Argument) ? args : new object[] { m_Argument };
            foreach (var target in targets)
            {
                var method = Engine.FindMethod(target.GetType(), m_MethodName, pass.Length) ?? Engine.FindMethod(target.GetType(), m_MethodName, 0);
                if (method == null) continue;
                var ps = method.GetParameters();
                var values = ps.Select((p, i) => Convert(pass[i], p.ParameterType)).ToArray();
                try { method.Invoke(target, values); }
                catch (TargetInvocationException e) { Engine.Report(e.InnerException ?? e); }
                return;
            }
            Debug.LogWarning("[UnityEvent] no method " + m_MethodName + " on " + m_Target.name);
        }

        private static object Convert(object value, Type type)
        {
            if (value is string s && type != typeof(string))
            {
                if (type.IsEnum) return Enum.Parse(type, s, true);
                return System.Convert.ChangeType(s, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        /// <summary>
        /// Only the last matching listener is removed; Unity's RemoveListener removes every match.
        /// </summary>
        protected void RemoveCall(Delegate call) { int i = calls.LastIndexOf(call); if (i >= 0) calls.RemoveAt(i); }
        public void RemoveAllListeners() => calls.Clear();

        /// <summary>Runs the persistent calls, then hands back the runtime listeners to call in order.</summary>
        protected IEnumerable<T> Calls<T>(params object[] args) where T : Delegate
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(args);
            return calls.OfType<T>().ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { foreach (var call in Calls<UnityAction>()) call(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { foreach (var call in Calls<UnityAction<T0>>(arg0)) call(arg0); }
    }
}
