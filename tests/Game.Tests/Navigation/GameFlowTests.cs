using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlraVex;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Navigation
{
    /// <summary>
    /// The CHA1 game as the player starts it: its starter, its screen flow and the scene's
    /// navigation roots. The Manager's log ("[NavMgr] Open/Close/Skip ...") shows the flow.
    /// </summary>
    public class GameFlowTests : IDisposable
    {
        private readonly List<string> log = new List<string>();
        private readonly Dictionary<string, MHScreen> opened = new Dictionary<string, MHScreen>();

        private void Boot(string game)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "flow-tests-" + Guid.NewGuid().ToString("N")));
            GameServer.ServerHost.Start();
            Application.logMessageReceived += AtLog;
            Player.SceneSetup.Boot(game);
            EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, e => opened[e.screen] = e.screen);
        }

        private void AtLog(string text, string stackTrace, LogType type)
        {
            if (text.StartsWith("[NavMgr] "))
            {
                log.Add(text.Substring("[NavMgr] ".Length));
            }
        }

        public void Dispose()
        {
            Application.logMessageReceived -= AtLog;
        }

        /// <summary>The screen opened last that is still open: the top of the stack.</summary>
        private MHScreen Top()
        {
            string name = log.Last(l => l.StartsWith("Open ") && !l.StartsWith("Open meta ")).Substring("Open ".Length);
            Assert.DoesNotContain("Close " + name, log.Skip(log.LastIndexOf("Open " + name)));
            return opened[name];
        }

        [Fact]
        public void Cha1_flow_expands_its_meta_screens_in_order_skips_invalid_screens_resumes_on_close_continues_and_resets()
        {
            Boot("cha1");
            Assert.True(Engine.RunUntil(() => log.Contains("Open SplashScreenLoaderScreen")));
            Assert.Equal(new[] { "Open ApplicationRoot", "Open meta ApplicationStartMetaScreen", "Open SplashScreenLoaderScreen" }, log);

            // Closing the top screen resumes the flow with the next screen of ApplicationStartMeta,
            // a meta screen whose own screens are tried in order; some say they are not valid.
            log.Clear();
            EventBus.Instance.Publish(new NavigationChannel.Close(new DrabeLia.SplashScreenLoaderScreen()));
            Assert.Equal(new[] { "Close SplashScreenLoaderScreen", "Open meta TournamentBeforeMetaScreen" }, log.Take(2));
            int firstOpen = log.FindIndex(l => l.StartsWith("Open ") && !l.StartsWith("Open meta "));
            Assert.True(firstOpen > 0);
            Assert.Contains(log.Take(firstOpen), l => l.StartsWith("Skip ") && l.EndsWith(" (not valid)"));

            // Continue puts a screen next in the current flow: it opens when the top screen closes.
            MHScreen top = Top();
            log.Clear();
            EventBus.Instance.Publish(new NavigationChannel.Continue(new DrabeLia.MagicShopMetaScreen()));
            EventBus.Instance.Publish(new NavigationChannel.Close(top));
            Assert.Equal(new[] { "Close " + (string)top, "Open meta MagicShopMetaScreen" }, log.Take(2));

            // ResetStack closes everything above the root, which starts its flow again (the splash
            // shows once per run).
            log.Clear();
            EventBus.Instance.Publish(new NavigationChannel.ResetStack());
            int restart = log.IndexOf("Open meta ApplicationStartMetaScreen");
            Assert.True(restart > 0);
            Assert.All(log.Take(restart), l => Assert.StartsWith("Close ", l));
            Assert.DoesNotContain("Close ApplicationRoot", log);
            Assert.Equal("Skip SplashScreenLoaderScreen (not valid)", log[restart + 1]);
        }

        [Fact]
        public void A_flow_modal_is_seen_and_closed_by_a_tap_and_the_back_key_reaches_the_top_modal_only()
        {
            Boot("cha1");
            Assert.True(Engine.RunUntil(() => log.Contains("Close SplashScreenLoaderScreen"), 60f));
            Engine.Run(1f);

            // The quit menu, which the back key opens from the main menu, over the flow's screens.
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.QuitMenuScreen(Manager.ScreenType.Modal)));
            string continuePath = "NavigationStarter/MHNavManager/CanvasModal/quit_menu/modal_base(Clone)/Content/QuitMenuModal(Clone)/Panel/ContinueButton";
            Assert.Contains(continuePath + " [button]", Player.UiInspector.Describe());
            Player.UiInspector.Tap(Player.UiInspector.Find(continuePath));
            Engine.Step();
            Assert.Equal("Close QuitMenuScreen", log.Last());

            // With the quit menu and the tournament's quit screen (a popup) open, the back key goes
            // to the quit screen alone.
            NodeTransitionsViewModel transitions = UnityEngine.Object.FindObjectOfType<NodeTransitionsViewModel>();
            var closes = new List<string>();
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.QuitMenuScreen(Manager.ScreenType.Modal)));
            transitions.GetTopNode().modal.myBus.AddListener<ModalChannel.AtModalTouchClose>(this, e => closes.Add("quit menu"));
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.QuitScreen(Manager.ScreenType.Popup)));
            Assert.IsType<QuitScreenNode>(transitions.GetTopNode());
            transitions.GetTopNode().modal.myBus.AddListener<ModalChannel.AtModalTouchClose>(this, e => closes.Add("quit screen " + e.isBackButton));
            Input.PressKey(KeyCode.Escape);
            Engine.Step();
            Engine.Step();

            Assert.Equal(new[] { "quit screen True" }, closes);
        }

        [Fact]
        public void Tower_start_finds_every_view_its_screens_preload()
        {
            var missing = new List<string>();
            Application.LogCallback atMissing = (text, stackTrace, type) => { if (text.Contains("ResourceLoader: missing resource")) missing.Add(text); };
            Application.logMessageReceived += atMissing;
            try
            {
                Boot("tower");
                Assert.True(Engine.RunUntil(() => log.Contains("Open TowerScreen"), 60f));
            }
            finally
            {
                Application.logMessageReceived -= atMissing;
            }
            Assert.Empty(missing);
        }
    }
}
