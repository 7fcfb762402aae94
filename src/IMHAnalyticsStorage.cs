/*
 * Contract for analytics row storage, met by a database table and by an in-memory list.
 */
using System.Collections.Generic;
using Jalbelio.Analytics;

public interface IMHAnalyticsStorage
{
    int InsertAll(List<MHAnalyticsSchema> items);
    List<MHAnalyticsSchema> GetEvents(int count);
    void DeleteQueuedEvents();
    void ResetQueuedEvents();
}
