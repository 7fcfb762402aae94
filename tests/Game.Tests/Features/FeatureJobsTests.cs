using System;
using System.IO;
using GameServer;
using Jalbelio.Achievements;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.ToastNotifications;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Features
{
    /// <summary>
    /// Achievements, toasts, alert icons, settings, tutorial and debug menu, each as the Tower
    /// player starts them.
    /// </summary>
    public class FeatureJobsTests
    {
        private readonly ITestOutputHelper output;

        public FeatureJobsTests(ITestOutputHelper output)
        {
            this.output = output;
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "feature-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
        }

        private T Boot<T>(string game) where T : class
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot(game);
            T provided = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<T>>(this, e => provided = e.instance);
            Assert.True(Engine.RunUntil(() => provided != null && GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            return provided;
        }

        private void Dump()
        {
            foreach (var row in Player.UiInspector.Describe()) output.WriteLine(row);
        }

        private static int Magic()
        {
            int magic = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>((quantity, timestamp) => magic = quantity));
            return magic;
        }

        private static AlraVex.Player User()
        {
            AlraVex.Player user = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(new object(), e => user = e.instance.userPlayer);
            return user;
        }

        [Fact]
        public void A_round_played_unlocks_its_achievement_whose_toast_shows_and_pays_its_reward()
        {
            AchievementManager achievements = Boot<AchievementManager>("tower");
            int magic = Magic();
            Achievement firstRound = achievements.GetAchievements().Find(a => a.id == "rounds_played_1");
            Assert.Equal(AchievementStatus.LockedNotSeen, firstRound.status);

            GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardChannel.UserFinishedGame(User(), false, true));
            Assert.True(Engine.RunUntil(() => Magic() == magic + 1, 10f));

            Assert.Equal(AchievementStatus.New, firstRound.status);
            Assert.Equal(AchievementStatus.LockedNotSeen, achievements.GetAchievements().Find(a => a.id == "rounds_played_10").status);
            Assert.Equal("Rounds played: 1.\nNew collection item unlocked!",
                Player.UiInspector.Find("MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/Toasts/ToastNotification(Clone)/Background/Text").GetComponent<UnityEngine.UI.Text>().text);
        }
    }
}
