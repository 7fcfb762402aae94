/*
 * Declares pile events: a bare signal to refresh the pile view, and a generic one carrying a card
 * list and a return pile.
 */
using Jalbelio.Events;

namespace Jalbelio.Events
{
    public class PilesChannel : GameEvent
    {
        public string channelName = "PilesChannel";

        #region Events

        public class UpdatePileView : PilesChannel
        {
        }

        public class CardsAdditionFailed<T1, T2> : PilesChannel
        {
            public T1 cardsList;
            public T2 toReturnPile;
        }
        #endregion
    }
}
