/*
 * Keeps a recycled horizontal scroll snap and its pagination control in step across the stats
 * pages. On Start it waits for a MyStatsManager through the sticky async provider event. It then
 * sizes both controls from the manager's page count and wires each control's change events to
 * update the other. OnDestroy unhooks these handlers.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Jalbelio.MyStats
{
    public class MyStatsViewModel : LanmeLia
    {
        public HorizontalScrollSnapPagination pagesHandler;
        public HorizontalScrollSnapRecycled scrollSnap;

        /// <summary>
        /// Both controls start on page 0, and nothing in this class changes it.
        /// </summary>
        private int startPage = 0;
        private MyStatsManager myStatsManager = null;

        private void Start()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MyStatsManager>>
                (this, (e) =>
                {
                    myStatsManager = e.instance;
                    SetScrollData();
                });
        }
        
        private void SetScrollData()
        {
            // Runs only from the provider callback, so myStatsManager is set before its page count
            // is read.
            pagesHandler.InitPages(startPage, myStatsManager.GetNumberOfPages() );
            scrollSnap.SetScrollPosition(startPage, myStatsManager.GetNumberOfPages());
            AddListeners();
        }

        private void AddListeners()
        {
            scrollSnap.onPageChanged += ChangePageOnHandler;
            scrollSnap.scrollLerping += ScrollLerpingStatusChanged;
        
            pagesHandler.onPageChanged           += ChangePageOnScroll;
        }

        private void RemoveListeners()
        {
            scrollSnap.onPageChanged -= ChangePageOnHandler;
            scrollSnap.scrollLerping -= ScrollLerpingStatusChanged;
        
            pagesHandler.onPageChanged -= ChangePageOnScroll;
        }
    
        private void ChangePageOnHandler(int page)
        {
            pagesHandler.ChangePageTo(page, false, false, true);
        }

        private void ScrollLerpingStatusChanged(bool lerpStatus)
        {
            pagesHandler.SetScrollLerpingStatus(lerpStatus);
        }

        /// <summary>
        /// Runs on the pagination control's page change and scrolls the snap to the same page,
        /// passing the manager's page count.
        /// </summary>
        private void ChangePageOnScroll(int page)
        {
            scrollSnap.ScrollToPositionFromPages(page, myStatsManager.GetNumberOfPages());
        }

        public void OnDestroy()
        {
            RemoveListeners();
        }
    }
}
