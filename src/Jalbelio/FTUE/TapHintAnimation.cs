/*
 * Shows a pooled tap hint. Create spawns the prefab under a parent at a local position, attaches
 * an optional callback and starts the "Tap" animations in its children; when delay is non-zero,
 * the object stays inactive for that long first. OnAnimationFinished runs the callback and then
 * returns the object to the pool through ReleaseObject. The released flag makes a second release
 * do nothing until the next start clears it.
 */
using System;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.TelvoZo;

namespace Jalbelio.FTUE
{
    public class TapHintAnimation : LanmeLia, IPoolRelease
    {
        public Action callback;

        /// <summary>
        /// Seconds the hint stays inactive before animating. Create passes this value to
        /// StartAnimationWithDelay, and 0 starts the animation at once.
        /// </summary>
        public float delay = 2;

        /// <summary>
        /// Set on release and cleared when an animation starts, so an instance reused from the pool
        /// can be released again.
        /// </summary>
        private bool released;

        private Sequence delaySequence;

        public void OnAnimationFinished()
        {
            if (callback != null)
            {
                callback.Invoke();
            }

            ReleaseObject();
        }

        public void ReleaseObject()
        {
            if (released)
            {
                return;
            }

            released = true;
            // Clearing the callback keeps a reused instance from firing a listener left over from
            // its previous use.
            callback = null;
            StopAllCoroutines();
            // Killing the pending delay sequence keeps its callback from reactivating the object
            // after it is back in the pool.
            if (delaySequence != null)
            {
                delaySequence.Kill();
                delaySequence = null;
            }
            PoolManager.ReleaseObject(gameObject);
        }

        private void StartAnimationWithDelay(float delayInSeconds)
        {
            released = false;

            if (delayInSeconds != 0)
            {
                // The object stays inactive until the interval ends; the appended callback then
                // shows it and starts the animations.
                gameObject.SetActive(false);
                Sequence s = DOTween.Sequence();
                delaySequence = s;
                s.AppendInterval(delayInSeconds);
                s.AppendCallback(() =>
                {
                	gameObject.SetActive (true);
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, "Tap");
                });
            }
            else
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "Tap");
            }
        }

        public static TapHintAnimation Create(UnityEngine.Vector3 position, UnityEngine.Transform parent, Action callback = null)
        {
            UnityEngine.GameObject go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("TutorialModal", "TapHintAnimation", null));
            go.transform.SetParent(parent);
            GameObjectHelper.ResetLocalPositionScaleRotation(go);
            // The position is assigned after the reset, so the reset does not overwrite it.
            go.transform.localPosition = position;

            TapHintAnimation tapAnim = go.GetComponent<TapHintAnimation>();

            if (callback != null)
            {
                tapAnim.callback += callback;
            }
            tapAnim.StartAnimationWithDelay(tapAnim.delay);

            return tapAnim;
        }
    }
}
