/*
 * Drives the game end to end as xUnit facts. Simulated time moves through Engine.Run and
 * Engine.RunUntil, UI objects are found by hierarchy path and tapped or dragged through
 * Player.UiInspector, and the tests assert on the board, the tower storage, the event bus and
 * on-screen text. Before every test the constructor points GAME_DATA_DIR at a new temporary
 * directory and restarts ServerHost. Boot then starts a named game, and StartRound adds a wait for
 * the first dealt round and captures the run's storage. Many tests detect that the next round was
 * dealt when GetUserBoard returns a different board object than the one held before and
 * gameStarted is set. Calling StartRound a second time in one test boots the game again, which the
 * restart and resume tests use.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using Jalbelio.BoardV2;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Tower
{
    /// <summary>
    /// The Tower game started by the player, against the game-server stand-in.
    /// </summary>
    public class TowerJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every fact, so this runs before each test.
        /// </summary>
        public TowerJobsTests()
        {
            // A new Guid in "N" format (32 hex digits without dashes) gives each test a directory
            // name no earlier test used; the variable is set before the server is restarted and
            // before any Boot.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the saved player (the device id is the machine's) and the events of
            // another test must not carry over.
            ServerHost.Stop();
            ServerHost.Start();
        }

        /// <summary>
        /// Every test starts here, directly or through StartRound; both settings below must be in
        /// place before SceneSetup.Boot starts the game's own work. The tests pass "tower",
        /// "bistro" or "detective".
        /// </summary>
        private static void Boot(string game)
        {
            // The game's endless async work (the persistent connection) must not be awaited by
            // the test framework's context at the end of a test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // The same tower seed and deal in every run, whatever ran before (the fresh install's
            // restore from the cloud draws the seed).
            UnityEngine.Random.InitState(4);
            Player.SceneSetup.Boot(game);
        }

        /// <summary>
        /// FindObjectsOfType returns the loaded floor views, and the filter keeps only those that
        /// have a layout assigned; tests poll for a non-empty result as the sign that the tower was
        /// built.
        /// </summary>
        private static TowerFloorVM[] BuiltFloors()
        {
            return UnityEngine.Object.FindObjectsOfType<TowerFloorVM>().Where(f => f.blueprintLayout != null).ToArray();
        }

        /// <summary>
        /// Prefix of the shop modal's content; callers append a child name. Replace("Content/",
        /// "CloseModalButton") turns it into the shop modal's close button,
        /// "…/modal_base(Clone)/CloseModalButton".
        /// </summary>
        private const string Shop = "MHNavManager/CanvasModal/modal_shop/modal_base(Clone)/Content/";

        /// <summary>
        /// Prefix of the menu bar's buttons and texts; callers append the child path, for example
        /// "board_powerup_undo/UndoButton".
        /// </summary>
        private const string MenuBar = "MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/";

        /// <summary>The start, up to the first round dealt on the Tower board; the run's storage.</summary>
        private PlayerStorageTowerBase StartRound()
        {
            // Boot comes before the listener is added; the handler only assigns the captured
            // local, so storage holds whatever instance the provider event last delivered.
            Boot("tower");
            PlayerStorageTowerBase storage = null;
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            // Waits up to 30 seconds of engine time for a board instance whose game has started;
            // Assert.True fails the test if the wait runs out.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // One more second of engine time lets the work that follows the start run before the
            // caller reads the board or the storage.
            Engine.Run(1f);
            return storage;
        }

        private static Jalbelio.BoardV2.SolitaireBoardModel Board()
        {
            // Read afresh on each call, so after a new deal it returns the new board; tests that
            // keep the old reference compare it with != to see that a new round was dealt.
            return GameKlondikeBase.Instance.GetUserBoard();
        }

        /// <summary>The debug menu's "Win game": every playing card counted as sent, the round finished.</summary>
        private static Jalbelio.BoardV2.SolitaireBoardModel WinRound()
        {
            // Setting CardsSent to the number of playing cards must come before the publish, so
            // the finish handler sees every card counted as sent. The losing test publishes the
            // same event with the same two flags without this count and gets a loss.
            var board = Board();
            board.managers.playerGameData.CardsSent = board.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count;
            board.myBus.Publish(new BoardChannel.UserFinishedGame(board.player, false, true));
            return board;
        }

        /// <summary>A top card of the tableau or the discard that a foundation takes, drawing up to that many times for one.</summary>
        private static (Card card, Pile foundation) FoundationMove(int draws)
        {
            // The state object is read once; draws change its piles in place, so each pass sees
            // the current piles.
            var state = Board().boardController.boardState;
            // Pass i checks the board, and unless i equals draws it taps the draw pile and checks
            // again. draws = 60 means at most 60 taps and 61 checks; draws = 0 checks once without
            // drawing.
            for (int i = 0; ; i++)
            {
                // Tableau piles in index order come first, then the discard pile, and empty piles
                // are skipped; the first face-up top card that CanAddCards accepts for any
                // foundation is returned, so a tableau card wins over the discard.
                foreach (var pile in Enumerable.Range(0, state.tableauPileCount).Select(p => state.GetPile(Pile.Type.Tableau, p)).Append(state.GetPile(Pile.Type.DeckDiscard)).Where(p => p.Count > 0))
                    foreach (var foundation in state.GetFoundations())
                        if (pile.GetLastCard().face == Card.Face.Up && Board().boardController.cardRules.CanAddCards(new System.Collections.Generic.List<Card> { pile.GetLastCard() }, pile, foundation))
                            return (pile.GetLastCard(), foundation);
                // The check runs after the search, so the board is searched once more after the
                // last draw before giving up with (null, null).
                if (i == draws) return (null, null);
                TapDrawPile();
            }
        }

        private static void TapDrawPile()
        {
            // The draw pile's view is found through the current board's view; one second of engine
            // time follows so the draw is finished before the caller reads the piles.
            Player.UiInspector.Tap(GameKlondikeBase.Instance.GetBoardView(Board()).GetPileView(Board().boardController.boardState.GetPile(Pile.Type.DeckDraw)).gameObject);
            Engine.Run(1f);
        }

        [Fact]
        public void TheStartOpensTheTowerScreenWithFloorsBuiltFromTheBuildData()
        {
            Boot("tower");
            // Waits up to 20 seconds until at least one floor view has a layout.
            Assert.True(Engine.RunUntil(() => BuiltFloors().Length > 0, 20f));

            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/modal_slot/modal_base(Clone)/Content/TowerModal(Clone)/Tower"));
            // Single throws unless exactly one built floor is numbered 1.
            TowerFloorVM floor = BuiltFloors().Single(f => f.floorNumber == 1);
            // The first floors of a new tower come from the unlocked collections only, in a layout
            // of the build data.
            Assert.Equal("ModernCollection", floor.blueprintCollection.Slug);
            Assert.StartsWith("layout_", floor.blueprintLayout.Slug);
            Assert.NotEmpty(floor.GetComponentsInChildren<TowerContainerSlot>());
        }

        [Fact]
        public void TheTowerScreenOpensARoundDealtOnTheTowerBoard()
        {
            Boot("tower");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            Assert.IsType<GameTowerBoardV2>(GameKlondikeBase.Instance);
            var state = GameKlondikeBase.Instance.GetUserBoard().boardController.boardState;
            // Seven tableau piles, as in Klondike.
            Assert.Equal(7, state.tableauPileCount);
            int tableauCards = Enumerable.Range(0, state.tableauPileCount).Sum(i => state.GetPile(Pile.Type.Tableau, i).Count);
            int deckCards = state.GetPile(Pile.Type.DeckDraw).Count + state.GetPile(Pile.Type.DeckDiscard).Count;
            int foundationCards = Enumerable.Range(0, state.foundationPileCount).Sum(i => state.GetPile(Pile.Type.Foundation, i).Count);
            // Tableau, stock, discard and foundations together must hold 52 cards, one standard
            // deck, so the deal neither lost nor duplicated a card.
            Assert.Equal(52, tableauCards + deckCards + foundationCards);
            // The menu bar's buttons are handed the round's board.
            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/board_magic_button/MagicButton"));
        }

        [Fact]
        public void LosingARoundEndsTheRunTheFloorAndMultiplierDropAndANewRoundIsDealt()
        {
            Boot("tower");
            PlayerStorageTowerBase storage = null;
            AlraVex.Player user = null;
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            // The player object from the user manager becomes the player of the finishing event
            // published below.
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, e => user = e.instance.userPlayer);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // A run that had climbed to floor 8 with a multiplier of 4.
            storage.RoundCurrent = 8;
            storage.ScoreMultiplier = 4;
            IEndGameResult result = null;
            // Registered after the start, so result stays null until this round ends.
            Jalbelio.Events.EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, e => result = e.gameResult);
            var board = GameKlondikeBase.Instance.GetUserBoard();
            // Taken before the loss so the test can check later that this tower view was
            // destroyed.
            TowerVM tower = UnityEngine.Object.FindObjectOfType<TowerVM>();

            // The round ends with cards left on the tableau.
            board.myBus.Publish(new BoardChannel.UserFinishedGame(user, false, true));
            // The end of the round is read from the tournament round-end event, waited for up to
            // 10 seconds.
            Assert.True(Engine.RunUntil(() => result != null, 10f));

            Assert.True(result.IsAnyLose());
            // The default score settings halve the floor and divide the multiplier by one.
            Assert.Equal(4, storage.RoundCurrent);
            Assert.Equal(4, storage.ScoreMultiplier);
            // The tower screen closes after the end transition, the start flow opens a new tower
            // and deals the next round of the new run.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            // Unity overloads == so a destroyed object equals null; the tower view from before the
            // loss is gone, and the next line finds the new one.
            Assert.True(tower == null);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<TowerVM>());
        }

        [Fact]
        public void BistroWalksItsOwnFlowIntoARoundOnTheTowerBoard()
        {
            Boot("bistro");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            // Assert.IsType fails on null and on any other type, so an object of exactly this type
            // must exist in the scene.
            Assert.IsType<Jalbelio.Bistro.BistroManagerStarter>(UnityEngine.Object.FindObjectOfType<Jalbelio.Bistro.BistroManagerStarter>());
            // The bistro flow ends on the same board type as the tower flow.
            Assert.IsType<GameTowerBoardV2>(GameKlondikeBase.Instance);
            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/modal_slot/modal_base(Clone)/Content/TowerModal(Clone)"));
        }

        [Fact]
        public void DetectiveMagicStartsStraightIntoARoundWithItsDebugButtonsOnTheBoard()
        {
            Boot("detective");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            // This flow opens no tower view before the round.
            Assert.Null(UnityEngine.Object.FindObjectOfType<TowerVM>());
            GameObject magic = Player.UiInspector.Find("MHNavManager/NavigationStarter/board_magic_button/DebugMagicButtonLarge");
            Assert.NotNull(magic);
            // Assert.Same checks reference identity: the debug magic button holds the very board
            // the game started.
            Assert.Same(GameKlondikeBase.Instance.GetUserBoard(), magic.GetComponent<Jalbelio.BoardV2.Magic.MagicButtonWithQuantityBoardV2>().myBoard);
        }

        [Fact]
        public void ACardTappedToAFoundationScoresTheBaseScoreTimesTheRunsMultiplier()
        {
            PlayerStorageTowerBase storage = StartRound();
            // Set after the start and before the tap, so the move below scores 10 × 3 = 30.
            storage.ScoreMultiplier = 3;
            var board = Board();
            var state = board.boardController.boardState;
            // Draws up to 60 times to find a card a foundation takes; the NotNull below fails the
            // test if none turns up.
            var (card, foundation) = FoundationMove(60);
            Assert.NotNull(card);
            long before = storage.ScoreCurrentMemory;

            // A single tap on the card lets the game move it; the next assertion checks it landed
            // on the foundation that FoundationMove found.
            Player.UiInspector.Tap(GameKlondikeBase.Instance.GetBoardView(board).GetCardView(card).gameObject);
            Engine.Run(1f);

            Assert.True(foundation.HasCard(card));
            // TowerScoreMHModule's fundation_base_score is 10.
            Assert.Equal(before + 30, storage.ScoreCurrentMemory);
            // The menu bar's score text shows the same value in decimal form.
            Assert.Equal((before + 30).ToString(), Player.UiInspector.Find(MenuBar + "slot_text_score_area/ScoreTextContainer/Text").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void TheMenuBarsUndoAndMagicButtonsPlayOnTheTowerBoard()
        {
            StartRound();
            var state = Board().boardController.boardState;
            int stock = state.GetPile(Pile.Type.DeckDraw).Count;
            // One draw takes exactly one card from the stock.
            TapDrawPile();
            Assert.Equal(stock - 1, state.GetPile(Pile.Type.DeckDraw).Count);
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "board_powerup_undo/UndoButton"));
            Engine.Run(1f);
            // The undo puts that card back, so the stock count returns to its value before the
            // draw.
            Assert.Equal(stock, state.GetPile(Pile.Type.DeckDraw).Count);

            // The face-down tableau count before the magic button is used.
            int faceDown = state.TableauCardCount(Card.Face.Down);
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "board_magic_button/MagicButton"));
            Engine.Run(3f);
            // One use of the magic button leaves one face-down tableau card fewer; three seconds
            // give its animation time to finish.
            Assert.Equal(faceDown - 1, state.TableauCardCount(Card.Face.Down));
            // The button's quantity label shows the count left after this use.
            Assert.Equal("4", Player.UiInspector.Find(MenuBar + "board_magic_button/MagicButton/Quantity").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void AnIdleRoundShowsAHintByItself()
        {
            StartRound();
            int hints = 0;
            // Hint starts are counted on the board's own bus, so only this board's hints count.
            Board().myBus.AddListener<BoardChannel.HintAnimationStart>(this, e => hints++);
            // The auto-hint's default wait is 6 s with moves available, 10 s without.
            Assert.True(Engine.RunUntil(() => hints > 0, 20f));
        }

        [Fact]
        public void AfterAnAutoHintToDrawTheNextMoveIsHintedAgain()
        {
            StartRound();
            var board = Board();
            // The card moves are played until the round's hint is a draw.
            for (var hint = board.managers.hintManager.strategy.GetAvailableHint(); hint.type == HintPowerUp.HintType.CardMove; hint = board.managers.hintManager.strategy.GetAvailableHint())
                FollowHint(hint);
            var hints = new System.Collections.Generic.List<HintPowerUp.HintType>();
            // Registered only after the card moves, so the first recorded auto-hint is the one
            // shown on the board that has no card move left.
            board.myBus.AddListener<BoardChannel.HintAnimationStart>(this, e => hints.Add(e.type));
            Assert.True(Engine.RunUntil(() => hints.Count > 0, 20f));
            Assert.Equal(HintPowerUp.HintType.DrawCard, hints[0]);

            TapDrawPile();
            // Clearing the list before waiting checks that the auto-hint fires again after the
            // draw and does not stop after its draw hint.
            hints.Clear();
            Assert.True(Engine.RunUntil(() => hints.Count > 0, 20f));
        }

        [Fact]
        public void WinningARoundBuildsTheNextFloorRunsTheElevatorAndUnlocksItsItems()
        {
            PlayerStorageTowerBase storage = StartRound();
            int round = storage.RoundCurrent;
            bool elevator = false;
            // Set when the elevator's climb has finished, which comes after the win.
            Jalbelio.Events.EventBus.Instance.AddListener<TowerChannel.ElevatorUpFinished>(this, e => elevator = true);
            var board = WinRound();
            // The message argument names the wait that timed out.
            Assert.True(Engine.RunUntil(() => elevator, 30f), "elevator");

            // A win moves the run up exactly one floor.
            Assert.Equal(round + 1, storage.RoundCurrent);
            TowerFloorVM floor = BuiltFloors().Single(f => f.floorNumber == round + 1);
            Assert.StartsWith("layout_", floor.blueprintLayout.Slug);
            // The floor of the unlocked item's collection, its slots filled with boxes.
            Assert.Equal("ClassicCollection", floor.blueprintCollection.Slug);
            // At least one item on the new floor is a box that still waits to be unboxed.
            Assert.Contains(floor.GetComponentsInChildren<TowerItem>(), i => i.isUnboxingContainer);
            // The floor reached unlocks the achievement's item (AchievementCollection: floor 2,
            // default_chair); the next round is dealt after the elevator and the new item is
            // unboxed on the tower.
            Jalbelio.CollectibleItems.CollectibleItemStorage<TowerCollectibleItem> items = null;
            // items is read on the next line with no engine time in between, so the sticky channel
            // must call the handler during AddListener for an instance already provided; otherwise
            // the next line throws on null.
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.CollectibleItems.CollectibleItemStorage<TowerCollectibleItem>>>(this, e => items = e.instance);
            // The item is marked New before the next round is dealt.
            Assert.Equal(Jalbelio.CollectibleItems.CollectibleItem.Status.New, items.GetItem("default_chair").currentStatus);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f), "next round");
            // Waits up to 10 seconds for an item with that id to appear on the floor, replacing a
            // box.
            Assert.True(Engine.RunUntil(() => floor.GetComponentsInChildren<TowerItem>().Any(i => i.itemId == "default_chair"), 10f), "unboxing");
        }

        /// <summary>The player follows the game's hint: taps its card, the draw pile or the magic button.</summary>
        private static void FollowHint(Jalbelio.BoardV2.Hint.Hint hint)
        {
            // A missing hint fails here instead of with a null dereference below.
            Assert.NotNull(hint);
            // A card move taps the hint's first card and leaves the destination to the game's tap
            // handling; draw and deck-reset hints tap the draw pile; any other hint type uses the
            // magic button.
            if (hint.type == HintPowerUp.HintType.CardMove)
                Player.UiInspector.Tap(GameKlondikeBase.Instance.GetBoardView(Board()).GetCardView(hint.cards[0]).gameObject);
            else if (hint.type == HintPowerUp.HintType.DrawCard || hint.type == HintPowerUp.HintType.ResetDeck)
                TapDrawPile();
            else
                Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "board_magic_button/MagicButton"));
            // One second after each action lets the move finish before the next hint is asked for.
            Engine.Run(1f);
        }

        [Fact]
        public void ARoundPlayedUntilTheBoardIsClearedEndsAndAddsTheNextFloor()
        {
            PlayerStorageTowerBase storage = StartRound();
            int round = storage.RoundCurrent;
            var board = Board();
            // Once no card is face down the auto-win plays the rest.
            for (int i = 0; i < 600 && !board.managers.autoWin.isRunning; i++)
                FollowHint(board.managers.hintManager.strategy.GetAvailableHint());

            // Up to 60 seconds for the auto-win to play the remaining cards and the run to move up
            // a floor.
            Assert.True(Engine.RunUntil(() => storage.RoundCurrent == round + 1, 60f));
            // All 52 cards were sent, so the floor was reached by clearing the board and not by a
            // forced win.
            Assert.Equal(52, board.managers.playerGameData.CardsSent);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
        }

        /// <summary>The player flips the auto-win switch of the settings the menu opens, and closes them.</summary>
        private static void TapAutoWinSwitch()
        {
            // Each two-second run lets a modal open or close before the next Find; the switch tap
            // and the settings close tap come with no wait between them.
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "slot_menubar_menu_button/MenuModalButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/Content/MenuModal(Clone)/Settings"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_settings_slot/modal_base(Clone)/Content/SettingsModal(Clone)/auto_win_toggle/auto_win_toggle/Switch"));
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_settings_slot/modal_base(Clone)/CloseModalButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/CloseModalButton"));
            Engine.Run(2f);
        }

        [Fact]
        public void AutoWinSwitchedOnAfterTheLastFaceDownCardEndsTheRound()
        {
            PlayerStorageTowerBase storage = StartRound();
            int round = storage.RoundCurrent;
            var board = Board();
            var state = board.boardController.boardState;
            TapAutoWinSwitch();
            // One flip leaves the setting off, and the second flip below turns it on, so the
            // setting starts on.
            Assert.False(AlraVex.UserProfileSettings.AutoWinSetting);
            // At most 600 hints are followed, stopping as soon as no tableau card is face down.
            for (int i = 0; i < 600 && state.TableauCardCount(Card.Face.Down) > 0; i++)
                FollowHint(board.managers.hintManager.strategy.GetAvailableHint());
            // The loop ended on its condition and not on the 600 cap.
            Assert.Equal(0, state.TableauCardCount(Card.Face.Down));
            // With the setting off, the auto-win did not start even though every tableau card is
            // face up.
            Assert.False(board.managers.autoWin.isRunning);
            // The idle board shows its hints meanwhile; they send no card.
            Engine.Run(10f);

            TapAutoWinSwitch();
            Assert.True(AlraVex.UserProfileSettings.AutoWinSetting);
            // One more move after the setting is turned on; the waits below show the round then
            // finishes without more player moves.
            FollowHint(board.managers.hintManager.strategy.GetAvailableHint());

            Assert.True(Engine.RunUntil(() => storage.RoundCurrent == round + 1, 60f));
            Assert.Equal(52, board.managers.playerGameData.CardsSent);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            // The won floor is built on the tower.
            Assert.Contains(BuiltFloors(), f => f.floorNumber == round + 1);
        }

        [Fact]
        public void ACardDraggedOntoTheTopCardOfALongPileIsDropped()
        {
            StartRound();
            var board = Board();
            var hint = board.managers.hintManager.strategy.GetAvailableHint();
            // The game is played by its hints until one lays a card on a pile of nine face-up cards.
            for (int i = 0; i < 600 && !(hint.type == HintPowerUp.HintType.CardMove && hint.destination.type == Pile.Type.Tableau && hint.destination.Count - hint.destination.ValidFaceDownCount >= 9); i++)
            {
                FollowHint(hint);
                hint = board.managers.hintManager.strategy.GetAvailableHint();
            }
            Card card = hint.cards[0];
            Pile pile = hint.destination;
            var view = GameKlondikeBase.Instance.GetBoardView(board);

            // The card is dragged onto the view of the destination's top card, not onto the pile
            // itself.
            Player.UiInspector.Drag(view.GetCardView(card).gameObject, view.GetCardView(pile.GetLastCard()).gameObject);
            Engine.Run(1f);

            // Assert.Same checks the card now belongs to that exact pile object.
            Assert.Same(pile, board.boardController.boardState.GetPileForCard(card));
        }

        [Fact]
        public void ATapOnABoxOnTheTowerShowsTheAchievementThatFurnishesItsSlot()
        {
            StartRound();
            var board = WinRound();
            // The next round is dealt before the tower is read.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            // Five more seconds let the tower finish building and unboxing the new floor.
            Engine.Run(5f);
            // The next floor's slots whose items are still locked hold boxes.
            TowerItem box = BuiltFloors().Single(f => f.floorNumber == 2).GetComponentsInChildren<TowerItem>().First(i => i.isUnboxingContainer);

            Player.UiInspector.Tap(box.gameObject);
            Engine.Run(0.5f);

            // Slot a2 takes the default clock, which floor 4 unlocks.
            TowerItemPopup popup = UnityEngine.Object.FindObjectOfType<TowerItemPopup>();
            // The box's grandparent is the slot object, named a2.
            Assert.Equal("a2", box.transform.parent.parent.name);
            Assert.Equal("popup_boxes_container", popup.name);
            Assert.Equal("Floor reached", popup.nameText.text);
            // The progress reads the floor reached, 2 after one win, against the floor the
            // achievement needs, 4.
            Assert.Equal("2 / 4", popup.progressText.text);
        }

        [Fact]
        public void TheRoundOfTheFourthFloorStartsWithoutError()
        {
            PlayerStorageTowerBase storage = StartRound();
            // Set to 3 so that the forced win takes the run to floor 4.
            storage.RoundCurrent = 3;
            var errors = new System.Collections.Generic.List<string>();
            // Only messages logged as exceptions are collected.
            Application.LogCallback atLog = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += atLog;
            try
            {
                var board = WinRound();
                Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            }
            finally
            {
                // The handler is removed in finally, so it does not outlive this test even when an
                // assertion above fails.
                Application.logMessageReceived -= atLog;
            }

            // The Tower's own AI level rules: the CHA1 tournament's per-round modifier (rounds 1 to
            // 3 only) takes no part.
            Assert.Equal(4, storage.RoundCurrent);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheMenuBarsMenuButtonOpensTheMenuAndItsSettings()
        {
            StartRound();
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "slot_menubar_menu_button/MenuModalButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/Content/MenuModal(Clone)/Settings"));
            Engine.Run(2f);
            // The settings modal opened, since its auto-hint toggle is found.
            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_settings_slot/modal_base(Clone)/Content/SettingsModal(Clone)/auto_hint_toggle/auto_hint_toggle"));
        }

        [Fact]
        public void TheMenusSendUsFeedbackOpensItsModalWhichTheCloseButtonCloses()
        {
            StartRound();
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "slot_menubar_menu_button/MenuModalButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/Content/MenuModal(Clone)/SendUsFeedback"));
            Engine.Run(2f);
            // Path of the feedback modal's slot; content and close button sit under it.
            const string Modal = "MHNavManager/CanvasModal/send_us_feedback_slot/modal_base(Clone)/";
            Assert.NotNull(Player.UiInspector.Find(Modal + "Content/SendUsFeedbackModal(Clone)"));

            Player.UiInspector.Tap(Player.UiInspector.Find(Modal + "CloseModalButton"));
            Engine.Run(2f);
            // After the close tap, the modal's content is no longer in the hierarchy.
            Assert.Null(Player.UiInspector.Find(Modal + "Content/SendUsFeedbackModal(Clone)"));
        }

        [Fact]
        public void TheFeedbacksSendButtonIsTrackedOnceAndClosesTheModal()
        {
            StartRound();
            int sent = 0;
            // Only tracking events whose action and label both match exactly are counted; other
            // tracking events are ignored.
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.TrackingChannel.LogEvent>(this, e => { if (e.action == "Send us feedback" && e.label == "Send") sent++; });
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "slot_menubar_menu_button/MenuModalButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/Content/MenuModal(Clone)/SendUsFeedback"));
            Engine.Run(2f);
            const string Modal = "MHNavManager/CanvasModal/send_us_feedback_slot/modal_base(Clone)/Content/SendUsFeedbackModal(Clone)";

            Player.UiInspector.Tap(Player.UiInspector.Find(Modal + "/SendButton"));
            Engine.Run(2f);
            // Exactly one send event, so one tap is tracked once and not more.
            Assert.Equal(1, sent);
            // The send tap also closed the modal.
            Assert.Null(Player.UiInspector.Find(Modal));
        }

        [Fact]
        public void TheMenusLeaderboardIsTitledAndExplainedAsTheDailyBoard()
        {
            StartRound();
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "slot_menubar_menu_button/MenuModalButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/Content/MenuModal(Clone)/Leaderboard"));
            const string Modal = "MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/Modal(Clone)/";
            // The info text appears after a load, so the test waits up to 10 seconds for it
            // instead of using a fixed delay.
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Find(Modal + "Ranks/Ranks/Info/leaderboard_info/Text") != null, 10f));

            Assert.Equal("Daily leaderboard", Player.UiInspector.Find(Modal + "Title").GetComponent<UnityEngine.UI.Text>().text);
            Assert.StartsWith("Climb the tower today", Player.UiInspector.Find(Modal + "Ranks/Ranks/Info/leaderboard_info/Text").GetComponent<UnityEngine.UI.Text>().text);
            // No round won yet: the no-wins view says so.
            Engine.Run(1f);
            // The no-wins view is read one second after the info text first appears.
            Assert.StartsWith("No wins yet", Player.UiInspector.Find(Modal + "Ranks/Ranks/NoWins/leaderboard_no_wins/Text").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void TheCollectionShowsTheItemAnAchievementUnlockedAndNoOther()
        {
            StartRound();
            var board = WinRound();
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            var errors = new System.Collections.Generic.List<string>();
            // Only errors logged while the menu and the collection open are collected; errors
            // during the win above are not.
            Application.LogCallback atLog = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += atLog;
            try
            {
                Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "slot_menubar_menu_button/MenuModalButton"));
                Engine.Run(2f);
                Player.UiInspector.Tap(Player.UiInspector.Find("MHNavManager/CanvasModal/extended_menu_slot/modal_base(Clone)/Content/MenuModal(Clone)/CollectionButton/CollectionButton"));
                Engine.Run(3f);
            }
            finally
            {
                Application.logMessageReceived -= atLog;
            }

            // Floor 2 unlocked the default chair: its achievement's cell holds the chair alone.
            AchievementCell cell = UnityEngine.Object.FindObjectsOfType<AchievementCell>().Single(c => c.itemHolder.GetComponentInChildren<TowerItem>()?.itemId == "default_chair");
            // That holder holds the chair and no other item.
            Assert.Single(cell.itemHolder.GetComponentsInChildren<TowerItem>());
            Assert.Empty(errors);
        }

        [Fact]
        public void TheRunsStatsAreKeptAndSyncedAndTheTowerComesBackFurnished()
        {
            PlayerStorageTowerBase storage = StartRound();
            var board = WinRound();
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            // Three more seconds let the run's stats be saved and synced before the restart.
            Engine.Run(3f);

            // The game started again on this device: the run goes on at floor 2, the floor built
            // with its furniture, and the cloud document holds the tower stats.
            storage = StartRound();
            Assert.Equal(2, storage.RoundCurrent);
            Assert.Equal(1, storage.TotalRoundsPlayed);
            TowerFloorVM floor = BuiltFloors().Single(f => f.floorNumber == 2);
            // The floor holds at least one item whose id does not begin with arch_.
            Assert.Contains(floor.GetComponentsInChildren<TowerItem>(), i => !i.itemId.StartsWith("arch_"));
            Jalbelio.CIL.CILManager cil = null;
            // As with items in the elevator test, cil is read right after AddListener, so the
            // handler must run during registration.
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<Jalbelio.CIL.CILManager>>(this, e => cil = e.instance);
            // The cloud document's fields under the tower key match the storage: round 2 and one
            // round played.
            Assert.Equal(2, cil.currentDocument.projectFields[PlayerStorageTowerCacheAndCIL.cilDocumentKey]["round"].AsInt);
            Assert.Equal(1, cil.currentDocument.projectFields[PlayerStorageTowerCacheAndCIL.cilDocumentKey]["total_rounds_played"].AsInt);
        }

        [Fact]
        public void ARoundLeftToTheBackgroundIsSavedAndResumedAfterARestart()
        {
            StartRound();
            var state = Board().boardController.boardState;
            // Three draws move cards from the stock to the discard, so a resumed round differs
            // from a new deal.
            for (int i = 0; i < 3; i++) TapDrawPile();
            int stock = state.GetPile(Pile.Type.DeckDraw).Count, discard = state.GetPile(Pile.Type.DeckDiscard).Count;
            // Five seconds in the background, during which the round is saved.
            Engine.Background(5f);

            // The restart must restore the piles' counts instead of dealing again.
            StartRound();
            state = Board().boardController.boardState;
            Assert.Equal(stock, state.GetPile(Pile.Type.DeckDraw).Count);
            Assert.Equal(discard, state.GetPile(Pile.Type.DeckDiscard).Count);
        }

        [Fact]
        public void ARoundSavedBeforeTheAppDiedInItsNextSaveIsResumedFromTheBackup()
        {
            StartRound();
            var state = Board().boardController.boardState;
            for (int i = 0; i < 3; i++) TapDrawPile();
            int stock = state.GetPile(Pile.Type.DeckDraw).Count, discard = state.GetPile(Pile.Type.DeckDiscard).Count;
            Engine.Background(5f);
            // The file the saved board state is written to.
            string saved = Path.Combine(Application.persistentDataPath, "boardStateLocalStorageKey.dat");
            // Waits up to 5 seconds for the file to exist and hold data.
            Assert.True(Engine.RunUntil(() => File.Exists(saved) && new FileInfo(saved).Length > 0, 5f));
            Engine.Run(1f);
            // The next save moved the file to its backup, then the app died before writing.
            File.Move(saved, Path.ChangeExtension(saved, ".bck"), true);

            // The restart finds no main file, so matching counts show the round was read from the
            // backup.
            StartRound();
            state = Board().boardController.boardState;
            Assert.Equal(stock, state.GetPile(Pile.Type.DeckDraw).Count);
            Assert.Equal(discard, state.GetPile(Pile.Type.DeckDiscard).Count);
        }

        [Fact]
        public void TheStartAndAResumeActivateTheAppForFacebookAppEvents()
        {
            int activations = 0;
            // Counts only log lines equal to the app-activation text; any other line adds 0.
            Application.LogCallback atLog = (text, stack, type) => activations += text == "[Facebook stand-in] app activated" ? 1 : 0;
            Application.logMessageReceived += atLog;
            try
            {
                StartRound();
                // The start activates the app once.
                Assert.Equal(1, activations);
                Engine.Background(5f);
                // The return from the background plus one second of engine time adds the second
                // activation.
                Engine.Run(1f);
            }
            finally
            {
                Application.logMessageReceived -= atLog;
            }
            // Read after the handler was removed; the count no longer changes.
            Assert.Equal(2, activations);
        }

        [Fact]
        public void AReshuffleDealsTheSameFloorAgainWithAnotherShuffle()
        {
            PlayerStorageTowerBase storage = StartRound();
            int round = storage.RoundCurrent;
            // The shuffle id before the reshuffle, compared below.
            int shuffle = storage.ShuffleID;
            var board = Board();

            // The player spends the reshuffle a new player owns in the shop the reshuffle button opens.
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "board_powerup_reshuffle/ReshuffleButton"));
            Engine.Run(2f);
            Player.UiInspector.Tap(Player.UiInspector.Find(Shop + "ReshuffleShop(Clone)/UseReshuffle"));
            // The reshuffle deals a new board object for the same floor.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));

            Assert.Equal(round, storage.RoundCurrent);
            Assert.NotEqual(shuffle, storage.ShuffleID);
            // The reshuffle does not count as a round played, and one reshuffle is recorded as
            // used.
            Assert.Equal(0, storage.TotalRoundsPlayed);
            Assert.Equal(1, storage.TotalReshuffleUsed);
        }

        [Fact]
        public void TheMagnetSendsThePlayableCardsToTheFoundationsByItself()
        {
            // The magnet is a remote setting, off in the build's bundle: the operators' split test
            // turns it on.
            ServerHost.Current.AddSplitTest("magnet", new System.Collections.Generic.Dictionary<string, string> { ["magnetmhmodule_has_magnet_setting"] = "true" });
            // The split test is added before Boot, so the game sees the setting from its start.
            Boot("tower");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            var state = Board().boardController.boardState;
            int sent = state.GetFoundations().Sum(f => f.Count);
            // One second gives the magnet time to act; FoundationMove(24) then taps the draw pile
            // up to 24 times, and finding no move after any of those draws shows the magnet sent
            // every card a foundation took.
            Engine.Run(1f);

            // Whatever the draws turn up, no card a foundation takes is left for the player.
            Assert.Equal((null, null), FoundationMove(24));
            // More cards are on the foundations than right after the start, so the magnet sent at
            // least one.
            Assert.True(state.GetFoundations().Sum(f => f.Count) > sent);
        }

        [Fact]
        public void GivingUpThroughTheNewGameShopEndsTheRun()
        {
            PlayerStorageTowerBase storage = StartRound();
            storage.RoundCurrent = 6;
            // From floor 6 with a multiplier of 5, the shop should show floor 6 / 2 = 3 and
            // multiplier 5 / 1 = 5.
            storage.ScoreMultiplier = 5;
            var board = Board();
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "NewGameButton"));
            Engine.Run(2f);

            // The shop tells where a give-up leaves the run: the default score settings halve the
            // floor, divide the multiplier by one and start the score again from zero.
            TowerGiveUpInfo info = UnityEngine.Object.FindObjectOfType<TowerGiveUpInfo>();
            Assert.Equal("Floor 3", info.floorAfterGiveUp.text);
            Assert.Equal("Score: 0", info.scoreAfterGiveUp.text);
            Assert.Equal("Multiplier: 5", info.multiplierAfterGiveUp.text);
            // Describe lists the hierarchy as rows whose first space-separated word is a path; the
            // quit button's full path is found by its ending instead of being written out.
            string quit = Player.UiInspector.Describe().Select(row => row.Split(' ')[0]).First(path => path.EndsWith("NewGameShopModal(Clone)/Background/QuitButton"));
            Player.UiInspector.Tap(Player.UiInspector.Find(quit));
            // The reshuffle offered instead is refused.
            Engine.Run(2f);
            // After the quit, the shop offers a second reshuffle.
            Assert.NotNull(Player.UiInspector.Find(Shop + "SecondReshuffleShop(Clone)"));
            // Closing that shop refuses the reshuffle and lets the give-up go ahead.
            Player.UiInspector.Tap(Player.UiInspector.Find(Shop.Replace("Content/", "CloseModalButton")));

            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            // One give-up is recorded and the run goes on at the floor the shop showed.
            Assert.Equal(1, storage.TotalGaveUp);
            Assert.Equal(3, storage.RoundCurrent);
        }

        [Fact]
        public void AQuitTappedAsTheNewGameShopOpensIsIgnored()
        {
            StartRound();
            var board = Board();
            int newGames = 0;
            Jalbelio.Events.EventBus.Instance.AddListener<GameChannel.NewGameSinglePlayerPressed>(this, e => newGames++);
            Player.UiInspector.Tap(Player.UiInspector.Find(MenuBar + "NewGameButton"));
            // Only 0.1 seconds pass before the quit tap, inside the dialog's first half second.
            Engine.Run(0.1f);

            // Within the dialog's first half second a quit neither closes it nor starts a new game.
            string quit = Player.UiInspector.Describe().Select(row => row.Split(' ')[0]).First(path => path.EndsWith("NewGameShopModal(Clone)/Background/QuitButton"));
            Player.UiInspector.Tap(Player.UiInspector.Find(quit));
            Engine.Run(2f);
            // No new-game event was published.
            Assert.Equal(0, newGames);
            // The same board is still in play.
            Assert.Same(board, Board());
            // The quit button is still found, so the dialog stayed open.
            Assert.NotNull(Player.UiInspector.Find(quit));
        }

        [Fact]
        public void TheRoundAfterTheFifthAsksForTheNotificationPermissionAndTheAnswerComesAtTheNextResume()
        {
            PlayerStorageTowerBase storage = StartRound();
            // Set to 5 so the forced win takes the run to floor 6.
            storage.RoundCurrent = 5;
            bool? granted = null;
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Notifications.NotificationsChannel.NotificationPermissionResponse>(this, e => granted = e.permissionGranted);
            // The permission has not been asked before this round.
            Assert.Equal(Jalbelio.Notifications.NotificationPermissionStatus.NotAsked, Jalbelio.Notifications.NotificationsProviderManager.Instance.GetNotificationPermissionStatus());

            var board = WinRound();
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != board && GameKlondikeBase.Instance.gameStarted, 30f));
            Assert.Equal(6, storage.RoundCurrent);
            // The status has changed from NotAsked, so the permission was asked after the win.
            Assert.NotEqual(Jalbelio.Notifications.NotificationPermissionStatus.NotAsked, Jalbelio.Notifications.NotificationsProviderManager.Instance.GetNotificationPermissionStatus());
            // No response event has arrived yet.
            Assert.Null(granted);

            // The permission dialog pauses the app: the answer is read when it comes back.
            Engine.Background(1f);
            // Assert.True on a nullable bool fails on null, so the response must have arrived
            // after the return from the background and granted the permission.
            Assert.True(granted);
        }
    }
}
