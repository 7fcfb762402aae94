/*
 * Static helpers that drive UI and scene animation on a GameObject and its children. They fade UI
 * Graphics, start or stop DOTween animations, Animator triggers and TriggerCustom components that
 * share a name, rebuild a DOTween animation with new end values, toggle particle systems, and
 * forward fades to a button animator. Every child search uses GetComponentsInChildren, which
 * includes the object itself and skips inactive objects. The UpdateAnimation overloads that take a
 * GameObject find the component with GetDOTweenAnimation, pass it to the component overloads, and
 * those finish in UpdateAnimationBaseValues.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class AnimationHelper {
    /// <summary>
    /// Ids of the animations the code starts by name.
    /// </summary>
    public static class AnimationMarkers {
        public const string BasementBatteryFullPower = "BASEMENT_BATTERY_FULL_POWER";
        public const string BasementBatteryLowPower = "BASEMENT_BATTERY_LOW_POWER";
    }

    /// <summary>
    /// Turns the viewport center (0.5, 0.5) into world space with z 0, which puts the point on the
    /// camera's own plane; it needs Camera.main to exist.
    /// </summary>
    public static Vector3 GetWorldPositionOfCenterScreen () {
        return Camera.main.ViewportToWorldPoint (new Vector3(0.5f, 0.5f));
    }

    /// <summary>
    /// GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is bottom-left and
    /// index 2 is top-right. Example: corners (0,0) and (800,600) give half sizes 400 and 300, so
    /// the center is (400,300); the returned z is always 0.
    /// </summary>
    public static Vector3 GetCanvasPositionOfCenterScreen (Canvas canvas) {
        RectTransform rectTransform = canvas.GetComponent<RectTransform> ();

        Vector3[] v = new Vector3[4];
        rectTransform.GetWorldCorners (v);

        Vector3 bottomLeft = v [0];
        Vector3 topRight = v [2];

        float width =  (topRight.x - bottomLeft.x) / 2f;
        float height = (topRight.y - bottomLeft.y) / 2f;

        return new Vector3 (bottomLeft.x + width, bottomLeft.y + height);
    }

    /// <summary>
    /// Passing false means the fade runs on scaled time, so it stops while Time.timeScale is 0.
    /// </summary>
    public static void FadeCanvasObjectAndChilds (GameObject go, float toAlpha, float duration) {
        var graphics = go.GetComponentsInChildren<Graphic>();
        for (int i=0; i<graphics.Length; i++) {
            graphics[i].CrossFadeAlpha(toAlpha, duration, false);
        }
    }

    public static void FadeCanvasObjectsAndChilds (GameObject[] gameObjects, float toAlpha, float duration) {
        foreach (GameObject go in gameObjects) {
            AnimationHelper.FadeCanvasObjectAndChilds(go, toAlpha, duration);
        }
    }

    public static void FadeCanvasObjectsAndChilds (IList<GameObject> gameObjects, float toAlpha, float duration) {
        foreach (GameObject go in gameObjects) {
            AnimationHelper.FadeCanvasObjectAndChilds(go, toAlpha, duration);
        }
    }

    /// <summary>
    /// Fires everything called name below go: DOTween animations whose id matches and whose
    /// isActive is set, Animator triggers with that name, and TriggerCustom components whose ID
    /// matches. A name that matches nothing does nothing.
    /// </summary>
    public static void StartAllAnimationsInChildren(this GameObject go, string name) {
        var anims = go.GetComponentsInChildren<DOTweenAnimation>();

        foreach (var anim in anims) {
            if (anim.id == name && anim.isActive) {
                // If the tween has not been built yet, it is restarted through the global API by
                // target and id; true includes its delay and -1 keeps that delay unchanged.
                if (anim.tween == null) {
                    DOTween.Restart(anim.gameObject, name, true, -1);
                    DOTween.Play(anim.gameObject, name);
                } else {
                    // An existing tween is rewound, delay included, and played forward, so it runs
                    // again even after it has finished.
                    anim.tween.Restart(true, -1);
                    anim.tween.PlayForward();
                }
            }
        }

        var animators = go.GetComponentsInChildren<Animator>();
        foreach (var animator in animators) {
            // Checking for the trigger first keeps SetTrigger off controllers that lack the
            // parameter.
            if (animator.HasParameterOfType (name, AnimatorControllerParameterType.Trigger)) {
                animator.SetTrigger (name);
            }
        }

        var triggers = go.GetComponentsInChildren<TriggerCustom>();
        foreach (var trigger in triggers) {
            if (trigger.ID == name) {
                trigger.TriggerCustomEvent ();
            }
        }
    }

    public static void StartAllAnimatorAnimationsInChildren(GameObject go, string name) {
        var animators = go.GetComponentsInChildren<Animator>();
        foreach (var animator in animators) {
            if (animator.HasParameterOfType (name, AnimatorControllerParameterType.Trigger)) {
                animator.SetTrigger (name);
            }
        }
    }

    /// <summary>
    /// Leaves playback mode and clears any pending set of the trigger, so it cannot fire on a later
    /// update.
    /// </summary>
    public static void StopAllAnimatorAnimationsInChildren(GameObject go, string name) {
        var animators = go.GetComponentsInChildren<Animator>();
        foreach (var animator in animators) {
            if (animator.HasParameterOfType (name, AnimatorControllerParameterType.Trigger)) {
                animator.StopPlayback ();
                animator.ResetTrigger (name);
            }
        }
    }

    /// <summary>
    /// Acts only on tweens that are playing. kill false with complete true jumps each one to its
    /// end and leaves it alive. kill true kills it, completing it first if complete is true. Both
    /// false does nothing.
    /// </summary>
    public static void StopDOTweenAnimationsInChildren (GameObject go, bool kill = true, bool complete = true) {
        var anims = go.GetComponentsInChildren<DOTweenAnimation>();
        foreach (var anim in anims) {
            if (anim.tween != null && anim.tween.IsPlaying()) {
                if (!kill && complete) anim.tween.Complete();
                if (kill) anim.tween.Kill(complete);
            }
        }
    }

    public static void KillDOTweenAnimationsInChildren (GameObject go, bool complete = true) {
        var anims = go.GetComponentsInChildren<DOTweenAnimation>();
        foreach (var anim in anims) {
            if (anim.tween != null && anim.tween.IsPlaying()) {
                // With complete true a playing tween is completed; with false it is killed where
                // it stands.
                if (complete) anim.tween.Complete(); else anim.tween.Kill(false);
            }
        }
    }

    public static void KillDOTweenAnimationsInChildren (GameObject go, string name) {
        var anims = go.GetComponentsInChildren<DOTweenAnimation>();
        foreach (var anim in anims) {
            if (anim.id == name && anim.tween != null && anim.tween.IsPlaying()) {
                anim.tween.Complete();
            }
        }

        var animators = go.GetComponentsInChildren<Animator>();
        foreach (var animator in animators) {
            // The trigger is cleared only when the current layer 0 state and the trigger have the
            // same name.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(name) && animator.HasParameterOfType (name, AnimatorControllerParameterType.Trigger)) {
                animator.ResetTrigger(name);
            }
        }
    }

    public static void KillDOTweenAnimationsInChildren (GameObject go, List<string> names) {
        var anims = go.GetComponentsInChildren<DOTweenAnimation>();
        foreach (var anim in anims) {
            // Matches the component's name, which is its GameObject's name, not the DOTween id;
            // animators are checked once for each listed name.
            if (names.Contains (anim.name) && anim.tween != null && anim.tween.IsPlaying()) {
                anim.tween.Complete();
            }
        }

        var animators = go.GetComponentsInChildren<Animator>();
        foreach (var animator in animators) {
            foreach (string name in names) {
                if (animator.GetCurrentAnimatorStateInfo(0).IsName(name) && animator.HasParameterOfType (name, AnimatorControllerParameterType.Trigger)) {
                    animator.ResetTrigger(name);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first match in GetComponentsInChildren order, starting with go itself, or null.
    /// </summary>
    public static DOTweenAnimation GetDOTweenAnimation (GameObject go, string id) {
        var anims = go.GetComponentsInChildren<DOTweenAnimation>();
        for (int i=0; i<anims.Length; i++) {
            if (anims[i].id == id) return anims[i];
        }
        return null;
    }

    /// <summary>
    /// Writes the shared settings and then rebuilds with CreateTween, which reads the component's
    /// fields, so the caller must set the end value before calling. isFrom is written only when
    /// given. Each call that passes onComplete adds one more listener and keeps the earlier ones.
    /// Always returns true.
    /// </summary>
    static bool UpdateAnimationBaseValues (
        DOTweenAnimation anim,
        float duration,
        Ease ease,
        bool? isFrom = null,
        UnityAction onComplete = null) {
        
        anim.duration = duration;
        anim.easeType = ease;
        if (isFrom != null) anim.isFrom = isFrom.Value;
        if (onComplete != null) {
            if (anim.onComplete == null) anim.onComplete = new UnityEngine.Events.UnityEvent();
            anim.onComplete.AddListener(onComplete);
            anim.hasOnComplete = true;
        }

        anim.CreateTween();

        return true;
    }

    public static bool UpdateAnimation (
        DOTweenAnimation anim,
        float endValue,
        float duration,
        Ease ease,
        bool? isFrom = null,
        UnityAction onComplete = null) {
        
        anim.tween = null;
        anim.endValueFloat = endValue;
        
        return UpdateAnimationBaseValues(anim, duration, ease, isFrom, onComplete);
    }

    public static bool UpdateAnimation (
        DOTweenAnimation anim,
        Vector3 endValue,
        float duration,
        Ease ease,
        bool? isFrom = null,
        UnityAction onComplete = null) {
        
        anim.tween = null;
        anim.endValueV3 = endValue;
        return UpdateAnimationBaseValues(anim, duration, ease, isFrom, onComplete);
    }

    public static bool UpdateAnimation(
        GameObject go, 
        string id, 
        float endValue, 
        float duration, 
        Ease ease,
        bool? isFrom = null,
        UnityAction onComplete = null) {

        var anim = GetDOTweenAnimation(go, id);
        if (anim == null) {
            // If no child has the id, a warning is logged and false is returned with nothing
            // changed.
            Logger.Warn ("Could not update "+id+" tween. Tween not found!");
            return false;
        }

        return UpdateAnimation(anim, endValue, duration, ease, isFrom, onComplete);
    }

    public static bool UpdateAnimation(
        GameObject go, 
        string id, 
        Vector3 endValue, 
        float duration, 
        Ease ease,
        bool? isFrom = null,
        UnityAction onComplete = null) {

        var anim = GetDOTweenAnimation(go, id);
        if (anim == null) {
            Logger.Warn ("Could not update "+id+" tween. Tween not found!");
            return false;
        }

        return UpdateAnimation(anim, endValue, duration, ease, isFrom, onComplete);
    }

    public static void StartAllParticleSystemsInChildren(GameObject go) {
        var particleSystems = go.GetComponentsInChildren<ParticleSystem>();
        for (int i=0; i<particleSystems.Length; i++) {
            // Play does not switch emission back on after StopAllParticleSystemsInChildren turned
            // it off, so it is enabled here. The module struct writes through to the system.
            particleSystems[i].Play();
            var em = particleSystems[i].emission;
            em.enabled = true;
        }
    }

    public static void StopAllParticleSystemsInChildren(GameObject go) {
        var particleSystems = go.GetComponentsInChildren<ParticleSystem>();
        for (int i=0; i<particleSystems.Length; i++) {
            // Stop lets live particles finish while the disabled emission stops new ones.
            particleSystems[i].Stop();
            var em = particleSystems[i].emission;
            em.enabled = false;
        }
    }

    public static void DoButtonFadeInAnimation (GameObject button, float duration, System.Action callback = null) {
        // Looks only on the button itself; without a ButtonAnimator nothing runs and callback is
        // never called.
        Jalbelio.Animations.ButtonAnimator ba = button.GetComponent<Jalbelio.Animations.ButtonAnimator>();
        if (ba != null) ba.FadeIn(duration, callback);
    }

    public static void DoButtonFadeOutAnimation (GameObject button, float duration, System.Action callback = null) {
        Jalbelio.Animations.ButtonAnimator ba = button.GetComponent<Jalbelio.Animations.ButtonAnimator>();
        if (ba != null) ba.FadeOut(duration, callback);
    }
}
