/*
 * Drives the Tower game through a fresh game server and a booted scene, capturing the latest rank
 * data, the tower storage and the user player from event-bus listeners added in the constructor.
 * Each test plays rounds with PlayARound, which waits for ranks and a started game, forces the
 * score to 500, publishes the finish and waits for a new rank update. The tests then read the rank
 * popup, the hall-of-fame menu and the Magic balance. Dispose stops the server so that a clock
 * moved on by one test does not carry into the next.
 */
using System;
using System.IO;
using GameServer;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Leaderboard
{
    /// <summary>
    /// The Tower leaderboard (daily board, hall of fame) through TowerLeaderboardManager and the
    /// game-server stand-in.
    /// </summary>
    public class TowerLeaderboardJobsTests : IDisposable
    {
        /// <summary>The server's clock may have been moved on: the next tests get a fresh server.</summary>
        public void Dispose() => ServerHost.Stop();

        /// <summary>
        /// Set by the RankUpdate listener; PlayARound clears it so that it can wait for the next
        /// update.
        /// </summary>
        LeaderboardRanksServerData ranks;
        /// <summary>
        /// Filled by the provider-request listeners; PlayARound needs both the storage and the user
        /// before it can set the score and publish the finish.
        /// </summary>
        PlayerStorageTowerBase storage;
        AlraVex.Player user;

        public TowerLeaderboardJobsTests()
        {
            // Each test instance gets its own temp data folder, named with a new GUID.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "tower-ldb-tests-" + Guid.NewGuid().ToString("N")));
            // Stopping first replaces any server still running with a new one.
            ServerHost.Stop();
            ServerHost.Start();
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            SceneSetup.Boot("tower");
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, e => user = e.instance.userPlayer);
        }

        /// <summary>A round played to its end, the run's score at 500 (as its cards sent would make it).</summary>
        void PlayARound(ResultType result)
        {
            // Fails the test unless ranks have arrived and the Klondike game has started within
            // the 30f limit.
            Assert.True(Engine.RunUntil(() => ranks != null && GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));
            // Both score fields are set, so the finish reports 500: the popup then shows "500" and
            // the points read 500.
            storage.ScoreCurrentMemory = storage.ScoreCurrentCache = 500;
            // Cleared so that the wait below passes only on an update sent after this finish.
            ranks = null;
            // The argument after false is true for any result other than Won.
            GameKlondikeBase.Instance.GetUserBoard().myBus.Publish(new BoardChannel.UserFinishedGame(user, false, result != ResultType.Won, result));
            Assert.True(Engine.RunUntil(() => ranks != null, 10f));
        }

        /// <summary>
        /// Path prefix that the popup and menu lookups share in the modal canvas.
        /// </summary>
        const string Modal = "MHNavManager/CanvasModal/modal_slot/modal_base(Clone)/Content/";

        static int Magic()
        {
            // Stays -1 if the currency callback is not called during Publish.
            int quantity = -1;
            EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((q, t) => quantity = q)));
            return quantity;
        }

        [Fact]
        public void TheLeaderboardPopupShowsAfterARound()
        {
            PlayARound(ResultType.Won);
            Engine.Run(3f);
            PlayARound(ResultType.Lost);
            const string row = Modal + "Modal(Clone)/Ranks/Ranks/ElementsTopFour/leaderboard_elemets_top_four/Row1/rank_row/";
            // After a won round and a lost round, the first row of the top-four list must show
            // rank 1, score 500 and a 100x reward.
            Assert.True(Engine.RunUntil(() => UiInspector.Find(row + "Score") != null, 10f));
            Assert.Equal("1", UiInspector.Find(row + "Rank").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("500", UiInspector.Find(row + "Score").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("100x", UiInspector.Find(row + "Reward/Amount").GetComponent<UnityEngine.UI.Text>().text);
        }

        [Fact]
        public void TheDaysFirstPlaceMovesToTheHallOfFameWithItsReward()
        {
            PlayARound(ResultType.Won);
            Engine.Run(3f);

            // The next day's first round shows yesterday's first place its move to the hall of fame.
            ServerHost.Current.AdvanceClock(TimeSpan.FromDays(1));
            PlayARound(ResultType.Won);
            const string menu = Modal + "NewLeaderboardMenuModal(Clone)";
            Assert.True(Engine.RunUntil(() => UiInspector.Find(menu) != null, 10f));
            Engine.Run(1f);
            // The balance is read before the tap, so the check below proves that the 100 Magic
            // came from the hall-of-fame menu.
            int before = Magic();
            UiInspector.Tap(UiInspector.Find(menu + "/PlayButton"));
            Assert.True(Engine.RunUntil(() => UiInspector.Find(menu) == null, 10f));
            Assert.Equal(before + 100, Magic());
            // The latest ranks after the menu closes must be of a hall-of-fame type.
            Assert.True(LeaderboardTypes.IsHOFType(ranks.leaderboardType));
        }
    
        [Fact]
        public void ARestartWithTheSavedPlayerFetchesTheRanks()
        {
            PlayARound(ResultType.Won);
            Engine.Run(3f);

            // The CIL document is saved: the registration is answered before the player's storage comes.
            ranks = null;
            // The scene boots again on the same running server and data folder, so the saved
            // player from the first round is found; the rank listener is then added again.
            SceneSetup.Boot("tower");
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
            Assert.True(Engine.RunUntil(() => ranks != null, 30f));
            // The 500 points are the ones set by the round played before the reboot.
            Assert.Equal(500, ranks.GetCurrentVersionPoints());
        }
}
}
