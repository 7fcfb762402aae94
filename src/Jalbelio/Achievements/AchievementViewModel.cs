/*
 * Keeps an achievements page indicator and a recycled horizontal scroll snap in step. When the
 * AchievementManager arrives through the provider event, both views are set to startPage with the
 * manager's page count. From then on a page change in either view moves the other, and the
 * scroll's lerping status is passed to the indicator. OnDestroy removes these handlers.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Achievements {
    public class AchievementViewModel : LanmeLia {
        public HorizontalScrollSnapPagination pagesHandler;
        public UnityEngine.UI.Extensions.HorizontalScrollSnapRecycled scrollSnap;
        int startPage = 0;
        AchievementManager achievementManager;

        void Start () {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this, (e) => {
                achievementManager = e.instance;
                SetScrollData();
            });
        }

        void SetScrollData () {
            pagesHandler.InitPages(startPage, achievementManager.GetNumberOfPages());
            scrollSnap.SetScrollPosition(startPage, achievementManager.GetNumberOfPages());
            AddListeners();
        }

        void AddListeners () {
            scrollSnap.onPageChanged += ChangePageOnHandler;
            scrollSnap.scrollLerping += ScrollLerpingStatusChanged;
            pagesHandler.onPageChanged += ChangePageOnScroll;
        }
        void RemoveListeners () {
            scrollSnap.onPageChanged -= ChangePageOnHandler;
            scrollSnap.scrollLerping -= ScrollLerpingStatusChanged;
            pagesHandler.onPageChanged -= ChangePageOnScroll;
        }

        void ChangePageOnScroll (int page) {
            scrollSnap.ScrollToPositionFromPages(page, achievementManager.GetNumberOfPages());
        }
        void ChangePageOnHandler (int page) {
            pagesHandler.ChangePageTo(page);
        }
        void ScrollLerpingStatusChanged (bool lerpStatus) {
            pagesHandler.SetScrollLerpingStatus(lerpStatus);
        }

        public void OnDestroy () {
            // Removing handlers that were never added does nothing, so this is harmless if the
            // manager never arrived.
            RemoveListeners();
        }
    }
}
