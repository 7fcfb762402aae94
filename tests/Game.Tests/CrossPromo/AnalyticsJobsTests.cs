using System;
using System.IO;
using GameServer;
using Jalbelio.Events;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.CrossPromo
{
    /// <summary>The game's analytics events, queued on the device and uploaded to the game-server stand-in.</summary>
    public class AnalyticsJobsTests
    {
        [Fact]
        public void AnalyticsEventsAreQueuedAndUploaded()
        {
            var server = ServerHost.Start();
            // The baseline makes the final check count only events uploaded after this boot,
            // whatever the server already held.
            int before = server.AnalyticsEventCount;
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "analytics-tests-" + Guid.NewGuid().ToString("N")));
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            EventBus.Instance.ClearAllEventListeners();
            Player.SceneSetup.Boot("cha1");

            Assert.True(Engine.RunUntil(() => server.AnalyticsEventCount > before, 60f));
        }
    }
}
