/*
 * One stored analytics record: its payload text and a queued flag that the tables set to 0 or 1.
 */
namespace Jalbelio.Analytics
{
    public class MHAnalyticsSchema : DBSchemaBase
    {
        public string Data { get; set; }
        public int IsQueued { get; set; }
    }
}
