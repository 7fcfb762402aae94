/*
 * Draws a pooled shadow rectangle behind a card: Show places it at the given bounds and tweens it
 * larger, LateUpdate moves it to the target's position every frame, and Hide or ReleaseObject
 * stops the tween and returns it to the pool.
 */
namespace AlraVex
{
    using DG.Tweening;
    using Jalbelio.Base;
    using UnityEngine;

    public class CardShadow : LanmeLia, IPoolRelease
    {
        public RectTransform rectTransform;
        Transform target;
        float targetSize = 1.3f;
        float animationDuration = 0.5f;

        float cardHeight = 201f;

        private void Start()
        {
            base.Start();
        }

        public void Show(Bounds bounds, Transform target)
        {
            this.target = target;
            transform.position = bounds.center;
            rectTransform.sizeDelta = 2 * bounds.extents;
            // Width scales fully, but height scales only one card's 201 units: extents (50, 150)
            // give a size of (100, 300) and a tween target of (130, 360.3).
            Vector2 newSize = new Vector2(rectTransform.sizeDelta.x * targetSize, rectTransform.sizeDelta.y - cardHeight + (cardHeight * targetSize));
            rectTransform.DOSizeDelta(newSize, animationDuration);
        }

        public void Hide()
        {
            target = null;
            rectTransform.localScale = Vector3.one;
            ReleaseObject();
        }

        public void ReleaseObject()
        {
            rectTransform.DOKill();
            PoolManager.ReleaseObject(gameObject);
        }

        private void LateUpdate()
        {
            if (target == null)
            {
                return;
            }

            transform.position = target.position;
        }
    }
}
