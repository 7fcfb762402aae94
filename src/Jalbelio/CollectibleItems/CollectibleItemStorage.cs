/*
 * Keeps collectible items of type T in memory and saves them to file storage under one fixed key.
 * The constructor creates the storage, then calls LoadItems, then AddListeners. LoadItems builds
 * defaults through LoadDefault and merges any saved list over them with overwrite on. Both are
 * virtual hooks, along with Save. Queries and status changes forward to the item list. The Mark
 * helpers create a blank item through GetBlankItem when the ID is unknown. None of the shown
 * mutators write to storage; Save must be called for changes to persist.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Framework.IO;
using UnityEngine;

namespace Jalbelio.CollectibleItems
{
    public partial class CollectibleItemStorage<T> : BelriLin where T : CollectibleItem
    {
        /// <summary>
        /// Null until LoadDefault runs.
        /// </summary>
        CollectibleItemList<T> itemList;

        FileStorage storage;

        private class FileStorage : Jalbelio.Framework.IO.FileStorage<CollectibleItemList<T>>
        {
            /// <summary>
            /// The same key string is used for every T.
            /// </summary>
            private const string itemStoragePPKey = "itemStoragePPKey";

            protected override string GetKey()
            {
                return itemStoragePPKey;
            }
        }

        /// <summary>
        /// These virtual calls run subclass overrides before the subclass constructor body has run,
        /// so overrides must not rely on state that body sets up.
        /// </summary>
        public CollectibleItemStorage()
        {
            storage = new FileStorage();
            LoadItems();
            AddListeners();
        }

        protected virtual void LoadItems()
        {
            // Defaults come first so saved data copies over matching defaults, and saved items
            // missing from the defaults are added.
            LoadDefault();
            CollectibleItemList<T> loadedList = storage.LoadFile();
            if (loadedList != null)
            {
                itemList.Merge(loadedList);
            }
        }

        protected virtual void Save()
        {
            storage.SaveFile(itemList);
        }

        protected virtual void AddListeners()
        {
        }

        /// <summary>
        /// Only creates an empty list when none exists; subclass overrides can fill in default
        /// items.
        /// </summary>
        protected virtual void LoadDefault()
        {
            if (itemList == null)
            {
                itemList = new CollectibleItemList<T>();
            }
        }

        protected void LogItemCount()
        {
            Debug.Log("ItemCount : disabled items = " + itemList.CountByItemStatus(CollectibleItem.Status.Unavailable));
            Debug.Log("ItemCount : locked items = " + itemList.CountByItemStatus(CollectibleItem.Status.Locked));
            Debug.Log("ItemCount : new items = " + itemList.CountByItemStatus(CollectibleItem.Status.New));
            Debug.Log("ItemCount : unlocked items = " + itemList.CountByItemStatus(CollectibleItem.Status.Unlocked));
        }

        public void AddItem(T item)
        {
            itemList.AddItem(item);
        }

        public void AddOrUpdateItem(T item)
        {
            itemList.AddOrUpdateItem(item);
        }

        public List<T> GetAvailableItems()
        {
            return itemList.GetAvailableItems();
        }

        public List<T> GetItems(CollectibleItem.Status status)
        {
            return itemList.GetItems(status);
        }

        public T GetItem(string itemId)
        {
            return itemList.GetItem(itemId);
        }

        /// <summary>
        /// Unknown IDs return false. Known items return whatever Unlock reports.
        /// </summary>
        public bool UnlockItem(string itemId)
        {
            var item = GetItem(itemId);
            if (item == null)
            {
                return false;
            }

            return item.Unlock();
        }

        /// <summary>
        /// An unknown ID counts as locked and unavailable here, but as neither unlocked nor
        /// available below.
        /// </summary>
        public bool IsLocked(string itemId)
        {
            var item = GetItem(itemId);
            if (item == null)
            {
                return true;
            }

            return item.IsLocked();
        }

        public bool IsUnavailable(string itemId)
        {
            var item = GetItem(itemId);
            if (item == null)
            {
                return true;
            }

            return item.IsUnavailable();
        }

        public bool IsUnlocked(string itemId)
        {
            var item = GetItem(itemId);
            if (item == null)
            {
                return false;
            }

            return item.IsUnlocked();
        }

        public bool IsAvailable(string itemId)
        {
            var item = GetItem(itemId);
            if (item == null)
            {
                return false;
            }

            return item.IsAvailable();
        }

        /// <summary>
        /// An unknown ID makes this a no-op, through the null check in the overload below.
        /// </summary>
        public void SetItemViewed(string itemId)
        {
            T item = GetItem(itemId);
            SetItemViewed(item);
        }

        public void SetItemViewed(T item)
        {
            if (item == null)
            {
                return;
            }

            item.SetViewed();
        }

        protected void MarkItemAsNew(T item)
        {
            if (item == null)
            {
                return;
            }

            // The setter is forward-only, so this has no effect on an Unlocked item. Unlike
            // Unlock, it never sets dateUnlocked.
            item.currentStatus = CollectibleItem.Status.New;
        }

        protected void MarkItemAsNew(string itemId)
        {
            T item = GetItem(itemId);
            if (item != null)
            {
                MarkItemAsNew(item);
            }
            else
            {
                // GetBlankItem builds the placeholder for this ID, which is stored before its
                // status is raised.
                T newItem = GetBlankItem(itemId);
                AddItem(newItem);
                MarkItemAsNew(newItem);
            }
        }

        protected void MarkItemAsUnlocked(T item)
        {
            if (item == null)
            {
                return;
            }

            // Reaches Unlocked from any earlier status without setting dateUnlocked.
            item.currentStatus = CollectibleItem.Status.Unlocked;
        }

        protected void MarkItemAsUnlocked(string itemId)
        {
            T item = GetItem(itemId);
            if (item != null)
            {
                MarkItemAsUnlocked(item);
            }
            else
            {
                T newItem = GetBlankItem(itemId);
                AddItem(newItem);
                MarkItemAsUnlocked(newItem);
            }
        }
    }
}
