// Replacement for the UI Extensions component HorizontalScrollSnap: the pages are the children of
// the scroll view's content, laid side by side one page width apart; a page change slides the
// content (DOTween) and reports to screenChangeStartedCallback and screenChangedCallback. Written
// from its callers in src/; only the members they use. The swipe handling and the ScrollRect
// lookup are in HorizontalScrollSnapUI.cs.
using System;
using DG.Tweening;

namespace UnityEngine.UI.Extensions
{
    public partial class HorizontalScrollSnap : MonoBehaviour
    {
        public int StartingScreen;
        public float transitionSpeed = 7.5f;
        public Action<int, int> screenChangeStartedCallback;
        public Action<int> screenChangedCallback;

        private RectTransform content;
        private Tween slide;

        public int CurrentPage { get; private set; }
        public int ChildObjects => content == null ? 0 : content.childCount;

        private void Start()
        {
            FindScrollContent(ref content);
            if (content == null && transform.childCount > 0) content = transform.GetChild(0) as RectTransform;
            CurrentPage = Mathf.Clamp(StartingScreen, 0, Math.Max(0, ChildObjects - 1));
            if (content != null) content.anchoredPosition = new Vector2(-PageWidth * CurrentPage, content.anchoredPosition.y);
        }
        partial void FindScrollContent(ref RectTransform found);

        private float PageWidth => transform is RectTransform rect ? rect.rect.width : 0f;

        public void NextScreen() => GoToScreen(CurrentPage + 1);
        public void PreviousScreen() => GoToScreen(CurrentPage - 1);

        public void GoToScreen(int screenIndex)
        {
            if (content == null || screenIndex < 0 || screenIndex >= ChildObjects || screenIndex == CurrentPage) return;
            int from = CurrentPage;
            CurrentPage = screenIndex;
            screenChangeStartedCallback?.Invoke(from, screenIndex);
            if (slide != null) slide.Kill();
            slide = content.DOAnchorPosX(-PageWidth * screenIndex, 1f / transitionSpeed)
                .OnComplete(() => screenChangedCallback?.Invoke(CurrentPage));
        }
    }
}
