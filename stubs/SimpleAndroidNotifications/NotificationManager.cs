// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications; its two
// enums are in src/Assets/SimpleAndroidNotifications). The device's notification service is not
// rebuilt: local notifications are recorded with their fire time in "notifications.json" in the
// data folder, as the device keeps them across starts, and logged, so a run can list what is
// scheduled (NotificationManager.Scheduled). Nothing is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class ScheduledNotification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime FireTimeUtc { get; set; }
        public NotificationIcon Icon { get; set; }
        public NotificationExecuteMode ExecuteMode { get; set; }
    }

    public static class NotificationManager
    {
        private const string FileName = "notifications.json";

        /// <summary>The notifications still waiting to fire, soonest first.</summary>
        public static List<ScheduledNotification> Scheduled
        {
            get
            {
                return Load().Where(n => n.FireTimeUtc > DateTime.UtcNow).OrderBy(n => n.FireTimeUtc).ToList();
            }
        }

        /// <summary>Schedules a notification under the id; an earlier one with the same id is replaced.</summary>
        public static void Send(int id, TimeSpan delay, string title, string message, NotificationIcon icon = NotificationIcon.Bell, NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact)
        {
            List<ScheduledNotification> all = Scheduled.Where(n => n.Id != id).ToList();
            var notification = new ScheduledNotification
            {
                Id = id, Title = title, Message = message, FireTimeUtc = DateTime.UtcNow + delay, Icon = icon, ExecuteMode = executeMode
            };
            all.Add(notification);
            Save(all);
            Debug.Log("[Notifications stand-in] scheduled #" + id + " at " + notification.FireTimeUtc.ToString("u") + ": " + title + " - " + message);
        }

        public static void Cancel(int id)
        {
            List<ScheduledNotification> all = Scheduled;
            if (all.RemoveAll(n => n.Id == id) > 0)
            {
                Debug.Log("[Notifications stand-in] cancelled #" + id);
            }
            Save(all);
        }

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, FileName);
        }

        private static List<ScheduledNotification> Load()
        {
            if (!File.Exists(FilePath())) return new List<ScheduledNotification>();
            return JsonSerializer.Deserialize<List<ScheduledNotification>>(File.ReadAllText(FilePath())) ?? new List<ScheduledNotification>();
        }

        private static void Save(List<ScheduledNotification> all)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath(), JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
