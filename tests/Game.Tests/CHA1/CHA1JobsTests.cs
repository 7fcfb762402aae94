/*
 * Runs the game's first-start and tournament flows from a fresh install. Screens are driven with
 * taps on UI rows, and rounds are ended by publishing the game's own stop events. The constructor
 * gives each test a new data directory and server, then hooks the log; AtLog records every screen
 * the navigation opens into opened, along with each exception. Tests assert on that list and clear
 * it before the part they check. PlayPractice, StartTournament, OpenTournament, PlayRound and
 * LoseRound chain into longer flows, and currency balances and managers are read through event-bus
 * requests answered by callbacks.
 */
using System;
using System.IO;
using System.Linq;
using AlraVex;
using GameServer;
using Jalbelio.Currencies;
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
    public class CHA1JobsTests : IDisposable
    {
        private readonly ITestOutputHelper output;
        /// <summary>
        /// Screen names in the order the navigation opened them, filled by AtLog. PlayRound,
        /// TapStart and several tests clear it so that assertions see only the screens opened after
        /// a given step.
        /// </summary>
        private readonly System.Collections.Generic.List<string> opened = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Texts of exception log messages, which the background theory asserts are none.
        /// </summary>
        private readonly System.Collections.Generic.List<string> exceptions = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Each test gets its own data directory and a restarted server. The log is hooked only
        /// after the modules have finished loading, so screens opened before that are not recorded.
        /// </summary>
        public CHA1JobsTests(ITestOutputHelper output)
        {
            this.output = output;
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "cha1-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: the quests' progress is the machine's device's.
            ServerHost.Stop();
            ServerHost.Start();
            bool loaded = false;
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            Assert.True(Engine.RunUntil(() => loaded));
            Application.logMessageReceived += AtLog;
        }

        public void Dispose()
        {
            // Unhooked so that later tests' log messages do not reach this instance.
            Application.logMessageReceived -= AtLog;
        }

        /// <summary>The screens the navigation opened, in order.</summary>
        private void AtLog(string text, string stack, LogType type)
        {
            // The 14-character prefix is cut off, so a message reading [NavMgr] Open FTUEScreen
            // records FTUEScreen. Meta opens are skipped.
            if (text.StartsWith("[NavMgr] Open ") && !text.StartsWith("[NavMgr] Open meta ")) opened.Add(text.Substring(14));
            if (type == LogType.Exception) exceptions.Add(text);
        }

        private static bool Shows(string view)
        {
            // Instantiated prefabs carry a (Clone) suffix, so the match is on /name(Clone)
            // anywhere in a row.
            return Player.UiInspector.Describe().Any(row => row.Contains("/" + view + "(Clone)"));
        }

        private static bool WaitFor(string view, float seconds = 20f)
        {
            // True once the view shows, false when the seconds run out first.
            return Engine.RunUntil(() => Shows(view), seconds);
        }

        private static void Tap(string pathEnd)
        {
            // First throws when no row matches, which fails the test at the tap.
            var row = Player.UiInspector.Describe().First(r => r.Split(' ')[0].EndsWith(pathEnd));
            Player.UiInspector.Tap(Player.UiInspector.Find(row.Split(' ')[0]));
            // One frame so the tap takes effect before the caller goes on.
            Engine.Step();
        }

        private static TournamentManager Tournaments()
        {
            TournamentManager manager = null;
            // Returns right after subscribing, so it relies on the listener being called at once
            // with the provider's instance. A manager that is not a TournamentManager gives null.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(new object(), e => manager = e.instance as TournamentManager);
            return manager;
        }

        /// <summary>
        /// Ends the current round as the round does (BeforeStopGame, StopGame, TheGameHasFinished
        /// with the players' boards). A given card count stands for the cards that player sent to
        /// the foundations (one point each, unless the local player's score is given); without
        /// one, the board keeps what was played.
        /// </summary>
        private static void EndRound(PlayerMatch match, int localCards = -1, int opponentCards = -1, int localScore = -1)
        {
            // A player whose count is negative keeps the board's figures. Otherwise CardsSent
            // becomes the count, and so does Score, except the local player's when localScore is
            // given. For example, EndRound(match, 52, 7, 150) gives the local board 52 cards and
            // 150 points and the opponent's board 7 and 7.
            foreach (var player in match.GetPlayerList())
            {
                int cards = player.isLocalPlayer ? localCards : opponentCards;
                if (cards < 0) continue;
                var board = GameKlondikeBase.Instance.GetPlayerBoard(player).managers.playerGameData;
                board.CardsSent = cards;
                board.Score = player.isLocalPlayer && localScore >= 0 ? localScore : cards;
            }
            // One result built from the match's players is passed to both the first and the last
            // event.
            var result = new Jalbelio.BoardV2.EndGameResultBoardV2(match.GetPlayerList());
            EventBus.Instance.Publish(new GameChannel.BeforeStopGame(result));
            EventBus.Instance.Publish(new GameChannel.StopGame());
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(result));
        }

        private static string Text(string pathEnd)
        {
            var row = Player.UiInspector.Describe().FirstOrDefault(r => r.Split(' ')[0].EndsWith(pathEnd));
            // 7 is the length of the text=" marker with its leading space. The value runs from
            // there to the row's end, minus the closing quote, so a row ending text="0/3" gives
            // 0/3. With no row, or no text field, the result is null.
            return row == null || !row.Contains(" text=\"") ? null : row.Substring(row.IndexOf(" text=\"") + 7).TrimEnd('"');
        }

        private void Dump()
        {
            // Writes every UI row to the test output.
            foreach (var row in Player.UiInspector.Describe()) output.WriteLine(row);
        }

        /// <summary>First start: the tutorial slides, the practice match won 12 to 7, its results.</summary>
        private void PlayPractice()
        {
            Assert.True(WaitFor("FTUE"));
            // The tutorial slide's play button leads to the practice's game modal.
            Tap("SlidePlay/PlayButton");
            Assert.True(WaitFor("GameModal"));
            // The practice model comes from the tournament manager, and its match's non-local
            // player is the opponent.
            var practice = Tournaments().GetPracticeGameModel();
            Assert.NotNull(practice);
            var opponent = practice.GetPracticeMatch().GetNonLocalPlayer();
            // The game start screen shows the two players.
            Assert.True(WaitFor("StartRibbon"));
            Assert.Contains(Player.UiInspector.Describe(), row => row.EndsWith("/StartRibbon(Clone)/OpponentAvatar/Avatar " + opponent.GetFirstName()));
            // Five seconds for the start screen to pass before the board is touched.
            Engine.Run(5f);
            // Two magics send two cards to the player's foundations.
            Tap("Buttons/MagicButton");
            Engine.Run(3f);
            Tap("Buttons/MagicButton");
            Engine.Run(3f);
            var user = GameKlondikeBase.Instance.GetUserBoard().managers.playerGameData;
            var other = GameKlondikeBase.Instance.GetPlayerBoard(opponent).managers.playerGameData;
            Assert.Equal(2, user.CardsSent);
            // No counts are given, so the boards keep what the magics made and the results show
            // real figures.
            EndRound(practice.GetPracticeMatch());

            // The results count up to the boards' figures.
            Assert.True(WaitFor("GameResults"));
            // Waiting for the kings bonus to read 0 gives the count-up time to reach the boards'
            // figures.
            Assert.True(Engine.RunUntil(() => Text("UserKingsBonus") == "0", 10f));
            Assert.Equal(new[] { user.Score.ToString(), "2", user.CardsSentFirst.ToString() }, new[] { Text("UserTotalScore"), Text("UserCardsSent"), Text("UserSentFirst") });
            Assert.Equal(other.Score.ToString(), Text("OpponentTotalScore"));
            Assert.Equal(opponent.GetFirstName(), Text("OpponentName"));
            // The title sits under either the win or the lose background, whichever the outcome
            // shows.
            Assert.Equal("Round results", Text("Ribbon(Clone)/BackgroundGameResultWin/TitleText") ?? Text("Ribbon(Clone)/BackgroundGameResultLose/TitleText"));
            Assert.True(WaitFor("AfterPractice"));
            // One frame for the panel's text to be set.
            Engine.Step();
            Assert.Equal("Practice done! Now play your first tournament.", Text("AfterPractice(Clone)/Panel/MainText"));
        }

        [Fact]
        public void FirstStartShowsTheTutorialSlidesThenPlaysThePracticeMatch()
        {
            PlayPractice();
            // The exact order of the five screens of a first start.
            Assert.Equal(new[] { "FTUEScreen", "PracticeGameScreen", "GameStartScreen", "GameResultsScreen", "AfterPracticeScreen" }, opened);
        }

        /// <summary>From the practice's last screen into the tournament's first round.</summary>
        private TournamentModel StartTournament()
        {
            PlayPractice();
            // The after-practice screen's start button starts the first tournament.
            Tap("AfterPractice(Clone)/Panel/StartButton");
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen"), 20f));
            return (TournamentModel)Tournaments().GetCurrentTournamentModel();
        }

        /// <summary>The tournament's meta screen, as the menus open it, up to its first round.</summary>
        private TournamentModel OpenTournament()
        {
            // Publishing ResetStack with the meta screen opens the tournament the way the menus
            // do.
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack(new DrabeLia.TournamentMetaScreen()));
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen"), 20f));
            return (TournamentModel)Tournaments().GetCurrentTournamentModel();
        }

        /// <summary>Plays the current round to its end and lets the flow go on to the next screens.</summary>
        private void PlayRound(TournamentModel tournament, int localCards, int opponentCards, int localScore = -1, Action during = null)
        {
            // opened must not be empty here, since Last throws on an empty list.
            Assert.True(Engine.RunUntil(() => opened.Last() == "GameStartScreen", 20f));
            Engine.Run(5f);
            // during runs on the live board before the round ends, for actions that the quests
            // count.
            during?.Invoke();
            // Cleared just before the end, so callers see only the screens that follow it.
            opened.Clear();
            EndRound(tournament.GetCurrentUserMatch(), localCards, opponentCards, localScore);
            // Twenty seconds for the results and the screens after them.
            Engine.Run(20f);
        }

        [Fact]
        public void TournamentOfEightPlayersOverThreeRoundsWithTheTreeBetweenRounds()
        {
            var tournament = StartTournament();
            // Skip(5) passes over the practice's five screens.
            Assert.Equal(new[] { "TournamentStartScreen", "TournamentTreeScreen", "TournamentRoundScreen" }, opened.Skip(5).Take(3));
            Assert.Equal(8, tournament.GetNumberOfPlayers());
            Assert.Equal(3, tournament.GetNumberOfRounds());
            // Eight players over three rounds give 4 matches, then 2, then 1.
            Assert.Equal(4, tournament.GetPlayerMatches(1).Count);

            // A win advances: the tree, then the next round against a winner of round 1.
            PlayRound(tournament, 12, 7);
            Assert.Equal(new[] { "GameResultsScreen", "TournamentTreeScreen", "TournamentRoundScreen", "GameStartScreen" }, opened);
            Assert.Equal(2, tournament.GetRoundNumber());
            Assert.Equal(2, tournament.GetPlayerMatches(2).Count);
            // Every round-1 match has a winner, including the matches of the other players.
            Assert.All(tournament.GetPlayerMatches(1), match => Assert.True(match.HasWinner()));

            // A draw replays the round, with no tree.
            PlayRound(tournament, 7, 7);
            Assert.Equal(new[] { "GameResultsScreen", "TournamentRoundScreen", "GameStartScreen" }, opened);
            // Still round 2 after the draw.
            Assert.Equal(2, tournament.GetRoundNumber());

            PlayRound(tournament, 12, 7);
            Assert.Equal(3, tournament.GetRoundNumber());
            // A single final match.
            Assert.Single(tournament.GetPlayerMatches(3));

            // The final won: the tree's end transition and the win screen.
            PlayRound(tournament, 12, 7);
            output.WriteLine(string.Join("\n", opened));
            Assert.True(tournament.IsFinishedWithFinalePlayed());
            Assert.Contains("TournamentTreeEndTransitionScreen", opened);
            Assert.Contains("TournamentWinTransitionScreen", opened);
        }
    
        private static int Balance<T>() where T : Currency
        {
            // Stays -1 if the request is not answered during Publish. The callback's timestamp is
            // ignored.
            int balance = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<T>((quantity, timestamp) => balance = quantity));
            return balance;
        }

        /// <summary>
        /// Loses round 1 of the running tournament and waits for the cooldown screen's slide: the
        /// diamonds' (Slide2, with the time left) or, with a free-entry ticket, the ticket's.
        /// </summary>
        private void LoseRound(string slide = "Slide2")
        {
            // Read before the loss, so the round number can be checked on the same model
            // afterwards.
            var tournament = (TournamentModel)Tournaments().GetCurrentTournamentModel();
            // Losing 5 to 12 ends round 1.
            PlayRound(tournament, 5, 12);
            // The leaderboard comes first; its play button leads to the next tournament's start.
            Assert.True(WaitFor("LeaderboardModal"));
            Tap("StartTournament/PlayButton");
            Assert.True(WaitFor("LeaderboardLose"));
            // The default slide fills in its cooldown text and any other slide fills in its
            // balance. A non-empty value means the slide is ready.
            Assert.True(Engine.RunUntil(() => !string.IsNullOrEmpty(Text(slide == "Slide2" ? "Slide2/TimeToNext/CooldownText" : slide + "/balance_twncd/Balance")), 5f));
            Engine.Run(1f);
            // The lost tournament stopped at round 1, and no tournament is running.
            Assert.Equal(1, tournament.GetRoundNumber());
            Assert.False(Tournaments().IsTournamentStarted());
        }

        /// <summary>Taps the start button of the cooldown screen's slide; true when a new tournament's round opened.</summary>
        private bool TapStart(string slide = "Slide2")
        {
            // Kept to tell a newly started tournament from the lost one.
            var before = Tournaments().GetCurrentTournamentModel();
            opened.Clear();
            Tap(slide + "/StartButton");
            Engine.Run(10f);
            // All three must hold: a tournament runs, it is a new model, and its round screen
            // opened.
            return Tournaments().IsTournamentStarted() && before != Tournaments().GetCurrentTournamentModel() && opened.Contains("TournamentRoundScreen");
        }

        [Fact]
        public void ALostRoundEndsTheTournamentThenTheCooldownUnlessAFreeEntryTicketOrDiamondsPay()
        {
            StartTournament();
            LoseRound();
            // Between 890 and 900 seconds of the 15-minute cooldown remain.
            Assert.InRange(Tournaments().GetCooldownSecondsRemained(), 890, 900);
            // The text shows 14 or 15 minutes, for example 00:14:58.
            Assert.Matches("^00:1[45]:[0-9][0-9]$", Text("Slide2/TimeToNext/CooldownText"));
            Assert.Equal(0, Balance<Currency.TournamentWithoutCooldown>());
            int diamonds = Balance<Currency.Diamonds>();
            // Fewer than 5 diamonds, so the cooldown cannot be paid before the grants below.
            Assert.True(diamonds < 5);

            // A free-entry ticket (as a quest pays it) goes first.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(1, CurrencyUpdateSource.QuestsV2));
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(5, CurrencyUpdateSource.Reward));
            Assert.True(TapStart());
            Assert.Equal(0, Balance<Currency.TournamentWithoutCooldown>());
            // The ticket was spent and the 5 granted diamonds were kept.
            Assert.Equal(diamonds + 5, Balance<Currency.Diamonds>());

            // A ticket held when the round is lost: the cooldown screen shows its slide, whose
            // button spends it.
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(1, CurrencyUpdateSource.QuestsV2));
            LoseRound("Slide2TWNCD");
            // The slide shows the held ticket and the diamond cost.
            Assert.Equal("1 X", Text("Slide2TWNCD/balance_twncd/Balance"));
            Assert.Equal("Costs 5", Text("Slide2TWNCD/CostText"));
            Assert.True(TapStart("Slide2TWNCD"));
            Assert.Equal(0, Balance<Currency.TournamentWithoutCooldown>());
            // The ticket paid again, and the diamonds are unchanged.
            Assert.Equal(diamonds + 5, Balance<Currency.Diamonds>());

            // Without a ticket the cooldown costs 5 diamonds.
            LoseRound();
            // No ticket this time, so the cooldown is running.
            Assert.True(Tournaments().GetCooldownSecondsRemained() > 0);
            Assert.True(TapStart());
            // Five diamonds paid, back to the starting balance.
            Assert.Equal(diamonds, Balance<Currency.Diamonds>());
        }
    
        /// <summary>
        /// A lost tournament schedules the cooldown's local notification; the next tournament
        /// (started with a free-entry ticket, which schedules its own reminder) won cancels it.
        /// </summary>
        [Fact]
        public void ALostTournamentSchedulesTheCooldownNotificationAndTheNextOneWonCancelsIt()
        {
            // The scheduled notifications are kept in a file in this test's data directory, and
            // the check is on its text.
            string scheduled = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "notifications.json");
            Func<bool> cooldownNotification = () => File.ReadAllText(scheduled).Contains("next tournament");
            StartTournament();
            LoseRound();
            Assert.True(cooldownNotification());

            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(1, CurrencyUpdateSource.QuestsV2));
            Assert.True(TapStart());
            var tournament = (TournamentModel)Tournaments().GetCurrentTournamentModel();
            // Three rounds won 12 to 7 finish the tournament.
            for (int round = 1; round <= 3; round++) PlayRound(tournament, 12, 7);
            Assert.True(tournament.IsFinishedWithFinalePlayed());
            // The cooldown notification is gone from the file.
            Assert.False(cooldownNotification());
        }
    
        [Fact]
        public void AfterALostTournamentWhoseQuestsChangedTheLeaderboardShowsTheQuestsThenItsPlayButton()
        {
            AsReturningPlayer();
            var tournament = OpenTournament();
            // A won round advances the round winner quest; the next round is lost.
            PlayRound(tournament, 12, 7);
            PlayRound(tournament, 5, 12);

            // The quests' slide first: a tap beside it closes it.
            Func<bool> questsSlide = () => Player.UiInspector.Describe().Any(row => row.Split(' ')[0].EndsWith("/Slide1BackgroundClickHandler"));
            Assert.True(WaitFor("LeaderboardModal"));
            Assert.True(Engine.RunUntil(questsSlide, 5f));
            // One second for the slide to settle before the tap beside it.
            Engine.Run(1f);
            Tap("Slide1BackgroundClickHandler");
            Assert.True(Engine.RunUntil(() => !questsSlide(), 5f));
            // Two seconds before the leaderboard's play button is tapped.
            Engine.Run(2f);
            Tap("StartTournament/PlayButton");
            Assert.True(WaitFor("LeaderboardLose"));
        }

        /// <summary>A player back after the tutorial: the start flow goes to the main menu.</summary>
        private void AsReturningPlayer()
        {
            // The FTUE storage is marked finished for main as soon as it is provided, so the start
            // flow goes to the main menu.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Framework.FTUE.IFtueStorage>>(this, e => e.instance.SetFinished(true, "main"));
            Assert.True(WaitFor("MainMenuPrefab"));
            Engine.Run(1f);
        }

        [Fact]
        public void MainMenuSettingsButtonOpensTheSettingsWhoseExtrasAndPlayDoAsTheMenus()
        {
            AsReturningPlayer();
            opened.Clear();
            Tap("slot_settings_button/SettingsButton/Button");
            Assert.True(WaitFor("SettingsModal", 5f));
            // The settings modal opens as a single screen.
            Assert.Equal(new[] { "SettingsScreen" }, opened);

            // Extras and Play do what the main menu's buttons do: the shop, then a tournament.
            Tap("SettingsModal(Clone)/Panel/Extras");
            Assert.True(WaitFor("DefaultMagicShop", 5f));
            Engine.Run(1f);
            // The shop's close button, then the settings are opened again to try Play.
            Tap("modal_shop/modal_base(Clone)/CloseModalButton");
            Assert.True(Engine.RunUntil(() => !Shows("DefaultMagicShop"), 5f));
            Tap("slot_settings_button/SettingsButton/Button");
            Assert.True(WaitFor("SettingsModal", 5f));
            opened.Clear();
            Tap("SettingsModal(Clone)/Panel/Play");
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen"), 20f));
            // Play goes through the tournament start, tree and round screens, as the menu's play
            // button does.
            Assert.Equal(new[] { "TournamentStartScreen", "TournamentTreeScreen", "TournamentRoundScreen" }, opened.Take(3));
        }

        [Fact]
        public void MainMenuLeaderboardButtonOpensTheLeaderboardWhosePlayButtonStartsATournament()
        {
            AsReturningPlayer();
            opened.Clear();
            Tap("Panel/leaderboard");
            Assert.True(WaitFor("LeaderboardModal", 5f));
            // The leaderboard screen is the first one opened.
            Assert.Equal("LeaderboardTournamentScreen", opened.First());
            Tap("StartTournament/PlayButton");
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen"), 20f));
            Assert.True(Tournaments().IsTournamentStarted());
        }

        [Fact]
        public void MainMenuPlayButtonStartsATournament()
        {
            AsReturningPlayer();
            opened.Clear();
            Tap("Panel/play");
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen"), 20f));
            Assert.Equal(new[] { "TournamentStartScreen", "TournamentTreeScreen", "TournamentRoundScreen" }, opened.Take(3));
            Assert.True(Tournaments().IsTournamentStarted());
        }

        [Fact]
        public void QuestsFromTheServerAdvanceWithWonRoundsAndPayTheirRewardOnce()
        {
            AsReturningPlayer();
            Tap("quests_button/QuestsV2Btn");
            Assert.True(WaitFor("QuestsV2Modal", 5f));
            // Before any round, the quest shows no progress out of 3.
            Assert.Equal("Round winner", Text("Quest0/QuestName"));
            Assert.Equal("0/3", Text("Quest0/Button/Text"));
            Tap("QuestsV2Modal(Clone)/CloseButton");

            // Three rounds won: the tournament, each won round counted by the server.
            var tournament = OpenTournament();
            PlayRound(tournament, 12, 7);
            PlayRound(tournament, 12, 7);
            PlayRound(tournament, 12, 7);
            Assert.True(tournament.IsFinishedWithFinalePlayed());
            // The magic balance before claiming.
            int magic = Balance<Currency.Magic>();

            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new DrabeLia.QuestsV2Screen()));
            Assert.True(WaitFor("QuestsV2Modal", 5f));
            Assert.Equal("Claim reward", Text("Quest0/Button/Text"));
            Tap("Quest0/Button");
            Engine.Run(2f);
            // The claim pays 2 magic.
            Assert.Equal(magic + 2, Balance<Currency.Magic>());
            Tap("Quest0/Button");
            Engine.Run(2f);
            // A second tap pays nothing more.
            Assert.Equal(magic + 2, Balance<Currency.Magic>());
        }
    
        [Fact]
        public void ARoundWonWithAllFourKingsShowsTheFourKingsAnimationBeforeTheResults()
        {
            AsReturningPlayer();
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack(new DrabeLia.TournamentMetaScreen()));
            // Both must hold: the round screen has opened and the start screen is the latest one.
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen") && opened.Last() == "GameStartScreen", 20f));
            Engine.Run(5f);
            opened.Clear();
            // 52 cards sent by the local player puts all four kings on the foundations.
            EndRound(((TournamentModel)Tournaments().GetCurrentTournamentModel()).GetCurrentUserMatch(), 52, 7);

            // The four kings fly out of the foundations into their row, then the results follow.
            Assert.True(WaitFor("4KingsAnimationModal", 5f));
            // Up to 10 seconds for four Card3D objects with the king value under ScaleContainer.
            // The ?. operator gives null, and so false, until the container exists.
            Assert.True(Engine.RunUntil(() => GameObject.Find("ScaleContainer")?.GetComponentsInChildren<Jalbelio.CardAnimations.Card3D>().Count(c => c.value == CardValue.KING) == 4, 10f));
            Assert.True(Engine.RunUntil(() => opened.Contains("GameResultsScreen"), 20f));
            // The animation screen opens before the results.
            Assert.Equal(new[] { "FourKingsAnimationScreen", "GameResultsScreen" }, opened.Take(2));
        }

        [Fact]
        public void APlayerOutOfMagicAfterFiveRoundsGetsTheWelcomeGiftThenRateUs()
        {
            // A player back after five rounds.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, e => e.instance.SetNumPlayedGames(5));
            AsReturningPlayer();
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.ResetStack(new DrabeLia.TournamentMetaScreen()));
            Assert.True(Engine.RunUntil(() => opened.Contains("TournamentRoundScreen") && opened.Last() == "GameStartScreen", 20f));
            Engine.Run(5f);

            // Every magic spent: the board's alert icon offers the gift.
            for (int i = 0; i < 10 && Balance<Currency.Magic>() > 0; i++)
            {
                // At most ten taps, stopping as soon as the magic balance reaches 0.
                Tap("Buttons/MagicButton");
                Engine.Run(3f);
            }
            Assert.Equal(0, Balance<Currency.Magic>());
            // The alert icon row shows once the magic is gone.
            Assert.True(Engine.RunUntil(() => Player.UiInspector.Describe().Any(row => row.Contains("/alert_icon_slot/Default")), 5f));
            opened.Clear();
            EndRound(((TournamentModel)Tournaments().GetCurrentTournamentModel()).GetCurrentUserMatch(), 12, 7);

            // After the results: the gift, then rate us.
            Assert.True(WaitFor("WelcomeGiftModal", 30f));
            Engine.Run(1f);
            Tap("WelcomeGiftModal(Clone)/ClaimButton");
            Assert.True(WaitFor("RateUs", 10f));
            // The gift takes magic from 0 to 2.
            Assert.Equal(2, Balance<Currency.Magic>());
            // Magic shop screens are filtered out before the order is checked.
            Assert.Equal(new[] { "GameResultsScreen", "WelcomeGiftScreen", "RateUsScreen" }, opened.Where(screen => screen != "MagicShopScreen").Take(3));
        }

        [Fact]
        public void AReturningPlayerGetsTheAppUpdateGiftAtARoundsStartAndClaimClosesIt()
        {
            // The operators' split test gives this version the gift; the game starts again.
            ServerHost.Current.AddSplitTest("app_update_gift", new System.Collections.Generic.Dictionary<string, string> { ["appupdategiftmanagermhmodule_valid_version"] = "1.0" });
            Player.SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, e => e.instance.SetNumPlayedGames(5));
            AsReturningPlayer();
            int magic = Balance<Currency.Magic>();
            OpenTournament();
            Assert.True(WaitFor("GiftModal", 10f));
            // The gift's 2 magic are paid when the modal shows, before the claim.
            Assert.Equal(magic + 2, Balance<Currency.Magic>());
            Engine.Run(1f);
            Tap("GiftModal(Clone)/ClaimButton");
            // Claim closes the modal.
            Assert.True(Engine.RunUntil(() => !Shows("GiftModal"), 5f));
        }

        [Fact]
        public void AWonRoundRaisesThePlayersLevel()
        {
            AsReturningPlayer();
            var tournament = OpenTournament();
            var user = tournament.GetCurrentUserMatch().GetLocalPlayer();
            // The level before the win, compared with the level after it.
            int level = user.GetLevel(false);
            PlayRound(tournament, 12, 7);
            Assert.Equal(level + 1, user.GetLevel(false));
        }

        [Fact]
        public void TheTrackedConditionsOfATournamentAdvanceTheirQuests()
        {
            // Adds six quests, one per tracked condition. Each uses the condition as both its id
            // and its event, with a target of 5 and 1 magic as reward.
            foreach (var condition in new[] { "points_154", "points_154_round_3", "use_magic_win_round", "rematch_won", "win_4k_all_rounds", "tournament_won" })
                ServerHost.Current.AddQuest("{\"id\":\"" + condition + "\",\"name\":\"\",\"description\":\"\",\"event\":\"" + condition + "\",\"target\":5,\"reward_currency\":\"magic\",\"reward_amount\":1}");
            Jalbelio.QuestsV2.QuestManager quests = null;
            // The quest manager is captured for the final check.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.QuestsV2.QuestManager>>(this, e => quests = e.instance);
            IEventBus board = null;
            // StartGame carries the board's bus, on which round 1's undo events are published.
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => board = e.boardBus);
            AsReturningPlayer();
            var tournament = OpenTournament();

            // Round 1 won with all 52 cards and 150 points, after two undos and a magic spent.
            PlayRound(tournament, 52, 7, 150, () =>
            {
                // Two undos, yet the first_undo quest ends at 1.
                board.Publish(new BoardChannel.UndoActionEventValid());
                board.Publish(new BoardChannel.UndoActionEventValid());
                // One magic spent in game, for use_magic_win_round.
                EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(-1, CurrencyUpdateSource.InGame));
            });
            // Round 2 drawn, then the rematch won; the final won: all cards, 154 points each.
            PlayRound(tournament, 7, 7);
            PlayRound(tournament, 52, 7, 154);
            PlayRound(tournament, 52, 7, 154);
            Assert.True(tournament.IsFinishedWithFinalePlayed());

            // Maps quest id to progress. The indexers below throw if a quest is missing.
            var progress = quests.GetAllQuests().ToDictionary(quest => quest.id, quest => quest.progress);
            // Three rounds won (round 1, the rematch and the final), one 150-point step, and one
            // undo step.
            Assert.Equal(new[] { 3, 1, 1 }, new[] { progress["win_rounds_3"], progress["points_150"], progress["first_undo"] });
            // 154 points twice (the rematch and the final), once in round 3, and each other
            // condition once.
            Assert.Equal(new[] { 2, 1, 1, 1, 1, 1 }, new[] { progress["points_154"], progress["points_154_round_3"], progress["use_magic_win_round"],
                progress["rematch_won"], progress["win_4k_all_rounds"], progress["tournament_won"] });
        }

        [Fact]
        public void ContinueOnTheQuitScreenGoesOnWithTheRoundAndQuitForfeitsIt()
        {
            var tournament = StartTournament();
            Assert.True(Engine.RunUntil(() => opened.Last() == "GameStartScreen", 20f));
            Engine.Run(5f);
            opened.Clear();
            // Continue closes the quit screen and the round goes on.
            Tap("game_modal/modal_base(Clone)/CloseModalButton");
            Assert.True(WaitFor("QuitScreenModal", 5f));
            Engine.Step();
            Assert.Equal("Leave the tournament? You will lose this round.", Text("RibbonBackground/TournamentText"));
            // The leading slash limits the match to an object named exactly ContinueButton.
            Tap("/ContinueButton");
            Assert.True(Engine.RunUntil(() => !Shows("QuitScreenModal"), 5f));
            Assert.True(Tournaments().IsTournamentStarted());
            Tap("game_modal/modal_base(Clone)/CloseModalButton");
            Assert.True(WaitFor("QuitScreenModal", 5f));
            Tap("/QuitButton");
            Assert.True(WaitFor("MainMenuPrefab", 10f));
            // Quit ends the round as Forfeit, and the tournament stops.
            Assert.Equal(ResultType.Forfeit, Tournaments().GetGameResult().GetResult());
            Assert.False(Tournaments().IsTournamentStarted());
        }
    
        [Fact]
        public void FifteenMinutesInTheBackgroundForfeitsTheRound()
        {
            StartTournament();
            Assert.True(Engine.RunUntil(() => opened.Last() == "GameStartScreen", 20f));
            Engine.Run(5f);
            // Ten minutes away: the round goes on.
            Engine.Background(600f);
            Engine.Run(1f);
            Assert.True(Tournaments().IsTournamentStarted());
            // No result yet after ten minutes.
            Assert.Null(Tournaments().GetGameResult());
            // 901 seconds, just over 15 minutes, forfeits the round.
            Engine.Background(901f);
            Engine.Run(1f);
            Assert.Equal(ResultType.Forfeit, Tournaments().GetGameResult().GetResult());
            Assert.False(Tournaments().IsTournamentStarted());
        }

        /// <summary>
        /// A long background at any moment of a round's start forfeits it: its boards just made,
        /// their views being built, its cards fading in, the frame before it begins.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(7)]
        [InlineData(60)]
        [InlineData(114)]
        public void ARoundForfeitedInTheBackgroundWhileItStartsStartsNoRoundAndTheNextIsPlayed(int frames)
        {
            AsReturningPlayer();
            OpenTournament();
            // Waits until the game instance has its user board, then steps the given number of
            // frames before the round begins.
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.GetUserBoard() != null, 20f));
            var game = GameKlondikeBase.Instance;
            for (int i = 0; i < frames; i++) Engine.Step();
            // Still not started, so the background falls inside the round's start.
            Assert.False(game.gameStarted);
            // 1000 seconds away, more than the 901 that forfeit a running round.
            Engine.Background(1000f);
            Engine.Run(10f);
            Assert.Equal(ResultType.Forfeit, Tournaments().GetGameResult().GetResult());
            // The forfeited start never begins.
            Assert.False(game.gameStarted);
            Tap("MainMenuPrefab(Clone)/Panel/play");
            Assert.True(Engine.RunUntil(() => GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            Engine.Run(1f);
            // No exception was logged along the way.
            Assert.Empty(exceptions);
        }

        [Fact]
        public void RateUsOpensTheStorePageWhenThePlayerLikesTheGame()
        {
            AsReturningPlayer();
            // Opened by the game's code as a manual call does (a true argument).
            EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new DrabeLia.RateUsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal), true));
            Assert.True(WaitFor("RateUs", 5f));
            // The yes button is tapped twice, after which the store URL is the last one opened.
            Tap("Panel/yes_button");
            Tap("Panel/yes_button");
            // The opened URL must equal the store URL from the config and must not be empty.
            Assert.Equal(ConfigManager.ConfigStore.GetFullStoreUrl(), Application.lastOpenedURL);
            Assert.False(string.IsNullOrEmpty(Application.lastOpenedURL));
            Engine.Run(2f);
            // The modal has closed.
            Assert.False(Shows("RateUs"));
        }
    }
}
