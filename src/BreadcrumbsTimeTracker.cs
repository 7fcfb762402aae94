/*
 * Measures the time between tracked user actions. The singleton stores a start timestamp when it
 * is first created. Each Track call publishes a log event with the action, the label and the
 * milliseconds since the previous Track (or since creation), then restarts the timer.
 */
using Jalbelio.Base;
using Jalbelio.Events;

public class BreadcrumbsChannel : GameEvent
{
    public class LogEvent : BreadcrumbsChannel
    {
        public string action;
        public string label;
        public long timeSinceLastEvent;
    }
}

public class BreadcrumbsTimeTracker : BelriLin
{
    static long elapsedTime;
    static bool isEnabled = true;

    private static BreadcrumbsTimeTracker _instance;

    public static BreadcrumbsTimeTracker Instance {
        get
        {
            if(_instance == null)
            {
                _instance = new BreadcrumbsTimeTracker();
                elapsedTime = DateTimeUtil.GetUnixTimestampMillis();
            }
            return _instance;
        }
    }

    public void Track(string actionName, string labelName)
    {
        if (isEnabled)
        {
            // Example: the tracker is created at 1000 ms and Track runs at 4500 ms, so the event
            // carries 3500.
            var timePassed = DateTimeUtil.GetUnixTimestampMillis() - elapsedTime;
            EventBus.Instance.Publish(new BreadcrumbsChannel.LogEvent
            {
                action = actionName,
                label = labelName,
                timeSinceLastEvent = timePassed
            });
            elapsedTime = DateTimeUtil.GetUnixTimestampMillis();
        }
    }

}
