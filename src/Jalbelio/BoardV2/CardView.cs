/*
 * Base view component for one card. It is bound to a Card model, shows a highlight, exposes the
 * animation container's RectTransform, and resets itself before returning to the object pool.
 * Subclasses supply Init, which Start calls once, plus card binding and redraw. Input comes from
 * the CardViewInput on the same object, which ReleaseObject re-enables.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;

namespace Jalbelio.BoardV2
{
    public abstract class CardView : LanmeLia, IPoolRelease
    {
        [System.NonSerialized, HideInInspector]
        public CardViewInput cardViewInput;
        [System.NonSerialized, HideInInspector]
        public Card myCard;
        public GameObject highlightContainer;
        public Transform animationContainer;
        protected RectTransform _rectTransform;

        public abstract void Init();
        public abstract void AttachCard(Card c);
        public abstract void UpdateUI();
        public abstract void ForceUIFace(Card.Face newFace);

        /// <summary>
        /// Fetches the RectTransform of animationContainer on first access and caches it, so
        /// animationContainer must be assigned by then.
        /// </summary>
        public RectTransform animationRectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = animationContainer.GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        private void Start()
        {
            Init();
        }

        /// <summary>
        /// Exact type check, so a subclass of PlayingCardView gives null.
        /// </summary>
        public PlayingCardView AsPlayingCardView
        {
            get
            {
                if (this.GetType() != typeof(PlayingCardView)) { return null; }
                return ((PlayingCardView)this);
            }
        }

        public LightCardView AsLightCardView
        {
            get
            {
                if (this.GetType() != typeof(LightCardView)) { return null; }
                return ((LightCardView)this);
            }
        }

        /// <summary>
        /// Returns true only when the highlight state actually changed, which lets callers tell a
        /// no-op from a switch.
        /// </summary>
        public bool SetHighlight(bool highlightEnabled)
        {
            if(highlightContainer.gameObject.activeSelf != highlightEnabled)
            {
                highlightContainer.gameObject.SetActive(highlightEnabled);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restores pool defaults before release: no card, no highlight, full alpha on the
        /// animation container's CanvasGroup, and input enabled. Both the CanvasGroup and a
        /// CardViewInput must exist, since neither lookup is null-checked.
        /// </summary>
        public virtual void ReleaseObject()
        {
            myCard = null;
            SetHighlight(false);

            CanvasGroup cg = animationContainer.GetComponent<CanvasGroup>();
            cg.alpha = 1f;

            CardViewInput cvi = GetComponent<CardViewInput>();
            cvi.inputEnabled = true;

            PoolManager.ReleaseObject(this.gameObject);
        }
    }
}
