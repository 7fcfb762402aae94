using System;
using System.IO;
using System.Linq;
using AlraVex;
using GameServer;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.CHA1
{
    /// <summary>
    /// The CHA1 jobs from the start, as the player runs them: the game boots on a fresh install,
    /// the flow is driven with taps, and a round ends the way the round does (BeforeStopGame,
    /// StopGame, TheGameHasFinished with the players' scores).
    /// </summary>
    public class CHA1JobsTests
    {
        private readonly ITestOutputHelper output;

        public CHA1JobsTests(ITestOutputHelper output)
        {
            this.output = output;
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "cha1-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
            bool loaded = false;
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            Assert.True(Engine.RunUntil(() => loaded));
        }

        private static bool Shows(string view)
        {
            return Player.UiInspector.Describe().Any(row => row.Contains("/" + view + "(Clone)"));
        }

        private static bool WaitFor(string view, float seconds = 20f)
        {
            return Engine.RunUntil(() => Shows(view), seconds);
        }

        private static void Tap(string pathEnd)
        {
            var row = Player.UiInspector.Describe().First(r => r.Split(' ')[0].EndsWith(pathEnd));
            Player.UiInspector.Tap(Player.UiInspector.Find(row.Split(' ')[0]));
            Engine.Step();
        }

        private static TournamentManager Tournaments()
        {
            TournamentManager manager = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(new object(), e => manager = e.instance as TournamentManager);
            return manager;
        }

        /// <summary>
        /// Ends the current round as the round does: each player's cards sent to the foundations
        /// (one point each) make the score.
        /// </summary>
        private static void EndRound(PlayerMatch match, int localCards, int opponentCards)
        {
            foreach (var player in match.GetPlayerList())
            {
                if (player.gameData == null) player.gameData = new PlayerGameData(player);
                int cards = player.isLocalPlayer ? localCards : opponentCards;
                player.gameData.trackPoints.Clear();
                for (int i = 0; i < cards; i++) player.gameData.trackPoints[new Card()] = 1;
                player.gameData.CardsSent = cards;
                player.gameData.SetPlayerScore(cards);
            }
            var result = new EndGameResult(match.GetPlayerList());
            EventBus.Instance.Publish(new GameChannel.BeforeStopGame(result));
            EventBus.Instance.Publish(new GameChannel.StopGame());
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(result));
        }

        private static string Text(string pathEnd)
        {
            var row = Player.UiInspector.Describe().FirstOrDefault(r => r.Split(' ')[0].EndsWith(pathEnd));
            return row == null || !row.Contains(" text=\"") ? null : row.Substring(row.IndexOf(" text=\"") + 7).TrimEnd('"');
        }

        private void Dump()
        {
            foreach (var row in Player.UiInspector.Describe()) output.WriteLine(row);
        }

        [Fact]
        public void FirstStartShowsTheTutorialSlidesThenPlaysThePracticeMatch()
        {
            Assert.True(WaitFor("QuestsV2Modal"));
            Tap("QuestsV2Modal(Clone)/CloseButton");
            Assert.True(WaitFor("FTUE"));
            Tap("SlidePlay/PlayButton");
            Assert.True(WaitFor("GameModal"));
            var practice = Tournaments().GetPracticeGameModel();
            Assert.NotNull(practice);
            Engine.Run(5f);
            var opponent = practice.GetPracticeMatch().GetNonLocalPlayer();
            EndRound(practice.GetPracticeMatch(), 12, 7);

            Assert.True(WaitFor("GameResults"));
            Assert.True(Engine.RunUntil(() => Text("UserTotalScore") == "12", 10f));
            Assert.Equal("7", Text("OpponentTotalScore"));
            Assert.Equal(opponent.GetFirstName(), Text("OpponentName"));
            Assert.True(WaitFor("AfterPractice"));
            Tap("AfterPractice(Clone)/Panel/StartButton");
            Engine.Run(10f);
            Dump();
        }
    }
}
