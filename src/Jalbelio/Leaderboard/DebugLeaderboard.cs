/*
 * In debug builds, adds Leaderboard entries to the debug menu by publishing AddDebugFunction
 * events, each a name path plus a callback run when chosen. The three modal entries are added at
 * Start. The server entries are added only once a LeaderboardManager arrives through
 * ProviderRequestAsync, so their closures never run before ldbManager is set.
 */
using UnityEngine;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.Tower.Menu;
using AlraVex;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using static Jalbelio.Events.DebugChannel;

namespace Jalbelio.Leaderboard
{
    public class DebugLeaderboard : LanmeLia
    {

        /// <summary>
        /// Assigned by the provider listener in Start just before the server entries are
        /// registered.
        /// </summary>
        private LeaderboardManager ldbManager;
        /// <summary>
        /// Called when game object is instanitated and becomes active for the first time
        /// </summary>
        private void Start()
        {
            //For some reason Prod is going through here
            if (!Debug.isDebugBuild) return;

            base.Start();

            //Getting the leaderboard manager
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, (ev) =>
            {
                // Other LeaderboardBase providers are ignored, so the server entries appear only
                // for a LeaderboardManager.
                if(ev.instance is LeaderboardManager)
                {
                    ldbManager = (LeaderboardManager)ev.instance;
                    AddServerDebug();
                }
            });

            AddModalDebug();
        }

        private void AddModalDebug()
        {
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/Open LDB win", function = () =>
            {
                // Opens the win screen as a modal; the lose and reward entries also pass an extra
                // true argument.
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.LeaderboardWinScreen(ScreenType.Modal)));
            } });

            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/Open LDB lose", function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.LeaderboardLoseScreen(ScreenType.Modal),true));
            } });

            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/Open LDB Reward", function = () =>
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.LeaderboardRewardScreen(ScreenType.Modal),true));
            } });
        }

        private void AddServerDebug()
        {
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB purge", function = () =>
            {
                // Deletes user data first, then sends user data to the server with false.
                ldbManager.DeleteUserData();
                ldbManager.SendUserDataToServer(false);
            } });

            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB +1", function = () =>
            {
                // Adds one point to the global weekly board, then fetches rank data for that same
                // board.
                ldbManager.AddOrDeductPointsToIncrement(LeaderboardTypes.Types.GLOBAL_WEEKLY, 1);
                ldbManager.FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
            } });

            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/LDB fake 5 users", function = () =>
            {
                ldbManager.MakeFakeUsersForWeeklyLdb();
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB refresh", function = () =>
            {
                ldbManager.FetchRankDataFromServer(LeaderboardTypes.Types.GLOBAL_WEEKLY);
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB reset in 2 min", function = () =>
            {
                // Sets the manager's overrideServerData flag; the next entry clears it again.
                ldbManager.overrideServerData = true;
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB reset normal", function = () =>
            {
                ldbManager.overrideServerData = false;
            } });
        }
    }
}
