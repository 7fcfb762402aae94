using System;
using System.IO;
using Jalbelio.Events;
using Jalbelio.Notifications;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Features
{
    /// <summary>Local notifications through the game's NotificationsManager, as the stand-in records them.</summary>
    public class NotificationsJobsTests
    {
        [Fact]
        public void NotificationsAreScheduledAndCancelled()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "notifications-tests-" + Guid.NewGuid().ToString("N"));
            string scheduled = Path.Combine(dataDir, "notifications.json");
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            EventBus.Instance.ClearAllEventListeners();
            Player.SceneSetup.Boot("cha1");

            // A new player who has not finished the tutorial is reminded of it.
            Assert.True(Engine.RunUntil(() => File.Exists(scheduled) && File.ReadAllText(scheduled).Contains("finish learning"), 10f));

            EventBus.Instance.Publish(new NotificationsChannel.ScheduleNotification(NotificationType.Tournament));
            Engine.Run(1f);
            int withCooldown = File.ReadAllText(scheduled).Split("\"Id\"").Length;
            EventBus.Instance.Publish(new NotificationsChannel.CancelNotification(NotificationType.Tournament));
            Engine.Run(1f);
            Assert.Equal(withCooldown - 1, File.ReadAllText(scheduled).Split("\"Id\"").Length);
            Assert.Contains("finish learning", File.ReadAllText(scheduled));
        }
    }
}
