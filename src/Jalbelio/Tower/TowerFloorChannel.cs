/*
 * Tower floor event types. LockedItemsShown carries no data; raising it is the signal.
 */
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class TowerFloorChannel : GameEvent
    {
        public class LockedItemsShown : TowerFloorChannel
        {
            public LockedItemsShown() :base() { }
        }
    }
}
