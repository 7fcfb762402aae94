/*
 * Event type for shuffle ID usage tracking errors. It carries a justTheStart flag given to its
 * constructor.
 */
namespace Jalbelio.ShuffleIDUsage
{
    public class ShuffleIDUsageChannel : Events.GameEvent
    {
        public class ShuffleIDUsageTrackingError : ShuffleIDUsageChannel
        {
            public bool justTheStart;

            public ShuffleIDUsageTrackingError(bool justTheStart)
            {
                this.justTheStart = justTheStart;
            }
        }
    }
}
