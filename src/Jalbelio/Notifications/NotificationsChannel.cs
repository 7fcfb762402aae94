/*
 * Defines the notification events sent over the event bus. Each event is a nested class deriving
 * from NotificationsChannel, and listeners subscribe by the nested type. Constructors set the
 * payloads, exposed either as properties with private setters or, for the last three events, as
 * public fields.
 */
using Jalbelio.Events;

namespace Jalbelio.Notifications
{
public class NotificationsChannel : GameEvent
{
    /// <summary>
    /// Inherited by every nested event, so each one carries this name.
    /// </summary>
    public string channelName = "NotificationsChannel";

    public class ScheduleNotification : NotificationsChannel
    {
        public NotificationType notificationType { get; private set; }
        public int forcedNotificationDelay { get; private set; }

        /// <summary>
        /// Leaves forcedNotificationDelay at 0. LeaderboardNotificationsManager passes that delay
        /// through for Debug and LeaderboardReset.
        /// </summary>
        public ScheduleNotification(NotificationType type)
        {
            notificationType = type;
        }

        public ScheduleNotification(NotificationType type, int forcedNotificationDelay)
        {
            notificationType = type;
            this.forcedNotificationDelay = forcedNotificationDelay;
        }
    }

    public class CancelNotification : NotificationsChannel
    {
        public NotificationType notificationType { get; private set; }

        public CancelNotification(NotificationType type)
        {
            notificationType = type;
        }
    }

    public class NotificationCreated : NotificationsChannel
    {
        public string notificationTime { get; private set; }

        public NotificationCreated(string notificationTime)
        {
            this.notificationTime = notificationTime;
        }
    }

    public class RequestedNotificationsPermission : NotificationsChannel
    {
        public RequestedNotificationsPermission()
        {

        }
    }

    /// <summary>
    /// The tower manager publishes this after a resume that follows a permission request, carrying
    /// whether notifications are enabled at that moment.
    /// </summary>
    public class NotificationPermissionResponse : NotificationsChannel
    {
        public bool permissionGranted { get; private set; }

        public NotificationPermissionResponse(bool permissionGranted)
        {
            this.permissionGranted = permissionGranted;
        }
    }

    /// <summary>
    /// Published from first-time registration when notifications are already enabled. That
    /// registration is skipped while the register pref key is stored.
    /// </summary>
    public class NotificationPermissionGrantedAtRegister : NotificationsChannel
    {
        public NotificationPermissionGrantedAtRegister()
        {
        }
    }

    public class AppOpenedFromNotification : NotificationsChannel
    {
        public NotificationsProviderCallback notificationCallback;
        public AppOpenedFromNotification(NotificationsProviderCallback notificationCallback)
        {
            this.notificationCallback = notificationCallback;
        }
    }

    /// <summary>
    /// The leaderboard manager publishes this only for a notification id that was not already
    /// scheduled.
    /// </summary>
    public class OnlySetNotification : NotificationsChannel
    {
        public int notificationId;
        public OnlySetNotification(int notificationId)
        {
            this.notificationId = notificationId;
        }
    }

    /// <summary>
    /// The leaderboard manager publishes this on every leaderboard cancel, whether or not a
    /// notification was pending.
    /// </summary>
    public class OnlyCancelNotification : NotificationsChannel
    {
        public int notificationId;
        public OnlyCancelNotification(int notificationId)
        {
            this.notificationId = notificationId;
        }
    }

}
}
