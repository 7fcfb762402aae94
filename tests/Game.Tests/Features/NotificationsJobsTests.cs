using System;
using System.IO;
using System.Linq;
using AlraVex;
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
            // Listeners left by earlier boots in this process are dropped before booting.
            EventBus.Instance.ClearAllEventListeners();
            Player.SceneSetup.Boot("cha1");

            // A new player who has not finished the tutorial is reminded of it.
            Assert.True(Engine.RunUntil(() => File.Exists(scheduled) && File.ReadAllText(scheduled).Contains("finish learning"), 10f));

            EventBus.Instance.Publish(new NotificationsChannel.ScheduleNotification(NotificationType.Tournament));
            Engine.Run(1f);
            // Splitting on "Id" gives one more piece than there are Id entries. Only the
            // difference between the two counts is compared.
            int withCooldown = File.ReadAllText(scheduled).Split("\"Id\"").Length;
            EventBus.Instance.Publish(new NotificationsChannel.CancelNotification(NotificationType.Tournament));
            Engine.Run(1f);
            // There must be exactly one entry fewer after the cancel, and the tutorial reminder
            // must still be there.
            Assert.Equal(withCooldown - 1, File.ReadAllText(scheduled).Split("\"Id\"").Length);
            Assert.Contains("finish learning", File.ReadAllText(scheduled));
        }

        /// <summary>The active object whose path ends so, or null.</summary>
        private static UnityEngine.GameObject Find(string pathEnd)
        {
            // A described row begins with the object's path, which ends at the first space.
            var row = Player.UiInspector.Describe().FirstOrDefault(r => r.Split(' ')[0].EndsWith(pathEnd));
            return row == null ? null : Player.UiInspector.Find(row.Split(' ')[0]);
        }

        [Fact]
        public void ARoundStartSchedulesTheDailyFreeAndItsForfeitedTournamentTheLeaderboardReset()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            string dataDir = Path.Combine(Path.GetTempPath(), "notifications-tests-" + Guid.NewGuid().ToString("N"));
            string scheduled = Path.Combine(dataDir, "notifications.json");
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            GameServer.ServerHost.Stop();
            GameServer.ServerHost.Start();
            // A returning user: the main menu's play button starts a tournament round.
            UnityEngine.PlayerPrefs.Reload();
            // The pref is set between Reload and Save, before the boot, so the booted game reads
            // the finished tutorial.
            MHPlayerPrefs.SetPref("ftue_4_fin_main", 1);
            UnityEngine.PlayerPrefs.Save();
            Player.SceneSetup.Boot("cha1");
            Assert.True(Engine.RunUntil(() => Find("Panel/play") != null, 30f));
            Player.UiInspector.Tap(Find("Panel/play"));
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            Assert.True(Engine.RunUntil(() => File.Exists(scheduled) && File.ReadAllText(scheduled).Contains("free gift"), 30f));

            // Quitting forfeits the round, which ends the tournament; the ranks then hold the player.
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.Escape);
            Engine.Run(1f);
            // The quit button is looked up under the quit screen's own transform.
            Player.UiInspector.Tap(UnityEngine.Object.FindObjectOfType<QuitScreenViewModel>().transform.Find("RibbonBackground/QuitButton").gameObject);
            Assert.True(Engine.RunUntil(() => File.ReadAllText(scheduled).Contains("daily leaderboard is over"), 30f));
        }
    }
}
