using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using GameServer;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.CHA1
{
    /// <summary>The nagging screen of CHA1 and Tower, from the server's nagging config.</summary>
    public class NaggingTests : IDisposable
    {
        /// <summary>The server keeps the newer version it was told of: the next test gets a fresh one.</summary>
        public void Dispose()
        {
            ServerHost.Stop();
        }

        [Theory]
        [InlineData("cha1")]
        [InlineData("tower")]
        public void TheNaggingScreenOpensTheStorePageWhenTheServerKnowsANewerVersion(string game)
        {
            ServerHost.Stop();
            var server = ServerHost.Start();
            // A client of a newer version asked the server first: this app is out of date.
            using (var client = new HttpClient()) client.GetAsync(server.Url + "/nagging/config.json?app_version=1.0.2").Result.Dispose();
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "nagging-tests-" + Guid.NewGuid().ToString("N")));
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot(game);

            Assert.True(Engine.RunUntil(() => Player.UiInspector.Describe().Any(row => row.Contains("/NaggingScreen(Clone)/Button")), 30f));
            var button = Player.UiInspector.Describe().First(row => row.Contains("/NaggingScreen(Clone)/Button")).Split(' ')[0];
            Player.UiInspector.Tap(Player.UiInspector.Find(button));
            Assert.Equal(ConfigManager.ConfigStore.GetFullStoreUrl(), Application.lastOpenedURL);
        }
    }
}
