using System;
using System.IO;
using System.Linq;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Store
{
    /// <summary>
    /// The Tower game's magic on the board, and its gifts: the welcome gift from its alert icon on
    /// the menu bar and the app-update gift at a round's start, each granted once.
    /// </summary>
    public class TowerStoreJobsTests : IDisposable
    {
        /// <summary>The player's cloud save stays on the server: the next test gets a fresh one.</summary>
        public void Dispose()
        {
            ServerHost.Stop();
        }

        const string MenuBar = "MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/";
        const string Gift = "MHNavManager/CanvasModal/modal_gift/modal_base(Clone)/Content/";

        public TowerStoreJobsTests()
        {
            // A new data directory per test instance, so no local save carries over.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-store-tests-" + Guid.NewGuid().ToString("N")));
            // A server left running is stopped first, so each test starts on a fresh one.
            ServerHost.Stop();
            ServerHost.Start();
        }

        static void BootIntoARound(Action<StatsManager> stats = null, string updateGiftVersion = null)
        {
            // The game's endless async work (the persistent connection) must not be awaited by the
            // test framework's context at the end of a test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            SceneSetup.Boot("tower");
            // Overwritten after Boot and before the engine runs, so the update gift's check sees
            // this version; Single throws unless the bundle holds exactly one such module.
            if (updateGiftVersion != null)
                MHModuleBundle.GetBuildBundle().Modules.OfType<AppUpdateGiftManagerMHModule>().Single().valid_version.OverwriteValue(updateGiftVersion);
            // Keyed by the test type: the method is static and has no instance to own the
            // listener.
            if (stats != null)
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(typeof(TowerStoreJobsTests), e => stats(e.instance));
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // One more second after the deal for the menu bar to be laid out.
            Engine.Run(1f);
        }

        static int Magic()
        {
            // -1 stays if no handler answers within Publish.
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        static void SpendAllMagic()
        {
            // Reads the balance and publishes its negation, so any balance goes to zero in one
            // update.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-Magic(), CurrencyUpdateSource.InGame));
            Engine.Run(1f);
        }

        [Fact]
        public void MagicSpentOnTheBoardShowsOnItsButton()
        {
            BootIntoARound();
            var button = UiInspector.Find(MenuBar + "board_magic_button/MagicButton");
            var quantity = button.transform.Find("Quantity").GetComponent<UnityEngine.UI.Text>();
            // The new install's 5 magic.
            Assert.Equal("5", quantity.text);
            UiInspector.Tap(button);
            Engine.Run(3f);
            // One magic spent on the board, and the label follows the balance.
            Assert.Equal(4, Magic());
            Assert.Equal("4", quantity.text);
        }

        [Fact]
        public void OutOfMagicTheGiveUpShopSellsTheSmallestMagicPackageUnpaid()
        {
            BootIntoARound();
            SpendAllMagic();
            UiInspector.Tap(UiInspector.Find(MenuBar + "NewGameButton"));
            Engine.Run(2f);
            var buy = "MHNavManager/CanvasModal/modal_new_game_shop/modal_base(Clone)/Content/NewGameShopModal(Clone)/Background/BuyMagic/Button";
            Assert.Equal("$0.99", UiInspector.Find(buy + "/Price").GetComponent<UnityEngine.UI.Text>().text);
            UiInspector.Tap(UiInspector.Find(buy));
            Engine.Run(2f);
            Assert.Equal(0, Magic());
        }

        [Fact]
        public void OutOfMagicTheMagicButtonOpensTheMagicShopWhichADeclinedPurchaseLeavesOpen()
        {
            BootIntoARound();
            SpendAllMagic();
            var exceptions = new System.Collections.Generic.List<string>();
            // Only exceptions logged during the declined purchase are collected.
            UnityEngine.Application.LogCallback atLog = (text, stack, type) => { if (type == UnityEngine.LogType.Exception) exceptions.Add(text); };
            UnityEngine.Application.logMessageReceived += atLog;
            try
            {
                UiInspector.Tap(UiInspector.Find(MenuBar + "board_magic_button/MagicButton"));
                Engine.Run(2f);
                const string shop = "MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/Content/DefaultMagicShop(Clone)/";
                var buy = UiInspector.Find(shop + "ProductsSlot/ShopProductsListViewPrefab/ShopProductPrefab 2_magic_2/Button");
                UiInspector.Tap(buy);
                Engine.Run(2f);
                Assert.Equal(0, Magic());
                // A declined purchase leaves the buy button usable.
                Assert.True(buy.GetComponent<UnityEngine.UI.Button>().interactable);
                Assert.Empty(exceptions.Where(e => e.Contains("NullReferenceException")));
            }
            finally
            {
                // Unhooked so later tests' logs don't reach this list.
                UnityEngine.Application.logMessageReceived -= atLog;
            }
        }

        [Fact]
        public void OpeningTheMagicShopIsTracked()
        {
            BootIntoARound();
            SpendAllMagic();
            var opened = new System.Collections.Generic.List<string>();
            // Only "Open" actions are collected, by their category.
            EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, e => { if (e.action == "Open") opened.Add(e.category); });
            UiInspector.Tap(UiInspector.Find(MenuBar + "board_magic_button/MagicButton"));
            Engine.Run(2f);
            Assert.Contains("Default shop", opened);
        }

        [Fact]
        public void TheWelcomeGiftIsGrantedOnceFromItsAlertIconWhichThenOffersTheWelcomePackageUnpaid()
        {
            BootIntoARound();
            PlayerStorageTowerBase storage = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            // A new player out of magic after five rounds.
            storage.TotalRoundsPlayed = 5;
            SpendAllMagic();

            UiInspector.Tap(UiInspector.Find(MenuBar + "alert_icon_slot/Default"));
            Engine.Run(2f);
            // The gift's 2 magic are granted as the modal opens, before the claim.
            Assert.Equal(2, Magic());
            Assert.Equal("Claim reward", UiInspector.Find(Gift + "WelcomeGiftModal(Clone)/ClaimButton/Text").GetComponent<UnityEngine.UI.Text>().text);
            // Claiming flies the magic into the modal's balance, then the modal closes.
            UiInspector.Tap(UiInspector.Find(Gift + "WelcomeGiftModal(Clone)/ClaimButton"));
            Engine.Run(5f);
            Assert.Null(UiInspector.Find(Gift + "WelcomeGiftModal(Clone)"));

            // Out of magic again, the icon offers the welcome package, not the gift: one package,
            // bought unpaid.
            SpendAllMagic();
            UiInspector.Tap(UiInspector.Find(MenuBar + "alert_icon_slot/Default"));
            Engine.Run(2f);
            Assert.Null(UiInspector.Find(Gift + "WelcomeGiftModal(Clone)"));
            const string offer = "MHNavManager/CanvasModal/modal_welcome_package/modal_base(Clone)/Content/WelcomePackageShop(Clone)/";
            Assert.Equal("15 Magic", UiInspector.Find(offer + "QuantityText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("$1.99", UiInspector.Find(offer + "BuyButton/PriceText").GetComponent<UnityEngine.UI.Text>().text);
            UiInspector.Tap(UiInspector.Find(offer + "BuyButton"));
            Engine.Run(2f);
            // Not approved, so no magic is granted and the button stays usable.
            Assert.Equal(0, Magic());
            Assert.True(UiInspector.Find(offer + "BuyButton").GetComponent<UnityEngine.UI.Button>().interactable);
            UiInspector.Tap(UiInspector.Find("MHNavManager/CanvasModal/modal_welcome_package/modal_base(Clone)/CloseModalButton"));
            Engine.Run(2f);
            // The close button removes the offer.
            Assert.Null(UiInspector.Find(offer));
        }

        [Fact]
        public void TheAppUpdateGiftIsGrantedOnceToAReturningPlayer()
        {
            // The operators name this build (1.0.1) for the update gift; a player of an earlier
            // version, with two games played, starts its first round: the install's 5 magic and the
            // gift's 2.
            BootIntoARound(stats => stats.SetNumPlayedGames(2), "1.0");
            Assert.Equal("2 Magic", UiInspector.Find(Gift + "GiftModal(Clone)/QuantityText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(5 + 2, Magic());
            Assert.Equal("Claim reward", UiInspector.Find(Gift + "GiftModal(Clone)/ClaimButton/Text").GetComponent<UnityEngine.UI.Text>().text);
            // Claiming flies the magic into the modal's balance, then the modal closes.
            UiInspector.Tap(UiInspector.Find(Gift + "GiftModal(Clone)/ClaimButton"));
            Engine.Run(5f);
            Assert.Null(UiInspector.Find(Gift + "GiftModal(Clone)"));

            // A second start with the same version: no gift modal, and magic stays at the
            // install's 5 plus the gift's 2.
            BootIntoARound(null, "1.0");
            Assert.Null(UiInspector.Find(Gift + "GiftModal(Clone)"));
            Assert.Equal(5 + 2, Magic());
        }
    }
}
