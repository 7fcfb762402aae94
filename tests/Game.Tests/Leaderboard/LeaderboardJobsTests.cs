using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using AlraVex;
using GameServer;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Leaderboard;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Leaderboard
{
    /// <summary>
    /// The CHA1 tournament leaderboard through LeaderboardManagerTournament and the game-server
    /// stand-in.
    /// </summary>
    public class LeaderboardJobsTests : IDisposable
    {
        /// <summary>The server's clock may have been moved on: the next tests get a fresh server.</summary>
        public void Dispose() => ServerHost.Stop();

        /// <summary>
        /// These are the latest ranks from a RankUpdate. Null means none has arrived since the last
        /// reset.
        /// </summary>
        LeaderboardRanksServerData ranks;

        public LeaderboardJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "leaderboard-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the device id is the machine's, so another test's saved player would
            // come back through the cloud save.
            ServerHost.Stop();
            ServerHost.Start();
            bool loaded = false;
            SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
            // The wait is for module loading to finish, with no timeout given.
            Assert.True(Engine.RunUntil(() => loaded));
        }

        /// <summary>Another player's total score, as its own game sends it.</summary>
        static void Submit(string player, int points)
        {
            // The form is posted and its result waited on; a non-success status throws and fails
            // the test.
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "game", ConfigManager.ConfigMain.Leaderboard_game }, { "type", "tournament_weekly" }, { "ldb_id", player }, { "name", player }, { "points", points.ToString() }
            });
            client.PostAsync(ServerHost.Current.Url + "/ldb/v4/Ranks", form).Result.EnsureSuccessStatusCode();
        }


        /// <summary>
        /// The nested subclass gives the test access to GetMHModule for the tournament score
        /// module.
        /// </summary>
        class Modules : Jalbelio.Base.BelriLin
        {
            public static LeaderboardTournamentScore Score() { return GetMHModule<LeaderboardTournamentScoreMHModule>().GetLdbTournamentScore(); }
        }

        static ITournament StartTournament()
        {
            BaseTournamentManager manager = null;
            // The sticky request sets manager while the listener is added, so it can be used on
            // the next line.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(new object(), e => manager = e.instance);
            manager.StartNewTournament();
            return manager.GetCurrentTournamentModel();
        }

        static void EndRound(ITournament tournament, ResultType result, long score)
        {
            EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(new RoundResult(result, score), 1, tournament));
        }

        [Fact]
        public void AWonTournamentAddsPointsAndTheRanksComeFromTheServer()
        {
            Jalbelio.CIL.CILManager cil = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.CIL.CILManager>>(this, e => cil = e.instance);
            Assert.True(Engine.RunUntil(() => ranks != null));
            Submit("other-a", 1000);
            Submit("other-b", 1);

            // This is cleared so the wait below only sees ranks sent after this tournament.
            ranks = null;
            var tournament = StartTournament();
            EndRound(tournament, ResultType.Won, 100);
            EndRound(tournament, ResultType.Won, 200);
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(true, false, tournament));
            Assert.True(Engine.RunUntil(() => ranks != null));

            var me = ranks.GetUserRow(ranks.serverRanks);
            // The second win counts double: 100 × 1 + 200 × 2 = 500.
            Assert.Equal(100 * 1 + 200 * 2, me.points);
            // 500 puts the player between other-a's 1000 and other-b's 1.
            Assert.Equal(2, me.rank);
            // The player's leaderboard id is the id of the current CIL document.
            Assert.Equal(cil.currentDocument.cilID.ToString(), me.ldbId);
            Assert.Equal("other-a", ranks.serverRanks[0].ldbId);
            Assert.True(ranks.serverRanks.Single(r => r.ldbId == "other-b").rank > 2);
        }

        /// <summary>
        /// A won tournament's score, then a lost one's few points (the multiplier its won round
        /// reached): the board adds them to the player's total.
        /// </summary>
        [Fact]
        public void AWonTournamentThenALostOneAddUpOnTheBoard()
        {
            Assert.True(Engine.RunUntil(() => ranks != null));
            // play ends a round worth 10 and runs a second. It returns the player's total from the
            // new ranks, or -1 if none came.
            Func<ResultType, long> play = result =>
            {
                EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(new RoundResult(result, 10)));
                ranks = null;
                Engine.Run(1f);
                return ranks == null ? -1 : ranks.GetUserRow(ranks.serverRanks).points;
            };
            StartTournament();
            play(ResultType.Won);
            play(ResultType.Won);
            // Three wins at multipliers 1, 2 and 3 give 10 + 20 + 30 = 60.
            Assert.Equal(10 * 1 + 10 * 2 + 10 * 3, play(ResultType.Won));

            // The multiplier goes on growing with the next tournament's won round (4, then 5).
            StartTournament();
            play(ResultType.Won);
            // After the loss the board shows 60 + 5, adding the multiplier the second tournament's
            // won round reached.
            Assert.Equal(60 + 5, play(ResultType.Lost));
        }

        [Fact]
        public void TheScoreMultiplierGrowsOnWinsAndResetsOnALoss()
        {
            var score = Modules.Score();
            var tournament = StartTournament();
            // The multiplier starts at 1 and grows by one per win, so two wins make it 3. The
            // score is then 10 × 1 + 10 × 2 = 30.
            Assert.Equal(1, score.GetScoreMultiplier());
            EndRound(tournament, ResultType.Won, 10);
            EndRound(tournament, ResultType.Won, 10);
            Assert.Equal(3, score.GetScoreMultiplier());
            Assert.Equal(10 + 20, score.GetTournamentScore());

            // A loss resets the multiplier to 1, while the latest value reached, 3, is kept.
            EndRound(tournament, ResultType.Lost, 10);
            Assert.Equal(1, score.GetScoreMultiplier());
            Assert.Equal(3, score.GetLatestScoreMultiplier());
        }

        [Fact]
        public void AReturnFromTheBackgroundDuringATournamentKeepsTheMultiplierAtTheNextStart()
        {
            Assert.True(Engine.RunUntil(() => ranks != null));
            var tournament = StartTournament();
            // A won round raised the multiplier; the player leaves the app a moment, comes back,
            // then starts the game again.
            EndRound(tournament, ResultType.Won, 10);
            // The app spends five seconds in the background and runs two more before the restart.
            Engine.Background(5f);
            Engine.Run(2f);
            SceneSetup.Boot("cha1");
            ranks = null;
            // A listener is added again after the restart before the test waits for ranks.
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
            Assert.True(Engine.RunUntil(() => ranks != null));
            // One win raised the multiplier from 1 to 2, and it must still be 2 after the restart.
            Assert.Equal(2, Modules.Score().GetScoreMultiplier());
        }

        [Fact]
        public void TheTournamentLeaderboardShowsTheServerRanksWithThePlayersRank()
        {
            Assert.True(Engine.RunUntil(() => ranks != null));
            Submit("other-a", 1000);
            ranks = null;
            var tournament = StartTournament();
            EndRound(tournament, ResultType.Won, 100);
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(true, false, tournament));
            Assert.True(Engine.RunUntil(() => ranks != null));

            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new DrabeLia.LeaderboardTournamentScreen(Jalbelio.Navigation.Manager.ScreenType.Modal, true)));
            Engine.Run(1f);
            const string rows = "NavigationStarter/MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/LeaderboardModal(Clone)/Ranks/leaderboard_ranks_win/ElementsTopFour/leaderboard_elemets_top_four/";
            Func<string, string> text = path => UiInspector.Find(rows + path).GetComponent<UnityEngine.UI.Text>().text;
            Assert.Equal("1", text("Row1/rank_row/Rank"));
            // other-a's 1000 is shown with a thousands separator in the first row.
            Assert.Equal("1,000", text("Row1/rank_row/ScoreRight"));
            // Exactly one of the four top rows must carry the player's highlight.
            var mine = Enumerable.Range(1, 4).Single(i => UiInspector.Find(rows + "Row" + i + "/rank_row/BackgroundMe") != null);
            Assert.Equal(ranks.GetUserRow(ranks.serverRanks).rank.ToString(), text("Row" + mine + "/rank_row/Rank"));
            Assert.Equal("100", text("Row" + mine + "/rank_row/ScoreRight"));
            // Row 1 belongs to other-a, so the highlight must not be there.
            Assert.Null(UiInspector.Find(rows + "Row1/rank_row/BackgroundMe"));
        }
    
        [Fact]
        public void WithNoPointsThisWeekTheLeaderboardShowsItsFirstPlaceInTheNoWinsView()
        {
            // other-a scores before the player plays any round, so this week the player has no
            // points.
            Submit("other-a", 1000);
            // The player starts the game again: the ranks it fetches hold the other player only.
            ranks = null;
            SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
            Assert.True(Engine.RunUntil(() => ranks != null));

            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new DrabeLia.LeaderboardTournamentScreen(Jalbelio.Navigation.Manager.ScreenType.Modal, true)));
            Engine.Run(1f);
            const string noWins = "NavigationStarter/MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/LeaderboardModal(Clone)/Ranks/leaderboard_ranks_win/NoWins/leaderboard_no_wins/";
            Func<string, string> text = path => UiInspector.Find(noWins + path).GetComponent<UnityEngine.UI.Text>().text;
            Assert.False(string.IsNullOrEmpty(text("NoWins/Text")));
            Assert.Equal("1", text("FirstPlace/rank_row/Rank"));
            Assert.Equal("1,000", text("FirstPlace/rank_row/ScoreRight"));
        }

        [Fact]
        public void WithTheServerUnreachableTheLeaderboardShowsItsNoDataView()
        {
            // The game starts with its server's address at a closed port.
            var url = ServerHost.Current.Url;
            ServerHost.Stop();
            // The game is pointed at the stopped server's address, so its calls reach a closed
            // port. The setting is cleared again once the modal has opened.
            Environment.SetEnvironmentVariable(ServerHost.Setting, url);
            SceneSetup.Boot("cha1");
            Engine.Run(5f);
            var exceptions = new List<string>();
            // Only exceptions logged while the modal opens are collected, because the handler is
            // removed right after.
            UnityEngine.Application.LogCallback atLog = (text, stack, type) => { if (type == UnityEngine.LogType.Exception) exceptions.Add(text); };
            UnityEngine.Application.logMessageReceived += atLog;
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new DrabeLia.LeaderboardTournamentScreen(Jalbelio.Navigation.Manager.ScreenType.Modal, true)));
            Engine.Run(1f);
            UnityEngine.Application.logMessageReceived -= atLog;
            Environment.SetEnvironmentVariable(ServerHost.Setting, null);
            Assert.NotNull(UiInspector.Find("NavigationStarter/MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/LeaderboardModal(Clone)/Ranks/leaderboard_ranks_win/NoData/leaderboard_no_data"));
            // The no-data view must show, and no exception may have been logged while it opened.
            Assert.Empty(exceptions);
        }

        static int Magic()
        {
            int quantity = -1;
            EventBus.Instance.Publish(new Jalbelio.Currencies.CurrenciesChannel.GetAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(new Jalbelio.Currencies.CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        [Fact]
        public void TheWeeklyRewardIsClaimedOnce()
        {
            Assert.True(Engine.RunUntil(() => ranks != null));
            var tournament = StartTournament();
            EndRound(tournament, ResultType.Won, 100);
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(true, false, tournament));
            ranks = null;
            Assert.True(Engine.RunUntil(() => ranks != null));

            // A week later the game starts again: last week's first place pays its reward, shown
            // before the leaderboard (the main menu's leaderboard button).
            Engine.Run(5f);
            // The server's clock moves seven days, so the tournament just played belongs to last
            // week.
            ServerHost.Current.AdvanceClock(TimeSpan.FromDays(7));
            const string modal = "NavigationStarter/MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/LeaderboardRewardPrefabFirstPlace(Clone)";
            // reset reboots the game, waits for ranks and continues to the leaderboard meta
            // screen. It reports whether the first-place reward modal appeared within 5 seconds.
            Func<bool> reset = () =>
            {
                ranks = null;
                SceneSetup.Boot("cha1");
                EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
                Assert.True(Engine.RunUntil(() => ranks != null));
                EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Continue(new DrabeLia.AfterMenuLeaderboardMetaScreen()));
                // The start flow's screens (the splash) come first.
                bool shown = Engine.RunUntil(() => UiInspector.Find(modal) != null, 5f);
                Engine.Run(1f);
                return shown;
            };
            Assert.True(reset());
            int before = Magic();
            // The claim button is tapped twice; the reward must be paid once, 10 Magic.
            UiInspector.Tap(UiInspector.Find(modal + "/ClaimButton"));
            UiInspector.Tap(UiInspector.Find(modal + "/ClaimButton"));
            Assert.True(Engine.RunUntil(() => UiInspector.Find(modal) == null));
            Assert.Equal(before + 10, Magic());

            // A further restart shows no reward modal, and Magic stays the same.
            Assert.False(reset());
            Assert.Equal(before + 10, Magic());
        }
}
}
