/*
 * Declares the event that carries a page number when a horizontal scroll-snap page change starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalbelio.Events;

public class HorizontalScrollSnapChannel : GameEvent
{
    public class PageChangeStarted : HorizontalScrollSnapChannel
    {
        public int pageNumber;
        
        public PageChangeStarted(int pageNumber)
        {
            this.pageNumber = pageNumber;
        }
    }
}
