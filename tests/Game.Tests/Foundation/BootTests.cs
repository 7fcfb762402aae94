/*
 * Boots the cha1 game against a freshly started local game server and steps the engine until the
 * module bundle reports that loading finished. Modules then expose their services as events, which
 * the tests read by adding listeners or by publishing a request that a handler fills in. The first
 * test checks which modules this build holds; the second breaks two modules and checks that
 * loading still completes and a later module still provides its service.
 */
using System;
using System.IO;
using System.Linq;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.TimestampManager;
using Jalbelio.ToastNotifications;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Foundation
{
    public class BootTests
    {
        [Fact]
        public void BootingCha1StartsTheBundlesModulesAndServesThem()
        {
            // Each test gets a new temporary data folder, so data written by an earlier run is
            // never read back.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N")));
            GameServer.ServerHost.Start();
            Player.SceneSetup.Boot("cha1");
            var finished = false;
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => finished = true);

            Assert.True(Engine.RunUntil(() => finished, 30f));

            // TimestampMHModule.AtStartApp provides the timestamp manager (a sticky event).
            ITimestampManager timestamps = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ITimestampManager>>(this, e => timestamps = e.instance);
            // The listener is added after loading ended, yet the value is already set: the
            // provider answers new listeners at once.
            Assert.NotNull(timestamps);

            var request = new MHModuleChannel.GetModuleManager();
            // The request object is filled in during Publish, so its ModuleManager can be read on
            // the next line.
            EventBus.Instance.Publish(request);
            Assert.IsType<TimestampMHModule>(request.ModuleManager.GetModuleFromBuild<TimestampMHModule>());
            Assert.Null(request.ModuleManager.GetModuleFromBuild<TowerScoreMHModule>());
        }

        [Fact]
        public void AModuleThatFailsToStartLeavesTheOthersToStartAndTheLoadToFinish()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N")));
            GameServer.ServerHost.Start();
            Player.SceneSetup.Boot("cha1");
            // A first-started module with a type it does not know, and a module whose manager view is missing.
            var modules = MHModuleBundle.GetBuildBundle().Modules;
            // These edits come after Boot but before the engine runs, so they only matter because
            // modules start later, inside RunUntil.
            modules.OfType<TimestampMHModule>().Single().manager_type.OverwriteValue("none");
            var toasts = modules.OfType<ToastNotificationsMHModule>().Single();
            toasts.managerFeatureSlug = "ToastNotifications";
            toasts.managerResourceSlug = "NoSuchManager";
            var finished = false;
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => finished = true);

            Assert.True(Engine.RunUntil(() => finished, 30f));

            // UserManagerMHModule starts after TimestampMHModule.
            UserManager users = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, e => users = e.instance);
            Assert.NotNull(users);
        }
    }
}
