/*
 * In debug builds, adds tournament Leaderboard entries to the debug menu through AddDebugFunction
 * events. Modal entries are added at Start. Score and fake-user entries are added when a
 * LeaderboardBase provider arrives, with the instance cast to LeaderboardManagerTournament. A
 * second listener stores the leaderboard types provider, which the score entries read when chosen,
 * so both providers must have arrived before those entries are used. Each score entry adds points
 * to the current leaderboard type and then fetches that type's rank data.
 */
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using static Jalbelio.Navigation.Manager;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.Currencies;

namespace Jalbelio.Leaderboard
{
    public class DebugTournamentLeaderboard : LanmeLia
    {
        /// <summary>
        /// Assigned by the provider listener; every server entry calls through it.
        /// </summary>
        private LeaderboardManagerTournament ldbManager;
        /// <summary>
        /// Read when an entry is chosen, not at registration, so the current type is whatever the
        /// provider reports at that moment.
        /// </summary>
        private ILeaderboardTypes ldbTypesManager;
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
                ldbManager = (LeaderboardManagerTournament)ev.instance;

                // Entries are registered only after ldbManager has been assigned.
                AddServerDebug();
            });

            //Getting the ldb types manager
            EventBus.Instance.AddListener<ProviderRequestAsync<ILeaderboardTypes>>(this, (ev) =>
            {
                ldbTypesManager = ev.instance;
            });

            AddModalDebug();
        }

        private void AddServerDebug()
        {
            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB send score to server", function = () =>
            {
                // Publishes the update event rather than calling the manager directly.
                Jalbelio.Events.EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardUpdateWithCurrentScore());
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB score +1", function = () =>
            {
                // Each call asks for the current type separately; the +10 to +10000 entries repeat
                // this pattern with larger amounts.
                ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(),1);
                ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB score +10", function = () =>
            {
                ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 10);
                ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB score +100", function = () =>
            {
                ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 100);
                ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB score +1000", function = () =>
            {
                ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 1000);
                ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB score +10000", function = () =>
            {
                ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 10000);
                ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
            } });

            eventBus.Publish(new AddDebugFunctionWithParam(){name = "Leaderboard/LDB score +manual", functionWithParam = (v) =>
            {
                // Input that long.TryParse rejects does nothing; accepted values, including
                // negative ones such as -50, are passed unchanged, so 250 adds 250.
                long result = 0;
                if(long.TryParse(v, out result))
                {
                    ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), result);
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB fake 90 users", function = () =>
            {
                // The fake-user entries differ only in the count they pass: 90, 9, 3 or 1.
                ldbManager.MakeFakeUsersForTowerLdb(90);
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB fake 9 users", function = () =>
            {
                ldbManager.MakeFakeUsersForTowerLdb(9);
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB fake 3 users", function = () =>
            {
                ldbManager.MakeFakeUsersForTowerLdb(3);
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/LDB fake 1 user", function = () =>
            {
                ldbManager.MakeFakeUsersForTowerLdb(1);
            } });

            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/Open LDB Animated", function = () =>
            {
                // Opens the tournament screen, constructed without a ScreenType argument.
                Jalbelio.Events.EventBus.Instance.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.LeaderboardTournamentScreen()));
            } });
        }

        /// <summary>
        /// Add controls for modals
        /// </summary>
        private void AddModalDebug()
        {
            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/Open LDB Reward First Place", function = () =>
            {
                // Publishes a reset before opening the reward screen; this entry and the next
                // differ in the reset's arguments and currency.
                eventBus.Publish(new LeaderboardChannel.LeaderboardReset(100, 1, 10, CurrencyName.Magic));
                eventBus.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.LeaderboardRewardScreen(ScreenType.Modal),true));
            } });

            eventBus.Publish(new AddDebugFunction() { name = "Leaderboard/Open LDB Reward", function = () =>
            {
                eventBus.Publish(new LeaderboardChannel.LeaderboardReset(100,10,50, CurrencyName.PiggyBank));
                eventBus.Publish(new Jalbelio.Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.LeaderboardRewardScreen(ScreenType.Modal),true));
            } });

            eventBus.Publish(new AddDebugFunction(){name = "Leaderboard/Publish reset", function = () =>
            {
                // Publishes the same reset as the previous entry but opens no screen.
                eventBus.Publish(new LeaderboardChannel.LeaderboardReset(100,10,50,CurrencyName.PiggyBank));
            } });
        }
    }
}
