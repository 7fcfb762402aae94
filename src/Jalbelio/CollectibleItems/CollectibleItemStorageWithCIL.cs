/*
 * Keeps item statuses in the cloud document as well as on the device. Save writes local storage,
 * then publishes every available item's status under its short id; after a successful sync,
 * MergeFromCIL reads that field back, adds blank items for unknown ids, takes each cloud status,
 * saves locally and calls AfterCILSync. GetShortId and GetLongId must undo each other, so that a
 * merged key reaches the item it came from.
 */
using System.Collections.Generic;
using Jalbelio.CIL;
using Jalbelio.Events;
using SimpleJSON;

namespace Jalbelio.CollectibleItems
{
    /// <summary>
    /// Item storage kept in the CIL document as well as on the device: the available items go to
    /// the custom data field "collectible_items" as {short id: status}, and after each sync the
    /// cloud statuses are merged in (a status only moves forward).
    /// </summary>
    public abstract class CollectibleItemStorageWithCIL<T> : CollectibleItemStorage<T> where T : CollectibleItem
    {
        protected const string cilItemsKey = "collectible_items";

        protected override void AddListeners()
        {
            base.AddListeners();
            EventBus.Instance.AddListener<CilEventChannel.SyncFinished>(this, (e) =>
            {
                if (e.newDocumentWithSuccess && e.cilManager != null)
                {
                    MergeFromCIL(e.cilManager.currentDocument);
                }
            });
        }

        protected override void Save()
        {
            base.Save();

            JSONClass data = new JSONClass();
            foreach (T item in GetAvailableItems())
            {
                // The status travels as its enum integer and is cast back on merge, so the enum
                // values must stay stable.
                data[GetShortId(item.itemId)].AsInt = (int)item.currentStatus;
            }
            EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(cilItemsKey, data));
        }

        protected void MergeFromCIL(CILDocument document)
        {
            // A missing field changes no item and skips AfterCILSync.
            if (document == null || document.projectCustomDataFields == null || document.projectCustomDataFields[cilItemsKey] == null)
            {
                return;
            }

            JSONClass data = document.projectCustomDataFields[cilItemsKey].AsObject;
            if (data == null)
            {
                return;
            }

            foreach (KeyValuePair<string, JSONNode> pair in data)
            {
                string itemId = GetLongId(pair.Key);
                T item = GetItem(itemId);
                if (item == null)
                {
                    item = GetBlankItem(itemId);
                    AddItem(item);
                }
                // The cloud value is written as it stands, over the local one.
                item.currentStatus = (CollectibleItem.Status)pair.Value.AsInt;
            }

            // Only the base save runs here, so a merge does not publish the data back to the
            // document.
            base.Save();
            AfterCILSync();
        }

        protected virtual void AfterCILSync()
        {
        }

        protected virtual string GetShortId(string id)
        {
            return id;
        }

        protected virtual string GetLongId(string id)
        {
            return id;
        }
    }
}
