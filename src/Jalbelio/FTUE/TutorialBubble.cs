/*
 * Pooled tutorial speech bubble. Create spawns it stretched under a parent, sets its text, click
 * and hide behaviour and callbacks; Show then plays the in animations. The animation-finished
 * methods drive the rest: ShowAnimationFinished starts timers that enable clicking after
 * tapEnableDelay and, when autoHide is set, hide the bubble after autoCloseDelay.
 * HideAnimationFinished fires hideCallback and returns the bubble to the pool. Clicks are ignored
 * until canClick is set, and a click, Hide or release clears it again.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.TelvoZo;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalbelio.FTUE
{
    public class TutorialBubble : LanmeLia, IPoolRelease, IPointerClickHandler
    {
        public Text textComponent;

        public string inAnimationKey;
        public string outAnimationKey;

        /// <summary>
        /// Seconds after the in animation finishes before the bubble hides itself; this is used
        /// only when autoHide is set.
        /// </summary>
        public float autoCloseDelay = 7f;
        /// <summary>
        /// Seconds after the in animation finishes before clicks are accepted; with the default of
        /// 1, taps during the first second are ignored.
        /// </summary>
        public float tapEnableDelay = 1f;

        public bool closeOnClick;
        public bool autoHide;

        private bool canClick;

        private bool released;

        /// <summary>
        /// Holds every delay sequence started by ShowAnimationFinished, so ReleaseObject can kill
        /// them before a pending Hide or canClick change reaches the pooled object.
        /// </summary>
        private readonly List<Sequence> timers = new List<Sequence>();

        public event Action clickCallback;
        public event Action hideCallback;

        public void Show()
        {
            released = false;
            AnimationHelper.StartAllAnimationsInChildren(gameObject, inAnimationKey);
        }

        public void Hide()
        {
            // Clearing canClick first keeps a click during the out animation from firing
            // clickCallback.
            canClick = false;
            AnimationHelper.StartAllAnimationsInChildren(gameObject, outAnimationKey);
        }

        public void ShowAnimationFinished()
        {
            Sequence s = DOTween.Sequence();
            s.AppendInterval(tapEnableDelay);
            s.AppendCallback(() => canClick = true);

            s.Play();
            timers.Add(s);

            if (autoHide)
            {
                s = DOTween.Sequence();
                s.AppendInterval(autoCloseDelay);
                s.AppendCallback(() => Hide());
                s.Play();

                timers.Add(s);
            }
        }

        public void HideAnimationFinished()
        {
            if (hideCallback != null)
            {
                hideCallback.Invoke();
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
            textComponent.text = string.Empty;
            clickCallback = null;
            hideCallback = null;
            canClick = false;

            foreach (Sequence s in timers)
            {
                // Kill(false) stops the sequence without completing it, so its pending callback
                // never runs.
                s.Kill(false);
            }

            PoolManager.ReleaseObject(gameObject);
        }

        public void OnPointerClick(PointerEventData pointerEventData)
        {
            if (!canClick)
            {
                return;
            }

            // Cleared before the callback runs, so one tap fires at most one callback. Without
            // closeOnClick, clicks stay off until ShowAnimationFinished runs again.
            canClick = false;

            if (clickCallback != null)
            {
                clickCallback.Invoke();
            }

            if (closeOnClick)
            {
                Hide();
            }
        }

        public static TutorialBubble Create(string text, UnityEngine.Vector3 position, UnityEngine.Transform parent, bool closeAtClick = false,
                                             Action ckickCallback = null, bool autoHide = true, Action hideCallback = null)
        {
            UnityEngine.GameObject go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("TutorialModal", "TutorialBubble", null));
            go.transform.SetParent(parent);
            go.transform.localPosition = position;
            GameObjectHelper.SetStretched(go);

            TutorialBubble tutorialBubble = go.GetComponent<TutorialBubble>();
            // The text argument goes through Language.Get before it is displayed.
            tutorialBubble.textComponent.text = Language.Get(text);
            tutorialBubble.closeOnClick = closeAtClick;
            tutorialBubble.autoHide = autoHide;

            if (ckickCallback != null)
            {
                tutorialBubble.clickCallback += ckickCallback;
            }
            if (hideCallback != null)
            {
                tutorialBubble.hideCallback += hideCallback;
            }

            // Create does not call Show, so the caller starts the in animation.
            return tutorialBubble;
        }
    }
}
