using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;

namespace Jalbelio.Notifications
{
    public enum NotificationPermissionStatus
    {
        NotAsked,
        Granted,
        Denied
    }

    /// <summary>
    /// What the platform hands over when the app is opened from one of its notifications.
    /// </summary>
    public class NotificationsProviderCallback
    {
        public int notificationId;

        public NotificationsProviderCallback(int notificationId)
        {
            this.notificationId = notificationId;
        }
    }

    /// <summary>
    /// Ids of the local notifications. An id names one slot: scheduling it again replaces it.
    /// </summary>
    public static class NotificationsIDs
    {
        public const int COOLDOWN = 1;
        public const int DAILY_FREE = 2;
        public const int FTUE = 3;
        public const int LEADERBOARD_RESET = 4;
        public const int EVENT_START_MIGHY_MULTIPLIER = 10;
        public const int EVENT_END_MIGHY_MULTIPLIER = 11;
        public const int EVENT_START_SPECIAL_SALE = 12;
        public const int EVENT_END_SPECIAL_SALE = 13;

        /// <summary>
        /// Other bundles get a pair of ids from 1000 on, start even and end odd, taken from the
        /// bundle name so it stays the same across starts.
        /// </summary>
        public static int GetDashboardEventNotificationId(string functionalityBundle, bool start)
        {
            switch (functionalityBundle)
            {
                case DashboardEventsBundles.MIGHTY_MULTIPLIER:
                    return start ? EVENT_START_MIGHY_MULTIPLIER : EVENT_END_MIGHY_MULTIPLIER;
                case DashboardEventsBundles.SPECIAL_SALE:
                    return start ? EVENT_START_SPECIAL_SALE : EVENT_END_SPECIAL_SALE;
            }
            uint hash = 2166136261;
            foreach (char c in functionalityBundle ?? string.Empty)
            {
                hash = (hash ^ c) * 16777619;
            }
            return 1000 + (int)(hash % 100000) * 2 + (start ? 0 : 1);
        }
    }

    /// <summary>
    /// The game's side of the platform's local notifications (Simple Android Notifications).
    /// Android shows local notifications without asking, so a permission request is granted at
    /// once; the status is kept to tell whether it was asked. Android has no badge: its number is
    /// only kept.
    /// </summary>
    public class NotificationsProviderManager
    {
        private const string permissionStatusPPKey = "notificationsPermissionStatus";

        private static NotificationsProviderManager _instance;
        public static NotificationsProviderManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotificationsProviderManager();
                }
                return _instance;
            }
        }

        private int badgeNumber;

        public NotificationPermissionStatus GetNotificationPermissionStatus()
        {
            return (NotificationPermissionStatus)MHPlayerPrefs.GetPref(permissionStatusPPKey, (int)NotificationPermissionStatus.NotAsked);
        }

        public void RequestNotificationsPermission()
        {
            MHPlayerPrefs.SetPref(permissionStatusPPKey, (int)NotificationPermissionStatus.Granted);
        }

        public bool AreNotificationsEnabled()
        {
            return GetNotificationPermissionStatus() == NotificationPermissionStatus.Granted;
        }

        public void ScheduleLocalNotification(int id, string title, string body, int delaySeconds)
        {
            NotificationManager.Send(id, TimeSpan.FromSeconds(delaySeconds), title, body, NotificationIcon.Bell, NotificationExecuteMode.Inexact);
        }

        public void CancelLocalNotification(int id)
        {
            NotificationManager.Cancel(id);
        }

        public ICollection<int> GetScheduledNotifications()
        {
            return NotificationManager.Scheduled.Select(n => n.Id).ToList();
        }

        public void LogLocalNotifications()
        {
            foreach (ScheduledNotification notification in NotificationManager.Scheduled)
            {
                Logger.Info("Local notification #" + notification.Id + " at " + notification.FireTimeUtc.ToString("u") + ": " + notification.Title + " - " + notification.Message);
            }
        }

        public void SetNotificationsBadgeNumber(int number)
        {
            badgeNumber = number;
        }

        public void ResetNotificationsBadge()
        {
            badgeNumber = 0;
        }
    }
}
