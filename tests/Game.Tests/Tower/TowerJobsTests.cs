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
        public TowerJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
        }

        private static void Boot(string game)
        {
            // The game's endless async work (the persistent connection) must not be awaited by
            // the test framework's context at the end of a test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Player.SceneSetup.Boot(game);
        }

        private static TowerFloorVM[] BuiltFloors()
        {
            return UnityEngine.Object.FindObjectsOfType<TowerFloorVM>().Where(f => f.blueprintLayout != null).ToArray();
        }

        [Fact]
        public void TheStartOpensTheTowerScreenWithFloorsBuiltFromTheBuildData()
        {
            Boot("tower");
            Assert.True(Engine.RunUntil(() => BuiltFloors().Length > 0, 20f));

            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/modal_slot/modal_base(Clone)/Content/TowerModal(Clone)/Tower"));
            TowerFloorVM floor = BuiltFloors().First();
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
            Assert.Equal(7, state.tableauPileCount);
            int tableauCards = Enumerable.Range(0, state.tableauPileCount).Sum(i => state.GetPile(Pile.Type.Tableau, i).Count);
            int deckCards = state.GetPile(Pile.Type.DeckDraw).Count + state.GetPile(Pile.Type.DeckDiscard).Count;
            int foundationCards = Enumerable.Range(0, state.foundationPileCount).Sum(i => state.GetPile(Pile.Type.Foundation, i).Count);
            Assert.Equal(52, tableauCards + deckCards + foundationCards);
            // The menu bar's buttons are handed the round's board.
            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/menubar_slot/modal_base(Clone)/Content/MenuBar(Clone)/board_magic_button/MagicButton"));
        }

        [Fact]
        public void LosingARoundEndsTheRunTheFloorAndMultiplierDrop()
        {
            Boot("tower");
            PlayerStorageTowerBase storage = null;
            AlraVex.Player user = null;
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, e => user = e.instance.userPlayer);
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // A run that had climbed to floor 8 with a multiplier of 4.
            storage.RoundCurrent = 8;
            storage.ScoreMultiplier = 4;
            IEndGameResult result = null;
            Jalbelio.Events.EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, e => result = e.gameResult);
            var board = GameKlondikeBase.Instance.GetUserBoard();

            // The round ends with cards left on the tableau.
            board.myBus.Publish(new BoardChannel.UserFinishedGame(user, false, true));
            Assert.True(Engine.RunUntil(() => result != null, 10f));

            Assert.True(result.IsAnyLose());
            // The default score settings halve the floor and divide the multiplier by one.
            Assert.Equal(4, storage.RoundCurrent);
            Assert.Equal(4, storage.ScoreMultiplier);
        }

        [Fact]
        public void BistroWalksItsOwnFlowIntoARoundOnTheTowerBoard()
        {
            Boot("bistro");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            Assert.IsType<Jalbelio.Bistro.BistroManagerStarter>(UnityEngine.Object.FindObjectOfType<Jalbelio.Bistro.BistroManagerStarter>());
            Assert.IsType<GameTowerBoardV2>(GameKlondikeBase.Instance);
            Assert.NotNull(Player.UiInspector.Find("MHNavManager/CanvasScreen/modal_slot/modal_base(Clone)/Content/TowerModal(Clone)"));
        }

        [Fact]
        public void DetectiveMagicStartsStraightIntoARoundWithItsDebugButtonsOnTheBoard()
        {
            Boot("detective");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            Assert.Null(UnityEngine.Object.FindObjectOfType<TowerVM>());
            GameObject magic = Player.UiInspector.Find("MHNavManager/NavigationStarter/board_magic_button/DebugMagicButtonLarge");
            Assert.NotNull(magic);
            Assert.Same(GameKlondikeBase.Instance.GetUserBoard(), magic.GetComponent<Jalbelio.BoardV2.Magic.MagicButtonWithQuantityBoardV2>().myBoard);
        }
    }
}
