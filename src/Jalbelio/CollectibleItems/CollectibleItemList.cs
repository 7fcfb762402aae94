/*
 * Keeps a serializable list of collectible items with one entry per ID, plus a dictionary that
 * caches lookups by ID. Adding an item whose ID already exists either does nothing or copies the
 * new data into the existing object through CopyData. GetItem checks the cache first, then scans
 * the list and caches what it finds. Queries by status always build a new list from a full scan.
 * Merge folds another list into this one using the same add-or-copy rule, with copying switched
 * off by its overwrite flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.CollectibleItems
{
    [System.Serializable]
    public class CollectibleItemList<T> where T : CollectibleItem
    {
        /// <summary>
        /// Only this list is marked for serialization; the cache is not.
        /// </summary>
        [SerializeField]
        private List<T> allItems;

        /// <summary>
        /// Filled by the add methods and by GetItem on a cache miss, so lookups still work when an
        /// item is in allItems but not yet cached.
        /// </summary>
        private Dictionary<string, T> itemCache;

        public CollectibleItemList()
        {
            allItems = new List<T>();
            itemCache = new Dictionary<string, T>();
        }

        public void AddItem(T item)
        {
            // A duplicate ID is ignored entirely: the existing object stays and the passed one is
            // neither stored nor copied.
            T foundItem = GetItem(item.itemId);
            if (foundItem == null)
            {
                allItems.Add(item);
                itemCache.Add(item.itemId, item);
            }
        }

        public void AddOrUpdateItem(T item)
        {
            T foundItem = GetItem(item.itemId);
            if (foundItem == null)
            {
                allItems.Add(item);
                itemCache.Add(item.itemId, item);
            }
            else
            {
                // The stored object keeps its identity, so references already held elsewhere see
                // the new data.
                foundItem.CopyData(item);
            }
        }

        public T GetItem(string itemId)
        {
            // Null or empty IDs return null without a lookup, so the add methods treat them as not
            // found.
            if (string.IsNullOrEmpty(itemId))
            {
                return null;
            }

            if (itemCache.ContainsKey(itemId))
            {
                return itemCache[itemId];
            }

            // Linear scan on a cache miss; the first item with a matching ID is cached and
            // returned.
            foreach (T item in allItems)
            {
                if (item.itemId == itemId)
                {
                    itemCache.Add(itemId, item);
                    return item;
                }
            }

            return null;
        }
        /// <summary>
        /// Each call returns a new list holding the items whose status is New or Unlocked.
        /// </summary>
        public List<T> GetAvailableItems()
        {
            List<T> availableItemsList = new List<T>();

            foreach (T item in allItems)
            {
                if (item.IsAvailable())
                {
                    availableItemsList.Add(item);
                }
            }

            return availableItemsList;
        }

        public List<T> GetItems(CollectibleItem.Status status)
        {
            List<T> itemsList = new List<T>();

            foreach (T item in allItems)
            {
                if (item.currentStatus == status)
                {
                    itemsList.Add(item);
                }
            }

            return itemsList;
        }

        public int Count
        {
            get
            {
                return allItems == null ? 0 : allItems.Count;
            }
        }

        /// <summary>
        /// Returns number of items with given status
        /// </summary>
        public int CountByItemStatus(CollectibleItem.Status status)
        {
            int count = 0;

            foreach (T item in allItems)
            {
                if (item.currentStatus == status)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Copies items into this list from the other list. Overwrite flag determines, whether existing entries in this list should be modified.
        /// </summary>
        public void Merge(CollectibleItemList<T> otherList, bool overwrite = true)
        {
            // Example: this list holds A, the other holds A and B. B is added by reference, and
            // A's data is copied from the other list only when overwrite is true.
            foreach (T newItem in otherList.allItems)
            {
                T originalItem = GetItem(newItem.itemId);
                if (originalItem == null)
                {
                    AddItem(newItem);
                }
                else
                {
                    if (overwrite)
                    {
                        originalItem.CopyData(newItem);
                    }
                }
            }
        }
    }
}
