using System;
using System.IO;
using System.Linq;
using GameServer;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;
using Jalbelio.Tower.Basement.Shop;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Tower
{
    /// <summary>
    /// The Tower's dashboard events (Detective Magic, Basement, Trick-or-Treat) as the game
    /// server's schedule turns them on.
    /// </summary>
    public class TowerEventsJobsTests
    {
        private DashboardEventsManager events;

        public TowerEventsJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-events-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the saved player and the events of another test must not carry over.
            ServerHost.Stop();
            ServerHost.Start();
        }

        /// <summary>Schedules an event of the bundle, active for the next day.</summary>
        private static void ScheduleEvent(string bundle, string options = "")
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            ServerHost.Current.AddEvent("{\"name\":\"" + bundle + "\",\"slug\":\"" + bundle + "_test\",\"active\":true,\"options\":{\"start_datetime\":" + (now - 3600) +
                ",\"end_datetime\":" + (now + 23 * 3600) + ",\"duration\":24,\"preevent_duration\":0,\"functionality_bundle\":\"" + bundle +
                "\",\"eligible_payer_status\":\"\",\"eligible_platforms\":[\"android\"],\"activeevent_popup\":true" + options + "}}");
        }

        private void Boot(string game, int seed = 1)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // The same deal in every run, whatever ran before: some deals leave the basement
            // round's stock empty, with no card to draw.
            UnityEngine.Random.InitState(seed);
            Player.SceneSetup.Boot(game);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, e => events = e.instance);
        }

        private static int Magic()
        {
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        /// <summary>
        /// The first round is on the tower; closing the event's popup at its start moves the
        /// player into the event, whose tower screen and round open anew. The event tower's
        /// current floor, built in its own floor slots.
        /// </summary>
        private TowerFloorVM MoveIntoEvent(string bundle, string floorSlots, string options = "", int seed = 1)
        {
            ScheduleEvent(bundle, options);
            Boot("tower", seed);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            GameKlondikeBase towerRound = GameKlondikeBase.Instance;
            const string closePopup = "MHNavManager/CanvasModal/modal_dashboard_event_popup/modal_base(Clone)/CloseModalButton";
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Find(closePopup) != null, 10f));
            Engine.Run(1f);
            Player.UiInspector.Tap(Player.UiInspector.Find(closePopup));
            Assert.True(Engine.RunUntil(() => BasementPlayerStorage.Instance.IsActive() && GameKlondikeBase.Instance != towerRound && GameKlondikeBase.Instance.gameStarted, 30f));
            return UnityEngine.Object.FindObjectsOfType<TowerFloorVM>().Single(f => f.blueprintLayout != null && f.floorNumber == BasementPlayerStorage.Instance.round && f.transform.parent.parent.name == floorSlots);
        }

        [Fact]
        public void DetectiveMagicOffersThreeHiddenCardsAndPlaysThePickedOne()
        {
            ScheduleEvent("magic_discover");
            Boot("detective");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted && events != null && events.IsEventActive("magic_discover"), 30f));
            int magic = Magic();

            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/NavigationStarter/board_magic_button/DebugMagicButtonLarge"));
            DetectiveMagicModal modal = null;
            Assert.True(Engine.RunUntil(() => (modal = UnityEngine.Object.FindObjectOfType<DetectiveMagicModal>()) != null && modal.cardsButton[0].interactable, 5f));
            var state = GameKlondikeBase.Instance.GetUserBoard().boardController.boardState;
            Card picked = state.GetCard(modal.cardSlots[0].GetComponentInChildren<CardView>().myCard);
            Assert.Equal(Card.Face.Down, picked.face);

            Player.UiInspector.Tap(modal.cardsButton[0].gameObject);
            Assert.True(Engine.RunUntil(() => picked.face == Card.Face.Up, 5f));
            Assert.Equal(magic - 1, Magic());
        }
    
        [Fact]
        public void DetectiveMagicsFirstUseInTheTowerIsFreeAfterItsTutorial()
        {
            ScheduleEvent("magic_discover");
            Boot("tower");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // Closing the event's popup at the round's start opens the tutorial, which holds the
            // magic button.
            const string closePopup = "MHNavManager/CanvasModal/modal_dashboard_event_popup/modal_base(Clone)/CloseModalButton";
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Find(closePopup) != null, 10f));
            Engine.Run(1f);
            Player.UiInspector.Tap(Player.UiInspector.Find(closePopup));
            DetectiveMagicFTUEModal tutorial = null;
            Assert.True(Engine.RunUntil(() => (tutorial = UnityEngine.Object.FindObjectOfType<DetectiveMagicFTUEModal>()) != null && tutorial.newMagicHolder.childCount > 0, 10f));
            int magic = Magic();

            Player.UiInspector.Tap(tutorial.newMagicHolder.GetChild(0).gameObject);
            DetectiveMagicModal modal = null;
            Assert.True(Engine.RunUntil(() => (modal = UnityEngine.Object.FindObjectOfType<DetectiveMagicModal>()) != null && modal.cardsButton[0].interactable, 5f));
            var state = GameKlondikeBase.Instance.GetUserBoard().boardController.boardState;
            Card picked = state.GetCard(modal.cardSlots[0].GetComponentInChildren<CardView>().myCard);
            Player.UiInspector.Tap(modal.cardsButton[0].gameObject);
            Assert.True(Engine.RunUntil(() => picked.face == Card.Face.Up, 5f));
            Assert.Equal(magic, Magic());
            Assert.True(((DetectiveMagicEventManager)events.GetEventInternalManager("magic_discover")).IsFTUEComplete());
        }

        [Fact]
        public void TheBasementTowerDealsALightCardWhoseLampRestoresPowerAndOffersAnUnpaidRefillWhenPowerRunsOut()
        {
            // The basement's round deals a light card into the tableau; the tower screen under it
            // is the basement's, its current floor furnished from the basement collections.
            TowerFloorVM floor = MoveIntoEvent("basement_1_regular", "BasementFloors");
            Assert.Equal("BasementCollection", floor.blueprintCollection.Slug);
            Assert.Equal("BasementArchitectureCollection", floor.blueprintArchitectureCollection.Slug);
            BasementPlayerStorage storage = BasementPlayerStorage.Instance;
            var board = GameKlondikeBase.Instance.GetUserBoard();
            var state = board.boardController.boardState;
            LightCard light = state.GetTableauPiles().SelectMany(p => p.cards).Select(c => c.AsLightCard).Single(c => c != null);
            Assert.Equal(Card.Face.Down, light.face);
            Assert.Equal(-1, storage.healthPoints);

            // The light card is turned up where it lies: its tip shows, and once closed the card
            // flies to the light deck and the first floor's lamp fills the power.
            board.ProcessMovePayload(MovePayload.TurnFaceUp(light, state.GetPileForCard(light)));
            BasementTutorialPopupModal tip = null;
            Assert.True(Engine.RunUntil(() => (tip = UnityEngine.Object.FindObjectOfType<BasementTutorialPopupModal>()) != null && tip.popupButton.interactable, 5f));
            Player.UiInspector.Tap(tip.popupButton.gameObject);
            Assert.True(Engine.RunUntil(() => !GameKlondikeBase.Instance.gamePaused, 5f));
            Assert.Equal(LightCard.LightType.Lamp, light.lightType);
            Assert.Same(state.GetPile(Pile.Type.LightDeck), state.GetPileForCard(light));
            Assert.Equal(storage.maxHealthPoints, storage.healthPoints);

            // On floor 10 each card drawn costs power. With the power tips done and power for one
            // draw left, a draw empties it and the refill shop opens.
            MHPlayerPrefs.SetPref("basementPowerFtueStepKey", 3);
            storage.round = 10;
            storage.healthPoints = storage.powerLoss;
            Card top = state.GetPile(Pile.Type.DeckDraw).GetLastCard();
            CardView topView = null;
            Assert.True(Engine.RunUntil(() => (topView = UnityEngine.Object.FindObjectsOfType<CardView>().FirstOrDefault(v => v.myCard == top)) != null, 5f));
            Player.UiInspector.Tap(topView.gameObject);
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<PowerShopModal>() != null, 5f));
            Assert.Equal(0, storage.healthPoints);

            // The refills for the player's paying status are listed; a purchase ends unpaid.
            const string refill = "MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/Content/PowerShop(Clone)/ProductsSlot/ShopProductsListViewPrefab/ShopProductPrefab refill_power_2/";
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Find(refill + "Button") != null, 5f));
            Assert.Equal("$1.99", Player.UiInspector.Find(refill + "Price").GetComponent<UnityEngine.UI.Text>().text);
            Player.UiInspector.Tap(Player.UiInspector.Find(refill + "Button"));
            Engine.Run(2f);
            Assert.Equal(0, storage.healthPoints);
        }

        /// <summary>The basement's event label in the round opens the inventory.</summary>
        [Fact]
        public void TheBasementEventLabelOpensTheInventoryWithATilePerItem()
        {
            MoveIntoEvent("basement_1_regular", "BasementFloors", ",\"event_title_label\":true");
            DashboardEventLabel label = null;
            Assert.True(Engine.RunUntil(() => (label = UnityEngine.Object.FindObjectsOfType<DashboardEventLabel>().FirstOrDefault()) != null, 5f));
            Player.UiInspector.Tap(label.gameObject);
            BasementInventoryModal inventory = null;
            Assert.True(Engine.RunUntil(() => (inventory = UnityEngine.Object.FindObjectOfType<BasementInventoryModal>()) != null && inventory.gridContainer.GetComponentsInChildren<BasementInventoryTile>().Length == 6, 5f));
            // Before the tutorials every item is locked and tells the floor it unlocks at.
            BasementInventoryTile lamp = inventory.gridContainer.Find("Lamp Container").GetComponentInChildren<BasementInventoryTile>();
            Assert.True(lamp.lockedContainer.activeSelf);
            Assert.Equal("Unlocks at floor -1", lamp.inventoryItemLockedDetails.text);
        }

        /// <summary>
        /// Power runs out and the refill is skipped: the round is lost, and the upgrade screen
        /// after it spends the generator part on the lamp.
        /// </summary>
        [Fact]
        public void AfterALostBasementRoundTheUpgradeScreenAppliesTheChosenUpgrade()
        {
            MoveIntoEvent("basement_1_regular", "BasementFloors");
            BasementPlayerStorage storage = BasementPlayerStorage.Instance;
            var state = GameKlondikeBase.Instance.GetUserBoard().boardController.boardState;
            MHPlayerPrefs.SetPref("basementPowerFtueStepKey", 3);
            storage.round = 10;
            storage.generatorParts = 1;
            storage.healthPoints = storage.powerLoss;
            int lampTier = storage.maxHealthPointsTier;
            Card top = state.GetPile(Pile.Type.DeckDraw).GetLastCard();
            CardView topView = null;
            Assert.True(Engine.RunUntil(() => (topView = UnityEngine.Object.FindObjectsOfType<CardView>().FirstOrDefault(v => v.myCard == top)) != null, 5f));
            Player.UiInspector.Tap(topView.gameObject);
            const string closeShop = "MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/CloseModalButton";
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Find(closeShop) != null, 5f));
            Engine.Run(1f);
            Player.UiInspector.Tap(Player.UiInspector.Find(closeShop));

            const string modal = "MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/Modal(Clone)/";
            Button claim = null;
            Assert.True(Engine.RunUntil(() => (claim = Player.UiInspector.Find(modal + "Page1/Page1/ClaimRewardButton")?.GetComponent<Button>()) != null && claim.interactable, 60f));
            Assert.Equal("1 / 5", Player.UiInspector.Find(modal + "Page1/Page1/Generator/GeneratorProgressText").GetComponent<Text>().text);
            Player.UiInspector.Tap(claim.gameObject);
            // The part flies to the lamp and the charger; once input is free the player picks the lamp.
            BasementUpgradeModalPage_Second choice = null;
            Assert.True(Engine.RunUntil(() => (choice = UnityEngine.Object.FindObjectOfType<BasementUpgradeModalPage_Second>()) != null && !choice.inputBlocker.activeSelf, 10f));
            BasementUpgradeTile lamp = UnityEngine.Object.FindObjectsOfType<BasementUpgradeTile>().Single(t => t.myItem.itemType == BasementPlayerStorage.InventoryItem.Lamp);
            Assert.Equal(BasementUpgradeTile.State.Active, lamp.state);
            // The battery, still locked, tells how many parts it needs.
            BasementUpgradeTile battery = UnityEngine.Object.FindObjectsOfType<BasementUpgradeTile>().Single(t => t.myItem.itemType == BasementPlayerStorage.InventoryItem.Battery);
            Assert.Equal("You need 2 more parts for the Generator.", battery.partsRequiredText.text);
            Player.UiInspector.Tap(lamp.transform.Find("BottomButton").gameObject);
            Button upgrade = Player.UiInspector.Find(modal + "Page2/Page2/Button").GetComponent<Button>();
            Assert.True(Engine.RunUntil(() => upgrade.interactable, 5f));
            Player.UiInspector.Tap(upgrade.gameObject);
            Assert.True(Engine.RunUntil(() => storage.maxHealthPointsTier == lampTier + 1, 5f));
            // The run starts again from the first floor; with no score to keep the last page is skipped.
            Assert.Equal(1, storage.round);
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<BasementUpgradeModal>() == null, 5f));
        }

        /// <summary>With the charger owned, a won floor charges the battery by the charger's power.</summary>
        [Fact]
        public void WithTheChargerAWonFloorRefillsPower()
        {
            MoveIntoEvent("basement_1_regular", "BasementFloors");
            BasementPlayerStorage storage = BasementPlayerStorage.Instance;
            storage.round = 2;
            storage.chargerUnlocked = true;
            storage.healthPoints = storage.maxHealthPoints - storage.healthPointRegeneration - 2;
            int power = storage.healthPoints;
            AlraVex.Player user = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, e => user = e.instance.userPlayer);
            var board = GameKlondikeBase.Instance.GetUserBoard();
            board.myBus.Publish(new BoardChannel.UserFinishedGame(user, false, false, ResultType.Won));
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            Engine.Run(3f);
            Assert.Equal(power + storage.healthPointRegeneration, storage.healthPoints);
        }

        /// <summary>
        /// The event ends and the next start is in its post-event phase: its closing popup shows
        /// the best floor (house), and once it is closed the round is on the tower again.
        /// </summary>
        [Theory]
        [InlineData("basement_1_regular", "BasementFloors", "post_basement_popup", "Best floor: -1")]
        [InlineData("trick_or_treat_regular", "SidewaysFloors", "post_trick_or_treat_popup", "Best house: 1")]
        public void AfterABasementEventEndsItsPostEventPopupShowsTheBestFloor(string bundle, string floorSlots, string view, string bestFloor)
        {
            // The server keeps what it was sent in a folder, as the player's does, and its
            // operators' schedule moves on between the two starts.
            string serverData = Path.Combine(Path.GetTempPath(), "tower-events-server-" + Guid.NewGuid().ToString("N"));
            ServerHost.Stop();
            ServerHost.Start(serverData);
            MoveIntoEvent(bundle, floorSlots, ",\"postevent_duration\":24,\"postevent_popup\":true");
            ServerHost.Stop();
            string stateFile = Path.Combine(serverData, "server.json");
            var state = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(stateFile));
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            state["events"][0]["options"]["start_datetime"] = now - 25 * 3600;
            state["events"][0]["options"]["end_datetime"] = now - 3600;
            File.WriteAllText(stateFile, state.ToJsonString());
            ServerHost.Start(serverData);

            Boot("tower");
            const string popup = "MHNavManager/CanvasModal/modal_dashboard_event_popup/modal_base(Clone)/";
            string info = popup + "Content/DashboardEventPopupModal(Clone)/EventPanel/EventSlot/" + view + "/EventInfoText";
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Find(info) != null, 30f));
            Assert.Equal(bestFloor, Player.UiInspector.Find(info).GetComponent<Text>().text);
            Engine.Run(1f);
            Player.UiInspector.Tap(Player.UiInspector.Find(popup + "CloseModalButton"));
            Assert.True(Engine.RunUntil(() => !BasementPlayerStorage.Instance.IsActive() && GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
        }

        /// <summary>
        /// In this deal magic puts the Ace of Hearts on its foundation and the Two of Hearts lying
        /// on the light card follows it: the light card, turned up, flies to the light deck. The
        /// round goes on and is left to the background.
        /// </summary>
        [Fact]
        public void ABasementRoundLeftToTheBackgroundIsResumedAfterARestart()
        {
            MoveIntoEvent("basement_1_regular", "BasementFloors", "", 8);
            var board = GameKlondikeBase.Instance.GetUserBoard();
            var state = board.boardController.boardState;
            LightCard light = state.GetTableauPiles().SelectMany(p => p.cards).Select(c => c.AsLightCard).Single(c => c != null);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/board_magic_button/MagicButton"));
            Engine.Run(1f);
            Player.UiInspector.Tap(GameKlondikeBase.Instance.GetBoardView(board).GetCardView(state.GetPileForCard(light).GetLastCard()).gameObject);
            BasementTutorialPopupModal tip = null;
            Assert.True(Engine.RunUntil(() => (tip = UnityEngine.Object.FindObjectOfType<BasementTutorialPopupModal>()) != null && tip.popupButton.interactable, 5f));
            Player.UiInspector.Tap(tip.popupButton.gameObject);
            Assert.True(Engine.RunUntil(() => !GameKlondikeBase.Instance.gamePaused, 5f));
            Assert.Same(state.GetPile(Pile.Type.LightDeck), state.GetPileForCard(light));
            for (int i = 0; i < 3; i++)
            {
                Player.UiInspector.Tap(GameKlondikeBase.Instance.GetBoardView(GameKlondikeBase.Instance.GetUserBoard()).GetPileView(state.GetPile(Pile.Type.DeckDraw)).gameObject);
                Engine.Run(1f);
            }
            int discard = state.GetPile(Pile.Type.DeckDiscard).Count;
            Engine.Background(5f);
            int moves = board.managers.moveHistory.moveHistoryForStorage.movePayloadList.Count;

            Boot("tower");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            Engine.Run(1f);
            Assert.True(BasementPlayerStorage.Instance.IsActive());
            board = GameKlondikeBase.Instance.GetUserBoard();
            Assert.Equal(discard, board.boardController.boardState.GetPile(Pile.Type.DeckDiscard).Count);
            Assert.Equal(1, board.boardController.boardState.GetPile(Pile.Type.LightDeck).Count);
            // Each move is in the record once, the light card's as well.
            Assert.Equal(moves, board.managers.moveHistory.moveHistoryForStorage.movePayloadList.Count);
        }

        [Fact]
        public void TheTrickOrTreatTowerBuildsItsSidewaysLayout()
        {
            TowerFloorVM floor = MoveIntoEvent("trick_or_treat_regular", "SidewaysFloors");
            Assert.Equal("TrickOrTreatCollection", floor.blueprintCollection.Slug);
            Assert.Equal("TrickOrTreatArchitectureCollection", floor.blueprintArchitectureCollection.Slug);
        }
    }
}
