using System;
using System.IO;
using System.Linq;
using AlraVex;
using GameServer;
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Board
{
    /// <summary>
    /// The CHA1 round, as the player runs it: the game boots to its main menu, a tournament is
    /// started, and the round screen is opened through the navigation channel as the flow does.
    /// </summary>
    public class CHA1RoundTests
    {
        private BaseTournamentManager tournamentManager;

        private void BootToMainMenu(bool freshData = true)
        {
            // The game's socket loops are async void: left on xunit's context, the test would wait
            // for them to end.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            if (freshData)
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "board-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
            // A returning user: the first-start practice match is behind them.
            PlayerPrefs.Reload();
            MHPlayerPrefs.SetPref("ftue_4_fin_main", 1);
            PlayerPrefs.Save();
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => tournamentManager = e.instance);
            Assert.True(Engine.RunUntil(() => tournamentManager != null));
            Engine.Run(2f);
        }

        private static Jalbelio.BoardV2.SolitaireBoardModel OpenRound()
        {
            EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.TournamentRoundScreen(Manager.ScreenType.Screen)));
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            return GameKlondikeBase.Instance.GetUserBoard();
        }

        private Jalbelio.BoardV2.SolitaireBoardModel StartRound()
        {
            BootToMainMenu();
            tournamentManager.StartNewTournament();
            return OpenRound();
        }

        [Fact]
        public void Round_is_dealt_from_the_tournament_shuffle()
        {
            var board = StartRound();
            var state = board.boardController.boardState;
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, Enumerable.Range(0, state.tableauPileCount).Select(i => state.GetPile(Pile.Type.Tableau, i).Count));
            Assert.Equal(24, state.GetPile(Pile.Type.DeckDraw).Count);
        }
    }
}
