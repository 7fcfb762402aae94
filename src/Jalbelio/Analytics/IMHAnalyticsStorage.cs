/*
 * Contract for analytics event storage: insert a batch and get an int back, read a given count of
 * events, and delete or reset queued events.
 */
using System.Collections.Generic;

namespace Jalbelio.Analytics
{
    public interface IMHAnalyticsStorage
    {
        int InsertAll(List<MHAnalyticsSchema> items);
        List<MHAnalyticsSchema> GetEvents(int count);
        void DeleteQueuedEvents();
        void ResetQueuedEvents();
    }
}
