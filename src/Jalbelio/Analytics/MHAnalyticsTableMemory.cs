/*
 * Keeps analytics rows in memory in insertion order and hands out the oldest first. The last batch
 * is held aside until it is dropped or put back.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Analytics
{
    public class MHAnalyticsTableMemory : BelriLin, IMHAnalyticsStorage {
        
        protected List <MHAnalyticsSchema> storage = new List<MHAnalyticsSchema>(50);
        protected List <MHAnalyticsSchema> queue;
        
        public int InsertAll(List<MHAnalyticsSchema> items)
        {
            storage.AddRange(items);
            return items.Count;
        }

        /// <summary>
        /// Returns null when nothing is stored or wantedCount is zero or less. Each call replaces
        /// queue with the new batch, and queue is null until the first call, so Delete and Reset
        /// expect a GetEvents before them.
        /// </summary>
        public List<MHAnalyticsSchema> GetEvents(int wantedCount)
        {
            int storageCount = Mathf.Min(wantedCount, storage.Count);
            if (storageCount <= 0)
            {
                return null;
            }
                
            List<MHAnalyticsSchema> result = new List<MHAnalyticsSchema>(storage.GetRange(0, storageCount));
            storage.RemoveRange(0, storageCount);
            queue = new List<MHAnalyticsSchema>(result);
            return result;
        }

        public void DeleteQueuedEvents()
        {
            queue.Clear();
        }

        public void ResetQueuedEvents()
        {
            // Puts the batch back at the front, so it is handed out first again.
            storage.InsertRange(0, queue);
            queue.Clear();
        }
    }
}
