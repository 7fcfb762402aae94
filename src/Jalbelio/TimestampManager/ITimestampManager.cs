namespace Jalbelio.TimestampManager
{
    /// <summary>
    /// Source of the current server time, as unix seconds.
    /// </summary>
    public interface ITimestampManager
    {
        bool HasValidTimestamp();
        int GetServerTimestamp();
        int GetServerTimestampOffset();
    }
}
