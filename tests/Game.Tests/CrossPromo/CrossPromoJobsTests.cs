using System;
using System.IO;
using CrossPromo;
using GameServer;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.CrossPromo
{
    /// <summary>
    /// Cross-promo campaigns from the game-server stand-in, through the MHCrossPromoManager that
    /// CrossPromoMHModule starts.
    /// </summary>
    public class CrossPromoJobsTests : IDisposable
    {
        /// <summary>The campaigns stay on the server they were given to: the next test gets a fresh one.</summary>
        public void Dispose()
        {
            ServerHost.Stop();
        }

        /// <summary>
        /// Builds one campaign as JSON text by concatenation. It has chance "1", one version whose
        /// image short name is slug + ".png" (the name the tests give AddImage), one AND condition
        /// requiring sdk_version to equal sdkVersion, and the zone as its only placeholder. Passing
        /// MHCrossPromo.VERSION makes the condition hold for this app.
        /// </summary>
        private static string Campaign(string slug, string zone, string sdkVersion, string type = "MOBILE_INTERSTITIAL")
        {
            return "{\"type\":\"" + type + "\",\"url\":\"https://store.example/app\",\"chance\":\"1\",\"slug\":\"" + slug + "\"," +
                "\"versions\":[{\"slug\":\"v1\",\"image\":{\"short\":\"" + slug + ".png\",\"size\":{\"width\":\"600\",\"height\":\"800\"}},\"zones\":[],\"packages\":{}}]," +
                "\"conditions\":{\"AND\":[{\"param\":\"sdk_version\",\"op\":\"=\",\"val\":\"" + sdkVersion + "\"}]}," +
                "\"placeholders\":[\"" + zone + "\"]}";
        }

        /// <summary>
        /// Returns a 33-byte buffer holding a fixed 16-byte prefix and the two size fields; every
        /// other byte stays zero.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            var png = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
            // Only the low 16 bits of each size are written, big-endian. For example, 600 is
            // 0x0258, giving bytes 2 and 0x58, and 800 is 0x0320, giving 3 and 0x20. Bytes 16, 17,
            // 20 and 21 stay zero, so sizes above 65535 lose their high bits.
            png[18] = (byte)(width >> 8); png[19] = (byte)width;
            png[22] = (byte)(height >> 8); png[23] = (byte)height;
            return png;
        }

        /// <summary>
        /// The campaigns are fetched at the start, cached with their images in the data folder, and
        /// only those whose conditions hold for this app are shown.
        /// </summary>
        [Fact]
        public void CampaignsAreFetchedCachedWithTheirImagesAndTargeted()
        {
            var server = ServerHost.Start();
            // An 8-character random tag keeps slugs and image names distinct between runs, so the
            // file and log checks below cannot match leftovers.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            server.AddImage("shown" + tag + ".png", Png(600, 800));
            server.AddImage("hidden" + tag + ".png", Png(600, 800));
            server.AddBanner(Campaign("shown" + tag, "MOBILE_INTERSTITIAL_MAIN_MENU", MHCrossPromo.VERSION));
            // This campaign's condition asks for sdk_version "0.1", so the test depends on that
            // differing from MHCrossPromo.VERSION; it is the one that must be filtered out.
            server.AddBanner(Campaign("hidden" + tag, "MOBILE_INTERSTITIAL_AFTER_TOURNEY_WIN", "0.1"));
            // A fresh data folder means the mhxp cache checked below can only have been written by
            // this boot.
            string dataDir = Path.Combine(Path.GetTempPath(), "xpromo-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            Player.SceneSetup.Boot("cha1");
            MHCrossPromoManager manager = null;
            // This is registered after Boot, so the wait relies on the request still reaching a
            // listener added late.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MHCrossPromoManager>>(this, e => manager = e.instance);
            Assert.True(Engine.RunUntil(() => manager != null && MHCrossPromo.GetInstance().bannerManager.finishedLoading
                && MHCrossPromo.GetInstance().bannerManager.HasValidBanner(RalraLio.Type.INTERSTITIAL, RalraLio.PlacementZone.INTERSTITIAL_MAIN_MENU)));

            // The hidden campaign's zone has no valid banner because its condition fails, even
            // though the campaign was fetched.
            Assert.False(MHCrossPromo.GetInstance().bannerManager.HasValidBanner(RalraLio.Type.INTERSTITIAL, RalraLio.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN));
            Assert.Contains("shown" + tag, File.ReadAllText(Path.Combine(dataDir, "mhxp", "data.json")));
            // Both images are expected in the cache, including the one for the filtered-out
            // campaign, so images are stored regardless of targeting.
            Assert.True(Engine.RunUntil(() => Directory.GetFiles(Path.Combine(dataDir, "mhxp", "images")).Length == 2, 5f));
        }
    
        /// <summary>
        /// A campaign for the interstitial before the nagging screen, cached by a first start, is
        /// shown at the next start; tapping it is logged as a click.
        /// </summary>
        [Fact]
        public void TheInterstitialShowsTheCampaignAndAClickIsLogged()
        {
            var server = ServerHost.Start();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            server.AddImage("start" + tag + ".png", Png(600, 800));
            server.AddBanner(Campaign("start" + tag, "MOBILE_INTERSTITIAL_BEFORE_NAGGING", MHCrossPromo.VERSION));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "xpromo-tests-" + Guid.NewGuid().ToString("N")));
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Each entry is "eventType banner", so "view start<tag>" and "click start<tag>"
            // identify this campaign's view and click.
            var logged = new System.Collections.Generic.List<string>();
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<XPromoChannel.LogEvent>(this, e => logged.Add(e.eventType + " " + e.banner));
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<XPromoInterstitialModal>() != null, 20f));
            // The view must be logged within two seconds of the modal appearing.
            Assert.True(Engine.RunUntil(() => logged.Contains("view start" + tag), 2f));

            Player.UiInspector.Tap(UnityEngine.GameObject.Find("XPromoInterstitialBackground"));
            // Half a second of engine time lets the tap's handler run before the click log is
            // checked.
            Engine.Run(0.5f);
            Assert.Contains("click start" + tag, logged);
        }

        /// <summary>
        /// The campaign, its image and its log entries all share the slug. The log list itself is
        /// the listener owner, and it fills as events arrive after this returns. The caller must
        /// make sure no earlier server is still running.
        /// </summary>
        private static System.Collections.Generic.List<string> BootWithCampaign(string game, string slug, string zone, string type = "MOBILE_INTERSTITIAL")
        {
            var server = ServerHost.Start();
            server.AddImage(slug + ".png", Png(600, 800));
            server.AddBanner(Campaign(slug, zone, MHCrossPromo.VERSION, type));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "xpromo-tests-" + Guid.NewGuid().ToString("N")));
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var logged = new System.Collections.Generic.List<string>();
            Player.SceneSetup.Boot(game);
            EventBus.Instance.AddListener<XPromoChannel.LogEvent>(logged, e => logged.Add(e.eventType + " " + e.banner));
            return logged;
        }

        /// <summary>
        /// An AppLovin, AdMob or Audience Network interstitial campaign is shown through its ad
        /// stand-in from the interstitial modal, counted as viewed, and closes the modal when the ad closes.
        /// </summary>
        [Fact]
        public void AdNetworkInterstitialsShowThroughTheirStandIns()
        {
            // Each network type serves as slug, zone type and campaign type, so its view entry
            // reads "view " followed by the type.
            foreach (var type in new[] { "MOBILE_APPLOVIN_INTERSTITIAL", "MOBILE_ADMOB_INTERSTITIAL", "MOBILE_FAN_INTERSTITIAL" })
            {
                // Stopping before each round gives BootWithCampaign a server holding only this
                // round's campaign.
                ServerHost.Stop();
                var logged = BootWithCampaign("cha1", type, "MOBILE_INTERSTITIAL_BEFORE_NAGGING", type);
                // The type is passed as the assertion message, so a failure names the network that
                // did not show.
                Assert.True(Engine.RunUntil(() => logged.Contains("view " + type), 20f), type);
                // The modal disappearing within five seconds of the view shows that closing the ad
                // closed the modal.
                Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<XPromoInterstitialModal>() == null, 5f), type);
            }
        }

        /// <summary>The interstitial after a Tower round shows its campaign once the round has ended.</summary>
        [Fact]
        public void TheInterstitialAfterARoundShowsItsCampaign()
        {
            var logged = BootWithCampaign("tower", "round", "MOBILE_INTERSTITIAL_AFTER_ROUND");
            AlraVex.Player user = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, e => user = e.instance.userPlayer);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // The campaign must not be viewed while the round is still running, or the later check
            // would prove nothing.
            Assert.DoesNotContain("view round", logged);

            // Ends the round by publishing the finish event straight onto the user's board bus,
            // using the player captured above.
            GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardChannel.UserFinishedGame(user, false, true));
            Assert.True(Engine.RunUntil(() => logged.Contains("view round"), 20f));
        }

        /// <summary>Closing the shop without a purchase shows the after-shop interstitial's campaign.</summary>
        [Fact]
        public void TheInterstitialAfterTheShopShowsItsCampaign()
        {
            var logged = BootWithCampaign("cha1", "shop", "MOBILE_INTERSTITIAL_AFTER_SHOP_CLOSED");
            MHCrossPromoManager manager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MHCrossPromoManager>>(this, e => manager = e.instance);
            // Waiting for the banners to finish loading ensures the campaign is known before the
            // shop closes.
            Assert.True(Engine.RunUntil(() => manager != null && MHCrossPromo.GetInstance().bannerManager.finishedLoading, 20f));
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopMetaScreen()));
            // Two seconds of engine time let the shop modal open before its close button is looked
            // up.
            Engine.Run(2f);
            // Closing through the close button, with no purchase made, is the path that should
            // trigger the after-shop interstitial.
            Player.UiInspector.Tap(Player.UiInspector.Find("NavigationStarter/MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/CloseModalButton"));
            Assert.True(Engine.RunUntil(() => logged.Contains("view shop"), 10f));
        }

        /// <summary>With a "more games" campaign the CHA1 main menu holds the button, and tapping it shows that campaign's interstitial.</summary>
        [Fact]
        public void TheMoreGamesButtonShowsItsInterstitial()
        {
            var server = ServerHost.Start();
            server.AddImage("more.png", Png(600, 800));
            server.AddBanner(Campaign("more", "MOBILE_INTERSTITIAL_MORE_GAMES_BUTTON", MHCrossPromo.VERSION));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "xpromo-tests-" + Guid.NewGuid().ToString("N")));
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var logged = new System.Collections.Generic.List<string>();
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<XPromoChannel.LogEvent>(this, e => logged.Add(e.eventType + " " + e.banner));
            // Marks the "main" FTUE as finished as soon as its storage is provided.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Framework.FTUE.IFtueStorage>>(this, e => e.instance.SetFinished(true, "main"));
            string button = null;
            // The assignment inside the predicate keeps the matching Describe row. The trailing
            // space after "Button" matches that exact path and not a longer child path. The row's
            // first space-separated token is the path tapped below.
            Assert.True(Engine.RunUntil(() => (button = System.Linq.Enumerable.FirstOrDefault(Player.UiInspector.Describe(), r => r.Contains("/MoreGamesButton/Button "))) != null, 20f));

            Engine.Run(1f);
            Player.UiInspector.Tap(Player.UiInspector.Find(button.Split(' ')[0]));
            Assert.True(Engine.RunUntil(() => logged.Contains("view more"), 5f));
        }

        /// <summary>
        /// An AdMob or Audience Network banner campaign for the in-round zone is loaded through its
        /// ad stand-in and shown when a Tower round starts.
        /// </summary>
        [Fact]
        public void TheInRoundBannerShowsTheAdNetworkBannerWhenTheRoundStarts()
        {
            foreach (var type in new[] { "MOBILE_ADMOB_BANNER", "MOBILE_FAN_BANNER" })
            {
                ServerHost.Stop();
                ServerHost.Start().AddBanner(Campaign(type, "MOBILE_BANNER_IN_GAME_ROUND_SP", MHCrossPromo.VERSION, type));
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "xpromo-tests-" + Guid.NewGuid().ToString("N")));
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                var logs = new System.Collections.Generic.List<string>();
                UnityEngine.Application.LogCallback atLog = (text, stack, logType) => logs.Add(text);
                UnityEngine.Application.logMessageReceived += atLog;
                try
                {
                    Player.SceneSetup.Boot("tower");
                    Assert.True(Engine.RunUntil(() => logs.Exists(l => l.Contains(" stand-in] ") && l.EndsWith("shown (no content)")), 40f), type);
                }
                finally
                {
                    // Removing the handler in finally stops it from collecting into later rounds
                    // or tests, even when the assertion throws.
                    UnityEngine.Application.logMessageReceived -= atLog;
                }
            }
        }
}
}
