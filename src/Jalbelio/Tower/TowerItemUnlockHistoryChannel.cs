/*
 * Defines the events of a tower item unlock history. Each nested class is one message type on this
 * channel: a floor with an item id or a container, a reset with no data, or a save request with a
 * CIL sync flag.
 */
using Jalbelio.Events;

namespace Jalbelio.Tower
{
    public class TowerItemUnlockHistoryChannel : GameEvent
    {

        public class AddItemToHistory : TowerItemUnlockHistoryChannel
        {
            public int floor;
            public Container container;
            public string itemId;
            /// <summary>
            /// Leaves container unset; only floor and itemId are filled.
            /// </summary>
            public AddItemToHistory(int floor, string itemId)
            {
                this.floor = floor;
                this.itemId = itemId;
            }
        }
        public class RemoveItemFromHistory : TowerItemUnlockHistoryChannel
        {
            public int floor;
            public Container container;

            public RemoveItemFromHistory(int floor, Container c)
            {
                this.floor = floor;
                this.container = c;
            }
        }

        public class ResetHistory : TowerItemUnlockHistoryChannel
        {
            public ResetHistory()
            {

            }
        }

        public class SaveItemUnlockHistory : TowerItemUnlockHistoryChannel
        {
            public bool syncWithCIL { get; private set; }

            public SaveItemUnlockHistory(bool syncWithCIL)
            {
                this.syncWithCIL = syncWithCIL;
            }
        }
    }
}
