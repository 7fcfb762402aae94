/*
 * Plays game features the way a player reaches them. The constructor gives each test a fresh data
 * directory and server. Boot starts a scene, Tower by default, captures a manager through its
 * sticky provider request and waits for a started round. Helpers read the Magic and Reshuffle
 * counts through currency callbacks, open and close the settings, follow the CHA1 tutorial by
 * scanning the UI description, and tap debug-menu entries by label. Several tests boot twice in
 * one test to check that a choice or a stored state survives the restart: the language, a merged
 * cloud unlock, the tutorial step.
 */
using System;
using System.IO;
using GameServer;
using Jalbelio.Achievements;
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Features
{
    /// <summary>
    /// Achievements, toasts, My Stats, settings, language, tutorial and debug menu,
    /// each as the player starts them (Tower; the tutorial in CHA1).
    /// </summary>
    public class FeatureJobsTests
    {
        public FeatureJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "feature-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the device id is the machine's, so another test's saved player would
            // come back through the cloud save.
            ServerHost.Stop();
            ServerHost.Start();
        }

        /// <summary>
        /// A test may call this more than once. Each call adds a new listener and waits up to 30
        /// seconds for the provided instance and a started round.
        /// </summary>
        private T Boot<T>(string game = "tower") where T : class
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot(game);
            T provided = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<T>>(this, e => provided = e.instance);
            // gameStarted is read only after Instance is known to be non-null.
            Assert.True(Engine.RunUntil(() => provided != null && GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // The round's start (its transition) plays out before the test acts on the board.
            Engine.Run(1f);
            return provided;
        }

        private static int Magic()
        {
            int magic = -1;
            // The amount comes back through the callback. The value stays -1 if no currency
            // listener answers.
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>((quantity, timestamp) => magic = quantity));
            return magic;
        }

        private static int Reshuffles()
        {
            int reshuffles = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Reshuffle>((quantity, timestamp) => reshuffles = quantity));
            return reshuffles;
        }

        private static AlraVex.Player User()
        {
            AlraVex.Player user = null;
            // A new owner object is used on each call, and the sticky request sets user before the
            // method returns it.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(new object(), e => user = e.instance.userPlayer);
            return user;
        }

        [Fact]
        public void Magic_used_on_the_board_unlocks_its_achievement_whose_toast_pays_a_reshuffle_and_whose_page_shows_it()
        {
            AchievementManager achievements = Boot<AchievementManager>("tower");
            int reshuffles = Reshuffles();
            // The achievement is found by its id. In a fresh data directory it starts as locked
            // and not seen.
            Achievement firstMagic = achievements.GetAchievements().Find(a => a.id == "magic_used_1");
            Assert.Equal(AchievementStatus.LockedNotSeen, firstMagic.status);

            // This runs before the magic tap, so the board is on top and ready to show the toast.
            UncoverTheBoard();
            const string menuBar = "MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/";
            Player.UiInspector.Tap(Player.UiInspector.Find(menuBar + "board_magic_button/MagicButton"));
            // The achievement must turn New within 5 seconds, and its toast's reshuffle must
            // arrive within 10.
            Assert.True(Engine.RunUntil(() => firstMagic.status == AchievementStatus.New, 5f));
            Assert.True(Engine.RunUntil(() => Reshuffles() == reshuffles + 1, 10f));
            // Only the magic condition changes; the rounds-played one stays locked.
            Assert.Equal(AchievementStatus.LockedNotSeen, achievements.GetAchievements().Find(a => a.id == "rounds_played_1").status);
            // The toast text names the condition and its count and then the reshuffle it paid.
            Assert.Equal("Magic used: 1.\nYou received a reshuffle!",
                Player.UiInspector.Find(menuBar + "Toasts/ToastNotification(Clone)/Background/Text").GetComponent<UnityEngine.UI.Text>().text);

            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new Jalbelio.Tower.SinglePlayerNavigationChannel.AchievementScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
            Engine.Run(3f);
            // The page lists the next tier of each condition, the new one first.
            const string cells = "MHNavManager/CanvasModal/achievement_slot/modal_base(Clone)/Content/AchievementModal(Clone)/Scroll/Content/Page0/Achievements/";
            string Text(string path) => Player.UiInspector.Find(cells + path).GetComponent<UnityEngine.UI.Text>().text;
            Assert.Equal("Magic used", Text("Cell0/Title"));
            Assert.Equal("1", Text("Cell0/Top"));
            Assert.NotNull(Player.UiInspector.Find(cells + "Cell0/NewRibbon"));
            // The next cell shows the progress of a condition not yet met as "0 / 1".
            Assert.Equal("0 / 1", Text("Cell1/Top"));
        }

        [Fact]
        public void A_cloud_unlock_is_merged_at_the_next_start_beside_an_id_this_version_does_not_know()
        {
            // The first boot only gives the cloud data a running game to be received by.
            Boot<AchievementManager>();
            // Another app version saved an unlock of a condition this build lacks.
            var data = new SimpleJSON.JSONClass();
            data.Add("version", new SimpleJSON.JSONData(1));
            data.Add("unlocked_ids", "zz_1,rp_1");
            // The data arrives as a custom-data update under the achievements_data key. Three
            // seconds let the game handle it before the restart.
            EventBus.Instance.Publish(new Jalbelio.CIL.CilEventChannel.CustomDataUpdated("achievements_data", data));
            Engine.Run(3f);

            // The second boot reads back what was stored, and that is where the merge must show.
            AchievementManager achievements = Boot<AchievementManager>();
            // The merge must unlock rounds_played_1 even though the list also held an unknown id.
            Assert.Equal(AchievementStatus.Unlocked, achievements.GetAchievements().Find(a => a.id == "rounds_played_1").status);
        }

        /// <summary>
        /// Opens the settings over the board and closes them: the board, on top again once ready,
        /// runs the toasts (it runs them only when it comes on top once ready, which the start of
        /// a round does not always give).
        /// </summary>
        private static void UncoverTheBoard()
        {
            OpenSettings();
            // Closing the modal with its close button puts the board back on top.
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_settings_slot/modal_base(Clone)/CloseModalButton"));
            Engine.Run(1f);
        }

        /// <summary>
        /// This is the hierarchy path of the settings modal's content. The toggles and title are
        /// looked up below it.
        /// </summary>
        const string settings = "MHNavManager/CanvasModal/extended_settings_slot/modal_base(Clone)/Content/SettingsModal(Clone)/";

        private static void OpenSettings()
        {
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new Jalbelio.Tower.TowerNavigationChannel.ExtendedSettingsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
            Engine.Run(1f);
        }

        [Fact]
        public void The_settings_toggles_for_auto_hint_and_auto_win_reach_the_board()
        {
            Boot<AchievementManager>();
            var board = GameKlondikeBase.Instance.GetUserBoard();
            int hints = 0;
            // This counts auto-hint events on the board's own bus, not the global one.
            board.myBus.AddListener<BoardChannel.AutoHintActionEvent>(this, e => hints++);
            OpenSettings();
            // Auto-win is on in a fresh data directory.
            Assert.True(board.managers.autoWin.IsEnabled());

            Player.UiInspector.Tap(Player.UiInspector.Find(settings + "auto_win_toggle/auto_win_toggle/Switch"));
            // The toggle takes effect at once, with no engine run between the tap and the check.
            Assert.False(board.managers.autoWin.IsEnabled());

            // Auto-hint off: no hint however long the player waits; back on: a hint at once.
            Player.UiInspector.Tap(Player.UiInspector.Find(settings + "auto_hint_toggle/auto_hint_toggle/Switch"));
            // The count is reset after the tap, so only hints during the 30-second wait are
            // counted.
            hints = 0;
            Engine.Run(30f);
            Assert.Equal(0, hints);
            Player.UiInspector.Tap(Player.UiInspector.Find(settings + "auto_hint_toggle/auto_hint_toggle/Switch"));
            // Turning auto-hint back on must give exactly one hint right away, before any run.
            Assert.Equal(1, hints);
        }
    
        [Fact]
        public void A_language_chosen_in_the_settings_changes_the_texts_and_stays_after_a_restart()
        {
            Boot<AchievementManager>();
            OpenSettings();
            Assert.Equal("Settings", Player.UiInspector.Find(settings + "Title").GetComponent<UnityEngine.UI.Text>().text);

            // The selector opens over the settings and lists the other languages.
            Player.UiInspector.Tap(Player.UiInspector.Find(settings + "language_selector_toggle/language_selector_toggle"));
            Engine.Run(1f);
            // The French button is found under the selector's "#2" object in the path and tapped
            // after a second of opening.
            Player.UiInspector.Tap(Player.UiInspector.Find(settings + "language_selector_toggle#2/Expandable/Holder/language_selector_button_fr/language_selector_button"));
            Engine.Run(1f);
            Assert.Equal("Paramètres", Player.UiInspector.Find(settings + "Title").GetComponent<UnityEngine.UI.Text>().text);

            // Booting again must load the saved choice, so the title is still in French.
            Boot<AchievementManager>();
            OpenSettings();
            Assert.Equal("Paramètres", Player.UiInspector.Find(settings + "Title").GetComponent<UnityEngine.UI.Text>().text);
        }
    
        /// <summary>The CHA1 start: the tutorial slides if shown (and tapped).</summary>
        private static bool TutorialShown(string tap)
        {
            // rows keeps the last UI description, so the tap below can find its row in it.
            System.Collections.Generic.List<string> rows = null;
            // Each check describes the UI again and looks for a cloned instance of the view.
            bool Shows(string view) { rows = new System.Collections.Generic.List<string>(Player.UiInspector.Describe()); return rows.Exists(r => r.Contains("/" + view + "(Clone)")); }
            // Either the tutorial or the main menu must appear within 20 seconds.
            Assert.True(Engine.RunUntil(() => Shows("FTUE") || Shows("MainMenuPrefab"), 20f));
            // If the main menu came first, the tutorial still has 5 seconds to show; false means
            // it did not.
            bool tutorial = Engine.RunUntil(() => Shows("FTUE"), 5f);
            // The first row containing tap gives the object's path as its first space-separated
            // field.
            if (tutorial && tap != null) Player.UiInspector.Tap(Player.UiInspector.Find(rows.Find(r => r.Contains(tap)).Split(' ')[0]));
            Engine.Run(2f);
            return tutorial;
        }

        [Fact]
        public void The_tutorial_step_is_stored_so_a_restart_resumes_after_the_slides_seen()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot("cha1");
            // A new player sees the tutorial. A null tap leaves it unfinished.
            Assert.True(TutorialShown(null));
            // Left before its end, the tutorial shows again.
            Player.SceneSetup.Boot("cha1");
            // It shows again, and this time the slide's play button is tapped.
            Assert.True(TutorialShown("SlidePlay/PlayButton"));

            Player.SceneSetup.Boot("cha1");
            // After the tutorial was played through, a restart no longer shows it.
            Assert.False(TutorialShown(null));
        }
    
        /// <summary>Taps the debug menu's entry with that label.</summary>
        private static void TapDebugEntry(string label)
        {
            // A matching row lies under the debug functions list and ends in its Text child, whose
            // text equals the label exactly; First throws if none does.
            string row = System.Linq.Enumerable.First(Player.UiInspector.Describe(), r => r.StartsWith("DebugMenu/Menu/Content/Functions/") && r.EndsWith("/Text text=\"" + label + "\""));
            // The part of the path before "/Text text=" is the entry object itself, which is the
            // one tapped.
            Player.UiInspector.Tap(Player.UiInspector.Find(row.Substring(0, row.LastIndexOf("/Text text="))));
            Engine.Run(0.1f);
        }

        [Fact]
        public void The_debug_menu_opens_with_a_swipe_and_runs_an_entry()
        {
            // The menu is tested as a debug build, and finally sets the flag back to false even
            // when an assertion fails.
            Debug.isDebugBuild = true;
            try
            {
                Boot<AchievementManager>();
                int magic = Magic();
                // Dragging from the swipe area to the title opens the menu.
                Player.UiInspector.Drag(Player.UiInspector.Find("DebugMenu/SwipeArea"), Player.UiInspector.Find("DebugMenu/Title"));
                Engine.Run(0.1f);
                Assert.NotNull(Player.UiInspector.Find("DebugMenu/Menu/Content/Functions"));

                TapDebugEntry("Magic");
                TapDebugEntry("Magic +1");
                // The two taps in order must raise Magic by exactly one.
                Assert.Equal(magic + 1, Magic());
            }
            finally
            {
                Debug.isDebugBuild = false;
            }
        }
    
        [Fact]
        public void My_stats_shows_the_rounds_played_over_its_two_pages()
        {
            Boot<AchievementManager>();
            // One finished round for the user, with its game running 10 seconds, is what makes
            // Rounds played read 1.
            GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardChannel.UserFinishedGame(User(), false, true));
            Engine.Run(10f);
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new Jalbelio.Tower.SinglePlayerNavigationChannel.MyStatsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
            Engine.Run(2f);
            const string stats = "MHNavManager/CanvasModal/my_stats_slot/modal_base(Clone)/Content/MyStatsModal(Clone)/";
            string Text(string path) => Player.UiInspector.Find(stats + path).GetComponent<UnityEngine.UI.Text>().text;

            // Twelve stats, six a page: the second page holds the seventh to the twelfth.
            Assert.Equal("Lifetime score", Text("Scroll/Content/Page0/Stats/Cell0/Label"));
            Assert.Equal("Rounds played", Text("Scroll/Content/Page1/Stats/Cell0/Label"));
            Assert.Equal("1", Text("Scroll/Content/Page1/Stats/Cell0/Value"));
            Assert.Equal("Unlocked items", Text("Scroll/Content/Page1/Stats/Cell5/Label"));

            // Tapping page 2 makes its dot the wide one: 90 against 70 for page 1.
            Player.UiInspector.Tap(Player.UiInspector.Find(stats + "Pagination/Page2"));
            Assert.Equal(90f, Player.UiInspector.Find(stats + "Pagination/Page2").GetComponent<RectTransform>().sizeDelta.x);
            Assert.Equal(70f, Player.UiInspector.Find(stats + "Pagination/Page1").GetComponent<RectTransform>().sizeDelta.x);
        }
    }
}
