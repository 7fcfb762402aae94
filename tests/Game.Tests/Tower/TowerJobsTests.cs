using System;
using System.IO;
using System.Linq;
using GameServer;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Tower
{
    /// <summary>
    /// The Tower game started by the player, against the game-server stand-in.
    /// </summary>
    public class TowerJobsTests
    {
        public TowerJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
        }

        private static void Boot(string game)
        {
            // The game's endless async work (the persistent connection) must not be awaited by
            // the test framework's context at the end of a test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot(game);
        }

        private static TowerFloorVM[] BuiltFloors()
        {
            return UnityEngine.Object.FindObjectsOfType<TowerFloorVM>().Where(f => f.blueprintLayout != null).ToArray();
        }

        [Fact]
        public void TheStartOpensTheTowerScreenWithFloorsBuiltFromTheBuildData()
        {
            Boot("tower");
            Assert.True(Engine.RunUntil(() => BuiltFloors().Length > 0, 20f));

            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/modal_slot/modal_base(Clone)/Content/TowerModal(Clone)/Tower"));
            TowerFloorVM floor = BuiltFloors().First();
            // The first floors of a new tower come from the unlocked collections only.
            Assert.Equal("ModernCollection", floor.blueprintCollection.Slug);
            string[] items = floor.GetComponentsInChildren<TowerItem>().Select(i => i.itemId).ToArray();
            Assert.Contains(items, i => i.StartsWith("modern_"));
            Assert.Contains(items, i => i.EndsWith("_ladder"));
            Assert.DoesNotContain(items, i => i.StartsWith("default_"));
        }
    }
}
