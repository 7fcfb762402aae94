using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using GameServer;
using AlraVex;
using DRADAFEN;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.PlayerStats.DaysPlayed;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Account
{
    /// <summary>
    /// The account jobs from the start: CIL cloud save against the game-server stand-in.
    /// </summary>
    public class AccountJobsTests
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        // The event bus holds its listeners' owners weakly: this one lives as long as the tests.
        private static readonly object owner = new object();

        public AccountJobsTests()
        {
            ServerHost.Start();
            Environment.SetEnvironmentVariable("GAME_FACEBOOK_PROFILE", null);
        }

        private static string NewDataDir(string deviceId = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "account-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (deviceId != null)
            {
                // The device keeps its id across a reinstall, as the platform's id does.
                File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), "{\"mh_device_id\":\"" + deviceId + "\"}");
            }
            return dir;
        }

        /// <summary>Starts the game as the player does and waits until CIL has the server's document.</summary>
        private static CILManager Boot(string dataDir)
        {
            // xunit waits at the end of a test for the async void methods it started: the socket's
            // receive loop never ends, so the game runs outside xunit's context, as in the player.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            EventBus.Instance.ClearAllEventListeners();
            Player.SceneSetup.Boot("cha1");
            CILManager cil = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(owner, e => cil = e.instance);
            Assert.True(Engine.RunUntil(() => cil != null && cil.HasData() && !cil.syncInProgress));
            return cil;
        }

        private static JsonNode ServerDocument(CILManager cil)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "game", cil.GetGameIDCIL() }, { "device_id", DeviceUtils.GetDeviceID() }
            });
            string body = http.PostAsync(Environment.GetEnvironmentVariable(ServerHost.Setting) + "/cil3/v2/User", form).Result.Content.ReadAsStringAsync().Result;
            return JsonNode.Parse(body)["data"]["games"].AsArray().First(g => (string)g["game_id"] == cil.GetGameIDCIL());
        }

        private static int Quantity(JsonNode game, string currency)
        {
            var entry = game["currency"].AsArray().FirstOrDefault(c => (string)c["n"] == currency);
            return entry == null ? -1 : (int)entry["q"];
        }

        private static int Magic()
        {
            int magic = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>((quantity, timestamp) => magic = quantity));
            return magic;
        }

        [Fact]
        public void FirstStartCreatesTheUserAndSavesCurrenciesFtueAndPayerFlags()
        {
            var cil = Boot(NewDataDir());
            Assert.True(Engine.RunUntil(() => Quantity(ServerDocument(cil), "magic") == 5, 5f));
            var game = ServerDocument(cil);
            Assert.Contains(game["ftue"].AsArray(), f => (string)f["ftue_progress_key"] == "main");
        }

        /// <summary>
        /// A change waits for the module's wait_after_update_sec (0.7 s) before it is sent; a fresh
        /// install of the same device then gets it back from the server.
        /// </summary>
        [Fact]
        public void AChangeSyncsAfterItsWaitAndAFreshInstallRestoresIt()
        {
            var cil = Boot(NewDataDir());
            string deviceId = PlayerPrefs.GetString("mh_device_id");
            Assert.True(Engine.RunUntil(() => Quantity(ServerDocument(cil), "magic") == 5, 5f));
            Engine.Run(2f);
            UserManager userManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(owner, e => userManager = e.instance);
            userManager.UserPayingStatus = PayingStatus.regular;
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(3, CurrencyUpdateSource.Purchase));
            Engine.Run(0.5f);
            Assert.Equal(5, Quantity(ServerDocument(cil), "magic"));
            Assert.True(Engine.RunUntil(() => Quantity(ServerDocument(cil), "magic") == 8, 3f));
            Assert.Equal("1", (string)ServerDocument(cil)["is_payer"]);

            cil = Boot(NewDataDir(deviceId));
            Assert.Equal(8, Magic());
            Assert.Equal(PayingStatus.regular, cil.GetPayingStatus());
            userManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(owner, e => userManager = e.instance);
            Assert.Equal(PayingStatus.regular, userManager.UserPayingStatus);
        }
    
        /// <summary>A gift the operators push is checked after the first sync of a start, and given once.</summary>
        [Fact]
        public void PushedDataArrivesOnce()
        {
            string dataDir = NewDataDir();
            var cil = Boot(dataDir);
            Assert.True(Engine.RunUntil(() => Quantity(ServerDocument(cil), "magic") == 5, 5f));
            ServerHost.Current.QueuePush(cil.currentDocument.cilID, "magic", "10");

            Boot(dataDir);
            Assert.True(Engine.RunUntil(() => Magic() == 15, 5f));
            Boot(dataDir);
            Engine.Run(2f);
            Assert.Equal(15, Magic());
        }

        /// <summary>
        /// A Facebook login switches CIL to the user's identity (a new one on the server, given the
        /// device's values); a logout goes back to the device's identity.
        /// </summary>
        [Fact]
        public void FacebookLoginSwitchesIdentityAndLogoutReturns()
        {
            Environment.SetEnvironmentVariable("GAME_FACEBOOK_PROFILE",
                "{\"id\":\"1001\",\"name\":\"Ann Lee\",\"first_name\":\"Ann\",\"token_for_business\":\"tfb-" + Guid.NewGuid().ToString("N") + "\"}");
            var cil = Boot(NewDataDir());
            string deviceIdentity = cil.currentDocument.cilID;
            FacebookManager facebook = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FacebookManager>>(owner, e => facebook = e.instance);

            facebook.LoginFB();
            Assert.True(Engine.RunUntil(() => cil.HasData() && cil.currentDocument.cilID != deviceIdentity && !cil.syncInProgress, 10f));
            Assert.Equal(2, ServerHost.Current.CilIds.Count(id => id == deviceIdentity || id == cil.currentDocument.cilID));
            Assert.True(Engine.RunUntil(() => cil.currentDocument.GetCurrency("magic") == 5, 5f));

            facebook.Logout();
            Assert.True(Engine.RunUntil(() => cil.HasData() && cil.currentDocument.cilID == deviceIdentity && !cil.syncInProgress, 10f));
        }

        /// <summary>Starts Tower as the player does and waits until CIL has the server's document.</summary>
        private static PlayerStorageTowerBase BootTower(string dataDir, out CILManager cil)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            Player.SceneSetup.Boot("tower");
            CILManager found = null;
            PlayerStorageTowerBase storage = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(owner, e => found = e.instance);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(owner, e => storage = e.instance);
            Assert.True(Engine.RunUntil(() => found != null && found.HasData() && !found.syncInProgress && storage != null, 20f));
            cil = found;
            return storage;
        }

        /// <summary>
        /// With multiple identities (Tower), the Facebook login button opens My Account; here the
        /// button of the session-expired popup (the player had logged in before). A Facebook user
        /// with progress from another device is shown both accounts, and keeping the other one
        /// switches CIL to it.
        /// </summary>
        [Fact]
        public void MyAccountShowsBothAccountsAndKeepsTheChosenOne()
        {
            string token = "tfb-" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable("GAME_FACEBOOK_PROFILE", "{\"id\":\"1002\",\"name\":\"Bo Ray\",\"first_name\":\"Bo\",\"token_for_business\":\"" + token + "\"}");
            string dataDir = NewDataDir();
            File.WriteAllText(Path.Combine(dataDir, "PlayerPrefs.json"), "{\"userLoggedInFBLocalKey\":1}");
            BootTower(dataDir, out CILManager cil);
            http.PostAsync(Environment.GetEnvironmentVariable(ServerHost.Setting) + "/cil3/v2/User", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "game", cil.GetGameIDCIL() }, { "device_id", "other-device" }, { "btoken", token }, { "json", "{\"currency\":[{\"n\":\"magic\",\"q\":12,\"t\":1}]}" }
            })).Wait();

            Func<string, string> shown = end => Player.UiInspector.Describe().Select(r => r.Split(' ')[0]).FirstOrDefault(path => path.EndsWith(end));
            Assert.True(Engine.RunUntil(() => shown("/FacebookSessionExpiredModal(Clone)/FacebookButton/FacebookLogin") != null, 20f));
            Player.UiInspector.Tap(Player.UiInspector.Find(shown("/FacebookSessionExpiredModal(Clone)/FacebookButton/FacebookLogin")));
            string modal = null;
            Assert.True(Engine.RunUntil(() => (modal = shown("/MyAccountModal(Clone)/AccountSelection")) != null, 10f));
            Assert.Equal("12", Player.UiInspector.Find(modal + "/Other/Magic").GetComponent<UnityEngine.UI.Text>().text);
            Player.UiInspector.Tap(Player.UiInspector.Find(modal + "/Other/KeepProgress"));
            Player.UiInspector.Tap(Player.UiInspector.Find(modal.Replace("AccountSelection", "SelectionConfirmation/Yes")));
            Assert.True(Engine.RunUntil(() => cil.currentDocument.GetFacebookBusinessToken() == token && cil.currentDocument.GetCurrency("magic") == 12, 10f));
        }

        /// <summary>
        /// Tower's run (floor and tower seed) is kept in the cloud save: a fresh install of the
        /// same device gets it back when CIL resets the device's flags from the server document.
        /// </summary>
        [Fact]
        public void AFreshTowerInstallRestoresTheRun()
        {
            var storage = BootTower(NewDataDir(), out CILManager cil);
            string deviceId = PlayerPrefs.GetString("mh_device_id");
            storage.RoundCurrent = 4;
            int seed = storage.TowerSeed;
            Assert.True(Engine.RunUntil(() => (int?)ServerDocument(cil)["custom_data"]?["round"] == 4, 5f));

            storage = BootTower(NewDataDir(deviceId), out cil);
            Assert.Equal(4, storage.RoundCurrent);
            Assert.Equal(seed, storage.TowerSeed);
        }

        /// <summary>
        /// Magic spent in a Tower round is in the cloud save: a fresh install of the same device
        /// gets the spent balance back, not the install amount.
        /// </summary>
        [Fact]
        public void MagicSpentInTowerIsBackAfterAFreshInstall()
        {
            BootTower(NewDataDir(), out CILManager cil);
            string deviceId = PlayerPrefs.GetString("mh_device_id");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            Engine.Run(1f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/board_magic_button/MagicButton"));
            Assert.True(Engine.RunUntil(() => Quantity(ServerDocument(cil), "magic") == 4, 10f));

            BootTower(NewDataDir(deviceId), out cil);
            Assert.Equal(4, Magic());
        }

        /// <summary>Tower's first start makes the device a new user of Tower: CIL sends what it knows of the player.</summary>
        [Fact]
        public void TowerFirstStartSendsThePlayersAiLevel()
        {
            BootTower(NewDataDir(), out CILManager cil);
            Assert.True(Engine.RunUntil(() => ServerDocument(cil)["ai_level"] != null, 5f));
        }

        /// <summary>
        /// A player logs in with Facebook from the CHA1 main menu and starts the game again with
        /// the session kept: CIL syncs the Facebook identity.
        /// </summary>
        [Fact]
        public void AKeptFacebookSessionSyncsItsIdentityAfterARestart()
        {
            string token = "tfb-" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable("GAME_FACEBOOK_PROFILE", "{\"id\":\"1003\",\"name\":\"Di Fox\",\"first_name\":\"Di\",\"token_for_business\":\"" + token + "\"}");
            // A returning player: the main menu, with its login button, comes first.
            string dataDir = NewDataDir();
            File.WriteAllText(Path.Combine(dataDir, "PlayerPrefs.json"), "{\"ftue_4_fin_main\":1}");
            var cil = Boot(dataDir);
            GameObject login = null;
            Assert.True(Engine.RunUntil(() => (login = GameObject.Find("MHNavManager/CanvasScreen/main_menu_slot/modal_base(Clone)/Content/MainMenuPrefab(Clone)/facebook_button_login/FacebookLogin")) != null, 10f));
            Player.UiInspector.Tap(login);
            Assert.True(Engine.RunUntil(() => cil.HasData() && cil.currentDocument.GetFacebookBusinessToken() == token && !cil.syncInProgress, 10f));

            cil = Boot(dataDir);
            Assert.True(Engine.RunUntil(() => cil.currentDocument.GetFacebookBusinessToken() == token && !cil.syncInProgress, 10f));
        }

        /// <summary>A start on a new day counts one more day played; another start that day does not.</summary>
        [Fact]
        public void DaysPlayedAreCounted()
        {
            string dataDir = NewDataDir();
            Assert.Equal(1, DaysPlayedAfterStart(dataDir));
            PlayerPrefs.SetInt("lastLoginDayPPKey", PlayerPrefs.GetInt("lastLoginDayPPKey") - 86400);
            PlayerPrefs.Save();

            Assert.Equal(2, DaysPlayedAfterStart(dataDir));
            Assert.Equal(2, DaysPlayedAfterStart(dataDir));
        }

        /// <summary>A start after a long enough break records its hour of day; a start right after the last does not.</summary>
        [Fact]
        public void LoginTimesAreCounted()
        {
            string dataDir = NewDataDir();
            Assert.Equal(1, LoginTimesAfterStart(dataDir));
            MHPlayerPrefs.SetPref("ppKeyLastLoginDateFull", DateTime.Now.AddHours(-1).ToString());
            MHPlayerPrefs.Save(true);

            Assert.Equal(2, LoginTimesAfterStart(dataDir));
            Assert.Equal(2, LoginTimesAfterStart(dataDir));
        }

        /// <summary>A return from the background after longer than new_session_minimum_duration (900 s) records its hour; a short one does not.</summary>
        [Fact]
        public void AReturnAfterALongBreakCountsALogin()
        {
            Assert.Equal(1, LoginTimesAfterStart(NewDataDir()));
            UserManager userManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(owner, e => userManager = e.instance);
            Engine.Background(60f);
            Assert.Single(userManager.loginTimesManager.lastLoginTimes.ToArray());
            Engine.Background(901f);
            Assert.Equal(2, userManager.loginTimesManager.lastLoginTimes.ToArray().Length);
        }

        private static int LoginTimesAfterStart(string dataDir)
        {
            Boot(dataDir);
            UserManager userManager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(owner, e => userManager = e.instance);
            Engine.Run(2f);
            return userManager.loginTimesManager.lastLoginTimes.ToArray().Length;
        }

        private static int DaysPlayedAfterStart(string dataDir)
        {
            Boot(dataDir);
            PlayerDaysPlayedBase daysPlayed = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerDaysPlayedBase>>(owner, e => daysPlayed = e.instance);
            Engine.Run(3f);
            return daysPlayed.GetDaysPlayed();
        }
    }
}
