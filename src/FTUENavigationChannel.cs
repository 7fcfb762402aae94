/*
 * Defines FTUE events for the event bus. One marks the start of a page change and carries the from
 * and to page indices. Two others carry the slide type of a slide that opened or closed. The last
 * two nested types derive from GameChannel instead of this channel and hold only a function name.
 */
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

public class FTUENavigationChannel : GameEvent {

    /// <summary>
    /// Every nested event that derives from this class inherits this name.
    /// </summary>
    public string channelName = "FTUENavigationChannel";

    public class FTUEPageChangeStarted : FTUENavigationChannel
    {
        /// <summary>
        /// Filled from the scroll-snap start callback in FTUESimpleVM with screen indices.
        /// </summary>
        public int fromPageId;
        public int toPageId;
        public FTUEPageChangeStarted(int fromPageId, int toPageId)
        {
            this.fromPageId = fromPageId;
            this.toPageId = toPageId;
        }
    }

    public class FTUESlideOpened : FTUENavigationChannel
    {
        public FTUESlideType slideType;
        public FTUESlideOpened(FTUESlideType slideType)
        {
            this.slideType = slideType;
        }
    }

    public class FTUESlideClosed : FTUENavigationChannel
    {
        public FTUESlideType slideType;
        public FTUESlideClosed(FTUESlideType slideType)
        {
            this.slideType = slideType;
        }
    }

    public class FtueOverGameOpened : GameChannel
    {
        public string functionName = "FtueOverGameOpened";
    }

    public class FtueOverGameFinished : GameChannel
    {
        public string functionName = "FtueOverGameFinished";
    }
}
