// Stand-in for Unity's animation: Animator (the parameters a view lists in its prefab, trigger
// and value state, the state asked for by Play), AnimatorStateInfo, StateMachineBehaviour and the
// legacy Animation. Nothing moves: an animation plays in zero time, so a state reads as finished.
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
        public int nameHash => Animator.StringToHash(name);
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        public float length;
        public float frameRate = 60f;
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed => 1f;
        public int shortNameHash => Animator.StringToHash(stateName ?? "");
        public int fullPathHash => shortNameHash;
        public bool loop => false;
        public bool IsName(string name) => stateName == name || "Base Layer." + stateName == name;
    }

    public class Animator : Behaviour
    {
        /// <summary>The controller's parameters, as the view's prefab lists them.</summary>
        [SerializeField] private AnimatorControllerParameter[] m_Parameters = new AnimatorControllerParameter[0];
        /// <summary>The controller's default state.</summary>
        [SerializeField] private string m_State = "";
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public AnimatorControllerParameter[] parameters => m_Parameters;
        public int parameterCount => m_Parameters.Length;
        public bool isInitialized => gameObject.activeInHierarchy;
        /// <summary>The state last played (by Play or a trigger's name).</summary>
        public string currentState => m_State;

        public static int StringToHash(string name) => name.Aggregate(17, (h, c) => unchecked(h * 31 + c));

        private T Get<T>(string name) => values.TryGetValue(name, out var v) && v is T t ? t : default;
        public void SetTrigger(string name) => values[name] = true;
        public void ResetTrigger(string name) => values.Remove(name);
        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => Get<int>(name);
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        /// <summary>True while a trigger is set and not yet reset.</summary>
        public bool IsTriggerSet(string name) => Get<bool>(name);

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => m_State = stateName;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => m_State = stateName;
        public void StopPlayback() { }
        public void Rebind() { values.Clear(); }
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = m_State, normalizedTime = 1f };
        public bool IsInTransition(int layerIndex) => false;
        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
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

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    /// <summary>The legacy animation component: Play records the clip, which ends at once.</summary>
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        public string lastPlayed { get; private set; }
        public bool isPlaying => false;
        public bool IsPlaying(string name) => false;
        public bool Play() { lastPlayed = clip != null ? clip.name : null; return clip != null; }
        public bool Play(string animation) { lastPlayed = animation; return true; }
        public void Stop() { }
        public void Stop(string name) { }
        public void Rewind() { }
        public void Sample() { }
        public AnimationClip GetClip(string name) => m_Animations.FirstOrDefault(c => c != null && c.name == name);
    }
}
