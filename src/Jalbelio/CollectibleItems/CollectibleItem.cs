/*
 * Defines a collectible item whose status can only move forward through Unavailable, Locked, New
 * and Unlocked, plus the Unix timestamp of its first unlock. The currentStatus setter ignores any
 * value that is not greater than the current one. Unlock, SetViewed and any outside assignment
 * therefore never move an item backwards. Subclasses supply CopyData, which the item list uses to
 * update existing entries. CollectibleItemChannel supplies event types carrying an item or its ID
 * for unlocking and viewing.
 */
using Jalbelio.Base;
using System;
using UnityEngine;

namespace Jalbelio.CollectibleItems
{
    [Serializable]
    public abstract class CollectibleItem
    {
        /// <summary>
        /// The declaration order matters: the setter compares the underlying values 0 to 3, so
        /// reordering these changes which transitions are allowed.
        /// </summary>
        public enum Status
        {
            Unavailable,
            Locked,
            New,
            Unlocked
        }

        public string itemId;

        [SerializeField] private Status _currentStatus;
        /// <summary>
        /// Unix timestamp, stamped by Unlock on the first status change to New or passed in by the
        /// second constructor.
        /// </summary>
        public int dateUnlocked;

        public CollectibleItem(string itemId, Status currentStatus = Status.Unavailable)
        {
            this.itemId = itemId;
            // Goes through the forward-only setter. The field starts at Unavailable, so any given
            // status is applied, and Unavailable leaves it as is.
            this.currentStatus = currentStatus;
        }

        public CollectibleItem(string itemId, int unlockTimestamp, Status currentStatus = Status.Unavailable)
        {
            this.itemId = itemId;
            this.currentStatus = currentStatus;
            this.dateUnlocked = unlockTimestamp;
        }

        public Status currentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                // Example: Locked set to New is applied, while Unlocked set to New is ignored.
                // Setting the same value is ignored as well.
                if (value > _currentStatus)
                {
                    _currentStatus = value;
                }
            }
        }

        /// <summary>
        /// Unlocks the item. Sets its status to "New"
        /// </summary>
        /// <returns>True, if currentStatus is changed, false if no changes are triggered</returns>
        public bool Unlock()
        {
            Status prevStatus = currentStatus;
            currentStatus = Status.New;
            // The setter refuses to move from New or Unlocked to New, so unlocking an already
            // unlocked item returns false and keeps its original timestamp.
            if (currentStatus != prevStatus)
            { 
                dateUnlocked = DateTimeUtil.GetUnixTimestamp();
                return true;
            }
            return false;
        }

        public void SetViewed()
        {
            // Moves straight to Unlocked from any earlier status, even Unavailable, skipping New
            // without setting dateUnlocked.
            currentStatus = Status.Unlocked;
        }

        public bool IsLocked()
        {
            return currentStatus == Status.Locked;
        }

        public bool IsUnlocked()
        {
            return currentStatus == Status.Unlocked;
        }

        public bool IsUnavailable()
        {
            return currentStatus == Status.Unavailable;
        }

        public bool IsAvailable()
        {
            return currentStatus == Status.New || currentStatus == Status.Unlocked;
        }

        public bool IsNew()
        {
            return currentStatus == Status.New;
        }

        public abstract void CopyData(CollectibleItem copyFrom);
    }

    /// <summary>
    /// Events carry the item ID and, when built from an item, the item itself.
    /// </summary>
    public class CollectibleItemChannel : Jalbelio.Events.GameEvent
    {
        public abstract class GenericEvent : CollectibleItemChannel
        {
            public string itemId;
            public CollectibleItem item;

            /// <summary>
            /// Built from an ID only, so item stays null and handlers must not rely on it.
            /// </summary>
            public GenericEvent(string itemId)
            {
                this.itemId = itemId;
            }

            /// <summary>
            /// Reads item.itemId, so item must not be null here.
            /// </summary>
            public GenericEvent(CollectibleItem item)
            {
                this.item = item;
                this.itemId = item.itemId;
            }
        }

        public class ItemUnlocked : GenericEvent
        {
            public ItemUnlocked(string itemId) : base(itemId)
            {
            }

            public ItemUnlocked(CollectibleItem item) : base(item)
            {
            }
        }

        public class ItemViewed : GenericEvent
        {
            public ItemViewed(string itemId) : base(itemId)
            {
            }

            public ItemViewed(CollectibleItem item) : base(item)
            {
            }
        }
    }
}
