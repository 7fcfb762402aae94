/*
 * Horizontal paging scroll view that snaps to whole cells and reuses a fixed set of page cells
 * across a longer run of pages. Awake waits 0.2 s, sizes every grid cell to the canvas and jumps
 * to startingIndex. OnEndDrag turns a drag into a snap of one cell, and LateUpdate moves the
 * content toward the target over time while raycasts are blocked. After a snap, WaitForLerp waits
 * for the move to end, then moves a cell from one end to the other, refills it with the next or
 * previous page and shifts cellIndex so the view does not jump.
 */
using System;
using System.Collections;
using DG.Tweening;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;


namespace UnityEngine.UI.Extensions
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ScrollRect))]
    public class HorizontalScrollSnapRecycled : UIBehaviour, IDragHandler, IEndDragHandler
    {
        public delegate void EventHandlerPageChanged(int page);

        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private GridLayoutGroup gridLayoutGroup;

        [SerializeField]
        public int startingIndex;

        [SerializeField]
        public bool wrapAround;

        /// <summary>
        /// Number of cell slots the page layout uses. SetScrollPosition lowers it to the page count
        /// when there are fewer pages and sets lessPagesThanMax.
        /// </summary>
        [SerializeField]
        public int maxNumberOfPages = 5;

        /// <summary>
        /// Lerp duration in milliseconds. LerpToElement computes t as elapsed time divided by this
        /// value, so at the default of 200, a point 100 ms in gives t 0.5, halfway to the target.
        /// </summary>
        [SerializeField]
        public float lerpTimeMilliSeconds = 200f;

        /// <summary>
        /// Percent of a cell width the content must be dragged off its resting point for a release
        /// to snap to a neighbour. With the default 5 and a 1080-wide cell, that is more than 54
        /// units.
        /// </summary>
        [SerializeField]
        public float triggerPercent = 5f;

        /// <summary>
        /// Drag speed, in units per millisecond, above which OnDrag marks a page change regardless
        /// of drag distance.
        /// </summary>
        [Range(0f, 10f)]
        public float triggerAcceleration = 1f;

        public OnLerpCompleteEvent onLerpComplete;

        public event EventHandlerPageChanged onPageChanged;

        public delegate void EventHandlerLerping(bool isLerping);

        public event EventHandlerLerping scrollLerping;

        public OnReleaseEvent onRelease;

        /// <summary>
        /// Moves together with cellIndex but is not changed by WrapElementAround; CurrentIndex
        /// reads it modulo the cell count.
        /// </summary>
        private int actualIndex;

        /// <summary>
        /// Child position of the current cell in content. The resting x of content is -cellSize.x *
        /// cellIndex.
        /// </summary>
        private int cellIndex;

        private ScrollRect scrollRect;

        private CanvasGroup canvasGroup;

        private RectTransform content;

        private Vector2 cellSize;

        private bool indexChangeTriggered;

        private bool isLerping;

        private DateTime lerpStartedAt;

        private Vector2 releasedPosition;

        private Vector2 targetPosition;

        private LayoutElement[] elements;

        /// <summary>
        /// Backward recycling happens only while the reached cell's page number is above this
        /// value.
        /// </summary>
        private int firstPageValue = 1;

        private bool lessPagesThanMax;

        /// <summary>
        /// Total page count stored by SetScrollData; forward recycling and the near-the-end case of
        /// SetScrollPosition compare against it.
        /// </summary>
        private int lastPageValue;

        protected override void Awake()
        {
            base.Awake();

            actualIndex = startingIndex;
            cellIndex = startingIndex;

            onLerpComplete = new OnLerpCompleteEvent();
            onRelease = new OnReleaseEvent();

            scrollRect = GetComponent<ScrollRect>();
            canvasGroup = GetComponent<CanvasGroup>();
            content = scrollRect.content;
            elements = content.GetComponentsInChildren<LayoutElement>();

            // The layout is deferred by a 0.2 s interval, so the canvas rect is read then rather
            // than during Awake.
            Sequence wait = DOTween.Sequence();
            wait.AppendInterval(0.2f);
            wait.AppendCallback(() =>
            {
                // The canvas size, cut to whole units, becomes the cell size, so each cell fills
                // the canvas; a width of 1080.6 gives 1080-wide cells.
                float width = (int)canvas.GetComponent<RectTransform>().rect.width;
                float height = (int)canvas.GetComponent<RectTransform>().rect.height;
                gridLayoutGroup.cellSize = new Vector2(width, height);
                cellSize = gridLayoutGroup.cellSize;
                content.anchoredPosition = new Vector2(-cellSize.x * cellIndex, content.anchoredPosition.y);

                int cellCount = LayoutElementCount();
                // Content width becomes cell width times cell count, for example 5 x 1080 = 5400.
                SetContentSize(cellCount);
                 
                // MoveToIndex jumps without lerping. A startingIndex at or beyond the cell count
                // keeps the position set just above.
                if (startingIndex < cellCount)
                {
                    MoveToIndex(startingIndex);
                }
            });
            wait.Play();
        }

        private void LateUpdate()
        {
            if (isLerping)
            {
                // Mathf.Lerp clamps t at 1, so the content reaches the target once
                // lerpTimeMilliSeconds has passed. LateUpdate then ends the lerp, restores
                // raycasts, fires onLerpComplete and removes WrapElementAround, so wrapping runs
                // at most once per snap.
                LerpToElement();

                if (ShouldStopLerping())
                {
                    SetLerpingStatus(false);
                    canvasGroup.blocksRaycasts = true;

                    onLerpComplete.Invoke();
                    onLerpComplete.RemoveListener(WrapElementAround);
                }
            }
        }

        private void SetLerpingStatus(bool lerping)
        {
            isLerping = lerping;
            if (scrollLerping != null)
            {
                scrollLerping(isLerping);
            }
        }

        // Needed so position management can be done
        private void SetScrollData(int numberOfPages)
        {
            lastPageValue = numberOfPages;
        }

        // Method used just when buttons are pressed to control scroll position
        public void ScrollToPositionFromPages(int currentPageHandlerNumber, int numberOfPages)
        {

            // Guards the elements lookup below; an out-of-range cellIndex makes the call do
            // nothing.
            if (cellIndex < 0 || cellIndex >= elements.Length)
                return;

            SetScrollData(numberOfPages);

            int currentElementPageValue = elements[cellIndex].GetComponent<global::HorizontalScrollSnapPage>().pageNumber;

            // We check if we have to move forwards or backwards
            if (currentPageHandlerNumber - currentElementPageValue == 1)
            {
                int newCellIndex = cellIndex + 1;

                // We scroll in the desired direction
                SnapToIndex(newCellIndex);

                // SnapToIndex has already set isLerping, so the coroutine waits for this move
                // instead of passing at once.
                StartCoroutine(WaitForLerp(newCellIndex));
            }
            else if (currentPageHandlerNumber - currentElementPageValue == -1)
            {
                int newCellIndex = cellIndex - 1;

                // We scroll in the desired direction
                SnapToIndex(newCellIndex);

                StartCoroutine(WaitForLerp(newCellIndex));
            }
            else
            {
                // If the selected position is far ahead or far behind, we directly set 
                // the scroll so the item is in the correct place
                SetScrollPosition(currentPageHandlerNumber, numberOfPages);
            }
        }

        // Should be called only if the content has more pages than the maximum specified
        // Management of the positions of all items whenever a buttons is pushed
        public void SetScrollPosition(int currentPosition, int numberOfPages)
        {
            SetScrollData(numberOfPages);

            if (numberOfPages < maxNumberOfPages)
            {
                lessPagesThanMax = true;
                maxNumberOfPages = numberOfPages;
            }

            // If the page is near the first one
            if (currentPosition >= 0 && currentPosition <= (maxNumberOfPages - 2))
            {
                for (int i = 0; i < maxNumberOfPages; i++)
                {
                    SetSlide(i, i);
                }

                ForceMoveToIndex(currentPosition);
            }
            // If the current page is close to the last one
            else if ((currentPosition + 1) >= (lastPageValue - 2) && (currentPosition + 1) <= lastPageValue)
            {
                int index = 0;

                // We set the elements in the opposite direction
                for (int i = 0; i < maxNumberOfPages; i++)
                {
                    int newPositionKey = lastPageValue - i;
                    SetSlide(maxNumberOfPages - i - 1, newPositionKey - 1);   // (0-based index)

                    if (newPositionKey == (currentPosition + 1))
                    {
                        index = (maxNumberOfPages - i - 1);
                    }
                }

                ForceMoveToIndex(index);
            }
            // If the page is somewhere in the middle (we center it if it has neighbours)
            else if (currentPosition > (maxNumberOfPages - 2))
            {
                // With 5 slots this is 2. The five calls fill slots 0 to 4 with pages
                // currentPosition-2 to currentPosition+2, and the view jumps to slot 2.
                int numToCenter = maxNumberOfPages / 2;       // Integer division, buffer going to the left of the centered one

                // We set the pages (-2, -1, 0 (center), 1, 2)
                SetSlide(numToCenter - 2, currentPosition - 2);
                SetSlide(numToCenter - 1, currentPosition - 1);
                SetSlide(numToCenter, currentPosition);
                SetSlide(numToCenter + 1, currentPosition + 1);
                SetSlide(numToCenter + 2, currentPosition + 2);

                ForceMoveToIndex(numToCenter);
            }
        }

        // Allows you to move to a specific index without lerping
        private void ForceMoveToIndex(int index)
        {
            startingIndex = index;
            actualIndex = startingIndex;
            // All three indexes are set first, so MoveToIndex adds a difference of zero;
            // actualIndex is reset here rather than advanced.
            cellIndex = startingIndex;

            MoveToIndex(startingIndex);
        }

        // scrollPosition: actual element, positionKey: which key we want to set (which page)
        private void SetSlide(int scrollPosition, int positionKey)
        {
            // scrollPosition must be a valid index into elements. The slot's page component is
            // cleared and then initialised with the page key.
            global::HorizontalScrollSnapPage gridSlide = elements[scrollPosition].gameObject.GetComponent<global::HorizontalScrollSnapPage>();
            gridSlide.Clear(positionKey);
            gridSlide.Init(positionKey);
        }

        public int LayoutElementCount()
        {
            int count = 0;

            // Counts only direct children of content that carry a LayoutElement.
            foreach (Transform child in content.transform)
            {
                if (child.GetComponent<LayoutElement>() != null)
                {
                    count++;
                }
            }

            return count;
        }

        public int CurrentIndex
        {
            get
            {
                int cellCount = LayoutElementCount();
                // C# % keeps the sign of actualIndex, so negatives are shifted up; with 5 cells,
                // -1 % 5 = -1, which returns 4.
                int index = (actualIndex % cellCount);
                return index >= 0 ? index : (cellCount + index);
            }
        }

        public void OnDrag(PointerEventData data)
        {
            float horizontalDelta = data.delta.x;
            float fixedDeltaTimeToMiliseconds = Time.deltaTime * 1000;
            // Speed is |delta.x| over the frame time in ms; 30 units in a 16 ms frame gives 1.875,
            // above the default threshold of 1. A zero frame time gives infinity, which is
            // ignored.
            float normalizedHorizontalVelocity = Mathf.Abs(horizontalDelta / fixedDeltaTimeToMiliseconds);

            if (normalizedHorizontalVelocity > triggerAcceleration && normalizedHorizontalVelocity != Mathf.Infinity)
            {
                indexChangeTriggered = true;
            }
        }

        public void OnEndDrag(PointerEventData data)
        {
            if (IndexShouldChangeFromDrag(data))
            {
                // If trigger change object, set a new index
                int direction = data.pressPosition.x - data.position.x > 0 ? 1 : -1;
                int newCellIndex = cellIndex + direction;

                if (newCellIndex >= elements.Length)
                    newCellIndex = elements.Length - 1;

                if (newCellIndex < 0)
                    newCellIndex = 0;

                // If instacing object in less pages than max allowed, move it
                if (newCellIndex > (maxNumberOfPages - 1) && lessPagesThanMax)
                {
                    StartLerping();
                    return;
                }

                // We scroll in the desired direction
                SnapToIndex(newCellIndex);

                NotifyThePageChanged(newCellIndex);

                StartCoroutine(WaitForLerp(newCellIndex));
            }
            else
            {
                // The drag was too short or too slow, so cellIndex stays the same and the content
                // lerps back to its resting point.
                StartLerping();
            }
        }

        private void NotifyThePageChanged(int newCellIndex)
        {
            if (onPageChanged != null && newCellIndex >= 0 && newCellIndex < elements.Length)
            {
                global::HorizontalScrollSnapPage elem = elements[newCellIndex].GetComponent<global::HorizontalScrollSnapPage>();
                if (elem != null)
                {
                    // Page numbers are reported one higher than pageNumber, so a cell with
                    // pageNumber 0 reports page 1. The EventBus publish also happens only when
                    // onPageChanged has a subscriber.
                    int pageNumber = elem.pageNumber + 1;
                    onPageChanged(pageNumber);
                    EventBus.Instance.Publish(new global::HorizontalScrollSnapChannel.PageChangeStarted(pageNumber));
                }
            }
        }

        private IEnumerator WaitForLerp(int newCellIndex)
        {
            // Recycling waits for the lerp to end, because moving siblings shifts every cell by
            // one position.
            yield return new WaitUntil(() => isLerping == false);
            RecycleCellsBasedOnScrollDirection(newCellIndex);
        }

        private void RecycleCellsBasedOnScrollDirection(int newCellIndex)
        {
            int cellCount = LayoutElementCount();

            // Index 0 and indexes out of range recycle nothing. With 5 cells, indexes 3 and 4
            // count as forward (above 5/2 = 2) and index 1 as backward; index 2 does nothing.
            if (newCellIndex > 0 && newCellIndex < cellCount)
            {
                int slidePageNumber = elements[newCellIndex].gameObject.GetComponent<global::HorizontalScrollSnapPage>().pageNumber;

                // If we are moving forwards
                if (newCellIndex > (cellCount / 2))
                {
                    // If it isn't the last page
                    if (slidePageNumber < (lastPageValue - 2))
                    {
                        int newPageNum = elements[cellCount - 1].GetComponent<global::HorizontalScrollSnapPage>().pageNumber;

                        // We move the first one to the last position
                        elements[0].transform.SetAsLastSibling();
                        // Sibling order changed, so elements is read again before the moved cell,
                        // now last, is refilled with the page after the old last page.
                        elements = content.GetComponentsInChildren<LayoutElement>();
                        elements[cellCount - 1].gameObject.GetComponent<global::HorizontalScrollSnapPage>().Clear(newPageNum + 1);
                        elements[cellCount - 1].gameObject.GetComponent<global::HorizontalScrollSnapPage>().FillWithDataIfNotLoaded(newPageNum + 1);

                        // Every child shifted left by one, so stepping back one cell without a
                        // lerp keeps the same page on screen.
                        ForceMoveToIndex(newCellIndex - 1);
                    }

                    return;
                }

                // If we are moving backwards
                if (newCellIndex < (cellCount / 2))
                {
                    // If it isn't the first page
                    if (slidePageNumber > firstPageValue)
                    {
                        int newPageNum = elements[0].GetComponent<global::HorizontalScrollSnapPage>().pageNumber;

                        // We move the last one to the first position
                        elements[cellCount - 1].transform.SetAsFirstSibling();
                        elements = content.GetComponentsInChildren<LayoutElement>();
                        elements[0].gameObject.GetComponent<global::HorizontalScrollSnapPage>().Clear(newPageNum - 1);
                        elements[0].gameObject.GetComponent<global::HorizontalScrollSnapPage>().FillWithDataIfNotLoaded(newPageNum - 1);

                        // Every child shifted right by one, so stepping forward one cell keeps the
                        // same page on screen after the first cell is refilled with the previous
                        // page.
                        ForceMoveToIndex(newCellIndex + 1);
                    }

                    return;
                }
            }
        }


        private void SnapToNext()
        {
            SnapToIndex(cellIndex + 1);
        }

        private void SnapToPrev()
        {
            SnapToIndex(cellIndex - 1);
        }

        private void SnapToIndex(int newCellIndex)
        {
            int maxIndex = CalculateMaxIndex();

            // With wrapAround and at least one cell beyond the visible ones, any index is accepted
            // and WrapElementAround is queued for the end of the lerp. Otherwise an index out of
            // range leaves cellIndex unchanged, so the lerp returns to the current cell. onRelease
            // fires either way.
            if (wrapAround && maxIndex > 0)
            {
                actualIndex += newCellIndex - cellIndex;
                cellIndex = newCellIndex;
                onLerpComplete.AddListener(WrapElementAround);
            }
            else if (newCellIndex >= 0 && newCellIndex <= maxIndex)
            {
                actualIndex += newCellIndex - cellIndex;
                cellIndex = newCellIndex;
            }
            onRelease.Invoke(cellIndex);

            StartLerping();
        }

        private void MoveToIndex(int newCellIndex)
        {
            int maxIndex = CalculateMaxIndex();
            if (newCellIndex >= 0 && newCellIndex <= maxIndex)
            {
                actualIndex += newCellIndex - cellIndex;
                cellIndex = newCellIndex;
            }

            onRelease.Invoke(cellIndex);

            // Sets the position at once, with no lerp.
            content.anchoredPosition = CalculateTargetPoisition(cellIndex);
        }

        private void StartLerping()
        {
            releasedPosition = content.anchoredPosition;
            targetPosition = CalculateTargetPoisition(cellIndex);
            lerpStartedAt = DateTime.Now;

            // Raycasts stay blocked until LateUpdate sees the lerp end, so input cannot start
            // another snap mid-move.
            canvasGroup.blocksRaycasts = false;
            SetLerpingStatus(true);
        }

        private int CalculateMaxIndex()
        {
            // Visible count is floor(sizeDelta.x / cell width). If sizeDelta.x equals one cell
            // width, 5 cells give a max index of 4.
            int elementsVisibleInScrollRect = Mathf.FloorToInt(scrollRect.GetComponent<RectTransform>().sizeDelta.x / cellSize.x);
            return LayoutElementCount() - elementsVisibleInScrollRect;
        }

        private bool IndexShouldChangeFromDrag(PointerEventData data)
        {
            // A fast-drag flag from OnDrag is used once and then cleared.
            if (indexChangeTriggered)
            {
                indexChangeTriggered = false;
                return true;
            }

            // At rest, content x is -cellIndex * cellSize.x, so diff is zero. With a 1080 cell,
            // cellIndex 2 and x -2200, diff is -40, about 3.7 percent, which is below the default
            // 5, so the index does not change.
            float diff = scrollRect.content.anchoredPosition.x + (cellIndex * cellSize.x);
            float diffPercent = Mathf.Abs(diff / cellSize.x);
            float percent = diffPercent * 100;
            return percent > triggerPercent;
        }

        private void LerpToElement()
        {
            // Timing uses the wall clock through DateTime.Now, so Time.timeScale does not affect
            // the speed.
            double delta = (DateTime.Now - lerpStartedAt).TotalMilliseconds;
            double t = delta / lerpTimeMilliSeconds;
            float lerpedXPos = Mathf.Lerp(releasedPosition.x, targetPosition.x, (float)t);
            content.anchoredPosition = new Vector2(lerpedXPos, content.anchoredPosition.y);
        }

        private void WrapElementAround()
        {
            // At or before cell 0, the last cell moves to the front; cellIndex and the content
            // then shift by one cell, so the same cell stays in view. At or past the max index,
            // the first cell moves to the end, shifting the other way.
            if (cellIndex <= 0)
            {
                elements[elements.Length - 1].transform.SetAsFirstSibling();
                elements = content.GetComponentsInChildren<LayoutElement>();
                cellIndex++;
                content.anchoredPosition = new Vector2(content.anchoredPosition.x - cellSize.x, content.anchoredPosition.y);
            }
            else if (cellIndex >= CalculateMaxIndex())
            {
                LayoutElement firstChild = content.GetComponentInChildren<LayoutElement>();
                firstChild.transform.SetAsLastSibling();
                elements = content.GetComponentsInChildren<LayoutElement>();
                cellIndex--;
                content.anchoredPosition = new Vector2(content.anchoredPosition.x + cellSize.x, content.anchoredPosition.y);
            }
        }

        private void SetContentSize(int elementCount)
        {
            content.sizeDelta = new Vector2(cellSize.x * elementCount, content.rect.height);
        }

        private Vector2 CalculateTargetPoisition(int index)
        {
            return new Vector2(-cellSize.x * index, content.anchoredPosition.y);
        }

        private bool ShouldStopLerping()
        {
            // The lerp counts as finished within 0.001 units of the target x.
            return (Mathf.Abs(content.anchoredPosition.x - targetPosition.x) < 0.001);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // A pause ends any drag in progress so the content settles on a cell. The new
                // event has both positions at zero, so if a change was triggered, the direction
                // comes out as -1.
                OnEndDrag(new PointerEventData(EventSystem.current));
            }
        }

        public class OnLerpCompleteEvent : UnityEvent { }

        public class OnReleaseEvent : UnityEvent<int> { }
    }
}
