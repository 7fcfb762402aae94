// Replacement for the UI Extensions component HorizontalScrollSnap, its parts that use the UI
// types: the content comes from the ScrollRect, and a swipe of more than a tenth of the page
// width goes to the next or previous page. Written from its callers in src/.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public partial class HorizontalScrollSnap : IEndDragHandler
    {
        partial void FindScrollContent(ref RectTransform found)
        {
            var scrollRect = GetComponent<ScrollRect>();
            if (scrollRect != null) found = scrollRect.content;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            float swipe = eventData.position.x - eventData.pressPosition.x;
            if (Mathf.Abs(swipe) < PageWidth / 10f) return;
            if (swipe < 0) NextScreen(); else PreviousScreen();
        }
    }
}
