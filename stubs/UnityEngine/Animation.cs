// Stand-in for Unity's Animator: the parameters a view lists in its prefab, trigger and bool
// state, the state asked for by Play; AnimatorStateInfo and StateMachineBehaviour. Nothing moves:
// an animation plays in zero time, so a state reads as finished.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type = AnimatorControllerParameterType.Trigger;
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public bool IsName(string name) => stateName == name || "Base Layer." + stateName == name;
    }

    public class Animator : Behaviour
    {
        /// <summary>The controller's parameters, as the view's prefab lists them.</summary>
        [SerializeField] private AnimatorControllerParameter[] m_Parameters = new AnimatorControllerParameter[0];
        /// <summary>The controller's default state.</summary>
        [SerializeField] private string m_State = "";
        public float speed { get; set; } = 1f;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public AnimatorControllerParameter[] parameters => m_Parameters;
        /// <summary>The state last played (by Play or a trigger's name).</summary>
        public string currentState => m_State;

        private T Get<T>(string name) => values.TryGetValue(name, out var v) && v is T t ? t : default;
        public void SetTrigger(string name) => values[name] = true;
        public void ResetTrigger(string name) => values.Remove(name);
        public void SetBool(string name, bool value) => values[name] = value;
        /// <summary>A bool's value, or whether a trigger is set and not yet reset.</summary>
        public bool GetBool(string name) => Get<bool>(name);

        public void Play(string stateName) => m_State = stateName;
        public void StopPlayback() { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = m_State };
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// The legacy Animation component: plays nothing; it keeps whether it is playing, as the
    /// game reads back.
    /// </summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
        public void Rewind() { }
        public void Sample() { }
        public void Stop() { isPlaying = false; }
    }
}
