/*
 * Checks localized texts and split tests by booting the tower scene against ServerHost, which is
 * started fresh for each test. The first test builds Language by hand, fills a placeholder, then
 * switches to French and expects an update event. The second registers a split test on the server
 * before boot and follows its value through the SplitTestsManager event, into the player prefs and
 * onto a module property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameServer;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.SplitTests;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Types
{
    /// <summary>
    /// The texts and the split tests, through the game started by the player, against the
    /// game-server stand-in.
    /// </summary>
    public class LanguageAndSplitTestsTests
    {
        public LanguageAndSplitTestsTests()
        {
            // xUnit builds a new instance for each fact, so every test sets its own unique
            // GAME_DATA_DIR ("N" gives hex digits without hyphens) before the server host starts.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "types-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
        }

        [Fact]
        public void TextsFillTheirPlaceholdersFollowTheLanguageAndLeaveAMissingKeyEmpty()
        {
            Player.SceneSetup.Boot("tower");
            // As LanguageSelectorMHModule builds it at the start (achievements stop the modules before it).
            new Language();
            // With round_number set to "3", GAME_START_ROUND must read "Round 3" in the starting
            // language and "Manche 3" after the switch to FR.
            var round = new Dictionary<string, string> { { "round_number", "3" } };
            Assert.Equal("Round 3", Language.Get("GAME_START_ROUND", round));
            // An unknown key must yield an empty string, not the key itself and not an exception.
            Assert.Equal(string.Empty, Language.Get("NO_SUCH_TEXT"));

            string updated = null;
            // The listener is added before the switch, and the assertion right after
            // SwitchLanguage expects the event to have been published during that call.
            EventBus.Instance.AddListener<GameChannel.LanguageUpdated>(this, e => updated = e.newLanguage);
            Language.Instance.SwitchLanguage("FR");
            Assert.Equal("FR", updated);
            Assert.Equal(LanguageCode.FR, Language.CurrentLanguage());
            Assert.Equal("Manche 3", Language.Get("GAME_START_ROUND", round));
        }

        [Fact]
        public void ASplitTestValueFromTheServerReachesItsModuleProperty()
        {
            // The split test is registered before boot, so it is already on the server when the
            // scene starts.
            ServerHost.Current.AddSplitTest("language_selection",
                new Dictionary<string, string> { { "languageselectormhmodule_language_selection_available", "TRUE" } });
            Player.SceneSetup.Boot("tower");
            var manager = GameObject.Find("SplitTestsManager").GetComponent<SplitTestsManager>();
            SplitTestServerData received = null;
            // Events from any other manager are ignored.
            EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, e => { if (e.manager == manager) received = e.data; });

            Assert.True(Engine.RunUntil(() => received != null));
            Assert.Same(received, manager.GetCurrentData());
            // The reference is expected to be stored as the split test name plus "_0"; the empty
            // array is only the fallback.
            Assert.Contains("language_selection_0", MHPlayerPrefs.GetPrefArray("split_tests_refs", new string[0]));

            // The request object is filled in during Publish, so ModuleManager is read straight
            // afterwards.
            var request = new MHModuleChannel.GetModuleManager();
            EventBus.Instance.Publish(request);
            // The server's string "TRUE" must come through as a true AsBool.
            Assert.True(request.ModuleManager.GetModuleFromBuild<LanguageSelectorMHModule>().language_selection_available.AsBool);
        }
    }
}
