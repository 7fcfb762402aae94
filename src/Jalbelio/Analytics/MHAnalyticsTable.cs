/*
 * Keeps analytics rows in a database table named after MHAnalyticsSchema and hands them out in
 * batches. GetEvents flags the rows it returns as queued. DeleteQueuedEvents then removes them, or
 * ResetQueuedEvents makes them available again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Jalbelio.Analytics
{
	public class MHAnalyticsTable : DBTableBase, IMHAnalyticsStorage
    {
        public MHAnalyticsTable(DBHelper dbHelper) : base(dbHelper) { }

        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return typeof(MHAnalyticsSchema).Name;
        }
        
        public override void AtUpdate(int oldversion)
        {
        }
        
        public int InsertAll(List<MHAnalyticsSchema> items)
        {
            return dbHelper.InsertAll(items);
        }

        public List<MHAnalyticsSchema> GetEvents(int count)
        {
            List<MHAnalyticsSchema> items = null;
            try
            {
                // Reads up to count unqueued rows in Id order, then flags the same selection as
                // queued, limited to the number actually read, so later calls skip those rows.
                items = dbHelper.Query<MHAnalyticsSchema>("SELECT * FROM MHAnalyticsSchema WHERE IsQueued = 0 ORDER BY Id LIMIT ?", count);

                if (items != null && items.Count > 0)
                {
                    dbHelper.Execute("UPDATE MHAnalyticsSchema SET IsQueued = 1 WHERE Id IN " +
                                     "(SELECT Id FROM MHAnalyticsSchema WHERE IsQueued = 0 ORDER BY Id LIMIT ?)", items.Count);
                }
            }  
            catch (Exception e)
            {
                // A failure is logged rather than thrown, and the method returns whatever was
                // read, which is null if the query itself failed.
                Debug.LogError("Failed to get events! " + e.Message);
            }

            return items;
        }

        /// <summary>
        /// Removes every row flagged by earlier GetEvents calls, and errors here are logged, not
        /// thrown.
        /// </summary>
        public void DeleteQueuedEvents()
        {
            try
            {
                dbHelper.Execute("DELETE FROM MHAnalyticsSchema WHERE IsQueued = 1");
            }
            catch (Exception e)
            {
                Debug.LogError("Could not execute DeleteQueuedEvents " + e.Message);
            }
        }

        public void ResetQueuedEvents()
        {
            try
            {
                dbHelper.Execute("UPDATE MHAnalyticsSchema SET IsQueued = 0 WHERE IsQueued = 1");
            }
            catch (Exception e)
            {
                Debug.LogError("Could not execute ResetQueuedEvents " + e.Message);
            }
        }
    }
}
