/*
 * Drives the CHA1 store through its shop screens and the purchase layer. Each test gets a new data
 * folder, a restarted server carrying a rewarded-ad campaign, and a booted game that has finished
 * loading its modules and its purchase packages; Dispose stops the server again. Balance reads a
 * currency through the event bus, OpenShop opens the magic shop, and Text reads a label found by
 * its hierarchy path. The tests rely on a new player who starts with 5 magic and no diamonds.
 */
using System;
using System.IO;
using System.Linq;
using AlraVex;
using DRADAFEN;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using Player;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Store
{
    /// <summary>
    /// The store jobs of CHA1 (magic and diamonds), through the shop nodes, the IAP layer and the
    /// billing stand-in as the player joins them.
    /// </summary>
    public class StoreJobsTests : IDisposable
    {
        /// <summary>The player's cloud save stays on the server: the next test gets a fresh one.</summary>
        public void Dispose()
        {
            // The constructor stops the server as well, so a test that fails before Dispose still
            // leaves the next one a new server.
            ServerHost.Stop();
        }

        public StoreJobsTests()
        {
            // A new folder per test keeps another test's saved player out of this one.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "store-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the device id is the machine's, so another test's saved player would
            // come back through the cloud save.
            ServerHost.Stop();
            // The operators' campaign that shows rewarded ads in the shop.
            ServerHost.Start().AddBanner("{\"type\":\"MOBILE_ADMOB_REWARDED\",\"url\":\"\",\"chance\":\"1\",\"slug\":\"rewarded\"," +
                "\"versions\":[{\"slug\":\"v1\",\"image\":{\"short\":\"rewarded.png\",\"size\":{\"width\":\"1\",\"height\":\"1\"}},\"zones\":[],\"packages\":{}}]," +
                "\"conditions\":{\"AND\":[{\"param\":\"sdk_version\",\"op\":\"=\",\"val\":\"" + global::CrossPromo.MHCrossPromo.VERSION + "\"}]},\"placeholders\":[\"MOBILE_REWARDED_IN_SHOP\"]}");
            // Both events must arrive: prices and packages in the shop depend on the purchase
            // layer being ready, not only on the modules.
            bool loaded = false, packages = false;
            SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            EventBus.Instance.AddListener<IAPChannel.InitReady>(this, e => packages = true);
            Assert.True(Engine.RunUntil(() => loaded && packages));
        }

        /// <summary>
        /// Publishes a currency request whose callback stores the quantity. The result stays -1 if
        /// no handler answers during Publish.
        /// </summary>
        static int Balance<T>() where T : Currency
        {
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<T>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        static string[] Texts(GameObject root)
        {
            return root.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }

        /// <summary>
        /// Hierarchy path of the default magic shop inside the shop modal. It ends with a slash so
        /// child names can be appended, as Products does for the product list.
        /// </summary>
        const string Shop = "NavigationStarter/MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/Content/DefaultMagicShop(Clone)/";
        const string Products = Shop + "ProductsSlot/ShopProductsListViewPrefab/";

        /// <summary>
        /// One second of engine time lets the modal build before any path is looked up.
        /// </summary>
        static void OpenShop()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
            Engine.Run(1f);
        }

        /// <summary>
        /// UiInspector.Find returns null for a missing path, so this throws when the label is
        /// absent.
        /// </summary>
        static string Text(string path)
        {
            return UiInspector.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void TheShopOpensWithItsPackagesAndPrices()
        {
            OpenShop();
            Assert.Equal("$9.99", Text(Products + "ShopProductPrefab 110_diamonds_10/Price"));
            Assert.Equal("$39.99", Text(Products + "ShopProductPrefab 600_diamonds_40/Price"));
            Assert.Equal("10", Text(Products + "FreePackage daily_free_nonPayer/TextQuantity"));
        }

        /// <summary>
        /// Out of magic and without diamonds enough for one magic, a new non-paying player gets the
        /// welcome shop once, then the zero shop.
        /// </summary>
        [Fact]
        public void OutOfMagicTheWelcomeShopOpensOnceThenTheZeroShop()
        {
            // Taking 5 magic from the starting 5 leaves none, and the player has no diamonds to
            // convert.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-5, CurrencyUpdateSource.InGame));
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
            Engine.Run(1f);
            var modal = "NavigationStarter/MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/";
            Assert.Equal("$0.99", Text(modal + "Content/WelcomePackagePrefab(Clone)/WelcomePackage/BuyBtn/Price"));
            // The shop is closed and given 2 seconds before it is opened again.
            UiInspector.Tap(UiInspector.Find(modal + "CloseModalButton"));
            Engine.Run(2f);

            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
            Engine.Run(1f);
            // The second opening shows the zero magic shop instead of the welcome offer.
            Assert.Equal("$9.99", Text(modal + "Content/ZeroMagicShopPrefab(Clone)/ProductsSlot/ShopProductsListViewPrefab/ShopProductPrefab 110_diamonds_10/Price"));
        }

        [Fact]
        public void APurchaseEndsUnpaidAndATestPurchaseGrantsOnce()
        {
            OpenShop();
            // Every PurchaseEnd is recorded in order; counts of 1, 2 and 3 mark the end of each
            // tap.
            var results = new System.Collections.Generic.List<PurchaseResult>();
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, e => results.Add(e.result));
            var buy = Products + "ShopProductPrefab 110_diamonds_10/Button";

            UiInspector.Tap(UiInspector.Find(buy));
            Assert.True(Engine.RunUntil(() => results.Count == 1));
            Assert.NotEqual(PurchaseResult.success, results[0]);
            // With no approval, the first purchase neither succeeds nor grants diamonds.
            Assert.Equal(0, Balance<Currency.Diamonds>());

            // Approves exactly one purchase of this product, so only the next tap succeeds.
            StandInStore.ApproveOnePurchaseForTest("110_diamonds_10");
            Engine.Run(1.5f);
            UiInspector.Tap(UiInspector.Find(buy));
            Assert.True(Engine.RunUntil(() => results.Count == 2));
            Assert.Equal(PurchaseResult.success, results[1]);
            Assert.Equal(110, Balance<Currency.Diamonds>());
            // A granted purchase records one order id.
            Assert.Single(OrderIDHistoryManager.Instance.GetLastOrderIds(10));

            Engine.Run(1.5f);
            UiInspector.Tap(UiInspector.Find(buy));
            Assert.True(Engine.RunUntil(() => results.Count == 3));
            // The third tap comes after the approval is used: the balance stays at 110 and no
            // second order id is recorded.
            Assert.Equal(110, Balance<Currency.Diamonds>());
            Assert.Single(OrderIDHistoryManager.Instance.GetLastOrderIds(10));
        }

        [Fact]
        public void DailyFreeDiamondsAreClaimedOnceUntilTheCooldownEnds()
        {
            OpenShop();
            UiInspector.Tap(UiInspector.Find(Products + "FreePackage daily_free_nonPayer/Button"));
            Engine.Run(2f);
            // Claiming the daily free package grants 10 diamonds.
            Assert.Equal(10, Balance<Currency.Diamonds>());
            Jalbelio.Diamonds.DiamondsManager diamonds = null;
            // The next line uses diamonds at once, so it relies on the listener being called
            // during AddListener.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Diamonds.DiamondsManager>>(this, e => diamonds = e.instance);
            var cooldown = diamonds.GetDailyCooldown();
            Assert.False(cooldown.CanBeClaimed());

            // With the last claim set to 86400, the cooldown lets the package be claimed again.
            cooldown.SetLastClaim(86400);
            Assert.True(cooldown.CanBeClaimed());
        }

        [Fact]
        public void DiamondsAreConvertedToMagicWithTheSlider()
        {
            // 110 diamonds on top of the starting 5 magic.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(110, CurrencyUpdateSource.Purchase));
            OpenShop();
            var slider = Shop + "ConvertSliderSlot/ConversionSlider/";
            int magic = int.Parse(Text(slider + "Description/Movable/MagicQuantity"));
            int diamonds = int.Parse(Text(slider + "Description/Movable/DiamondsQuantity"));
            // The slider's starting position must offer some magic for at most the 110 diamonds
            // held.
            Assert.True(magic > 0 && diamonds > 0 && diamonds <= 110);

            UiInspector.Tap(UiInspector.Find(slider + "ConvertButton"));
            Engine.Run(2f);
            // Example: a slider showing 10 magic for 30 diamonds leaves 15 magic and 80 diamonds.
            Assert.Equal(5 + magic, Balance<Currency.Magic>());
            Assert.Equal(110 - diamonds, Balance<Currency.Diamonds>());
        }

        [Fact]
        public void ARoundOutOfMagicOffersDiamondsToMagicFromTheMagicButton()
        {
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(110, CurrencyUpdateSource.Purchase));
            // Magic drops to zero while 110 diamonds are available for a conversion.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-5, CurrencyUpdateSource.InGame));
            BaseTournamentManager tournaments = null;
            // As with the diamonds manager, tournaments is set during AddListener and used on the
            // next line.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => tournaments = e.instance);
            tournaments.StartNewTournament();
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.TournamentRoundScreen(Jalbelio.Navigation.Manager.ScreenType.Screen)));
            // The second argument allows up to 30 seconds for the round to start.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            // With no magic left, the round's magic button opens the conversion modal.
            UiInspector.Tap(GameKlondikeBase.Instance.transform.Find("Buttons/MagicButton").gameObject);
            Engine.Run(2f);
            var slider = "NavigationStarter/MHNavManager/CanvasModal/modal_convert_during_round/modal_base(Clone)/Content/ConvertDuringRoundModal(Clone)/ConvertSliderSlot/ConversionSlider/";
            int magic = int.Parse(Text(slider + "Description/Movable/MagicQuantity"));
            UiInspector.Tap(UiInspector.Find(slider + "ConvertButton"));
            Engine.Run(3f);
            // Magic started at zero, so the balance equals the amount the slider showed.
            Assert.Equal(magic, Balance<Currency.Magic>());
            // After converting, the modal's slider is gone from the hierarchy.
            Assert.Null(UiInspector.Find(slider));
        }


        [Fact]
        public void ThePiggyBankFillsWithRoundWins()
        {
            BaseTournamentManager tournaments = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => tournaments = e.instance);
            tournaments.StartNewTournament();
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(new RoundResult(ResultType.Won, 100)));
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(new RoundResult(ResultType.Won, 100)));
            // The first win is in round 1, the tournament then moves to round 2.
            Assert.Equal(1 + 2, Balance<Currency.PiggyBank>());

            // The piggy bank's offer takes the daily free package's place once that is claimed;
            // buying it moves the piggy bank's diamonds to the balance.
            OpenShop();
            // The daily free package is claimed first, giving 10 diamonds, so that the piggy
            // bank's offer shows.
            UiInspector.Tap(UiInspector.Find(Products + "FreePackage daily_free_nonPayer/Button"));
            Engine.Run(2f);
            var piggy = Products + "PiggyBankProductPrefab 1_piggybank_2/";
            // The offer shows the 3 diamonds collected from the two wins.
            Assert.Equal("3", Text(piggy + "TextQuantity"));
            StandInStore.ApproveOnePurchaseForTest("1_piggybank_2");
            UiInspector.Tap(UiInspector.Find(piggy + "Button"));
            Engine.Run(2f);
            // 10 from the daily package plus 3 from the piggy bank.
            Assert.Equal(10 + 3, Balance<Currency.Diamonds>());
            Assert.Equal(0, Balance<Currency.PiggyBank>());
        }

        [Fact]
        public void ARewardedAdGrantsDiamondsWithinTheDailyLimit()
        {
            // Nine of the day's ten ads were watched; the free package of the day is claimed.
            MHPlayerPrefs.SetPref("ads_free_unix", DateTimeUtil.GetUnixTimestampDate());
            // Stamping today's date together with 9 watched ads leaves one ad for today.
            MHPlayerPrefs.SetPref("ads_free_watched", 9);
            OpenShop();
            UiInspector.Tap(UiInspector.Find(Products + "FreePackage daily_free_nonPayer/Button"));
            Engine.Run(2f);
            // Replacing the content part of Shop with "CloseModalButton" gives the close button of
            // the same modal.
            UiInspector.Tap(UiInspector.Find(Shop.Replace("Content/DefaultMagicShop(Clone)/", "CloseModalButton")));
            Engine.Run(2f);

            OpenShop();
            UiInspector.Tap(UiInspector.Find(Products + "FreePackage ads_free_nonPayer/Button"));
            // Five seconds let the rewarded ad play out and grant its reward.
            Engine.Run(5f);
            // 10 from the daily package plus 1 from the ad.
            Assert.Equal(10 + 1, Balance<Currency.Diamonds>());
            UiInspector.Tap(UiInspector.Find(Shop.Replace("Content/DefaultMagicShop(Clone)/", "CloseModalButton")));
            Engine.Run(2f);
            OpenShop();
            // With the day's ads used up, the ad package is no longer listed.
            Assert.Null(UiInspector.Find(Products + "FreePackage ads_free_nonPayer"));
        }
    }
}
