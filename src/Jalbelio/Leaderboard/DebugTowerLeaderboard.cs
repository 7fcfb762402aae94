/*
 * Adds leaderboard debug-menu actions, in debug builds only. Start collects the storage, user,
 * leaderboard-type and tournament providers from the event bus. When the LeaderboardBase provider
 * arrives, it registers AddDebugFunction entries that set or add scores, purge and resend user
 * data, and create fake players. Other entries trigger hall-of-fame moves and publish reset
 * events. Each action reads the other providers only when invoked, so those must have arrived by
 * then.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Leaderboard;
using Jalbelio.Leaderboard.Testing;
using Jalbelio.Tower;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
    public class DebugTowerLeaderboard : LanmeLia
    {
        private TowerLeaderboardManager ldbManager;
        private PlayerStorageTowerBase storage;
        private AlraVex.UserManager userManager;
        private ILeaderboardTypes ldbTypesManager;
        private TowerTournamentManager tournamentManager;

        /// <summary>
        /// Outside a debug build this returns before base.Start, so no listeners or debug entries
        /// are added.
        /// </summary>
        void Start()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }
            base.Start();
            EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ProviderRequestAsync<PlayerStorageTowerBase> ev) => {

                storage = ev.instance;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.UserManager>>(this, (ProviderRequestAsync<AlraVex.UserManager> ev) => {

                userManager = ev.instance;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<LeaderboardBase>>(this, (ProviderRequestAsync<LeaderboardBase> ev) => {

                // The cast needs the published instance to be a TowerLeaderboardManager; any other
                // LeaderboardBase throws InvalidCastException here, and AddServerDebug is not
                // reached.
                ldbManager = (TowerLeaderboardManager)ev.instance;
                AddServerDebug();
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<ILeaderboardTypes>>(this, (ProviderRequestAsync<ILeaderboardTypes> ev) => {

                ldbTypesManager = ev.instance;
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, (ProviderRequestAsync<AlraVex.BaseTournamentManager> ev) => {

                tournamentManager = (TowerTournamentManager)ev.instance;
            });
        }


        /// <summary>
        /// Runs each time a LeaderboardBase provider event arrives. Every entry's name starts with
        /// "Leaderboard/".
        /// </summary>
        void AddServerDebug()
        {
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB send score to server",
                function = () =>
                {
                    // Goes through the event bus rather than the manager, so any listener for
                    // LeaderboardUpdateWithCurrentScore handles it.
                    Jalbelio.Events.EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardUpdateWithCurrentScore());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB purge",
                function = () =>
                {
                    // Zeroes the type's points and publishes a zero score update on the board's
                    // bus before the server-side reset.
                    ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 0);
                    userManager.userPlayer.gameData.board.myBus.Publish(new BoardChannel.ScoreUpdateEvent(0, 0, userManager.userPlayer, null));
                    // The sequence runs DeleteUserData, waits 0.5 seconds, then resends user data
                    // without a score.
                    var sequence = DOTween.Sequence();
                    sequence.AppendCallback(()=> {
                        ldbManager.DeleteUserData();
                    });
                    sequence.AppendInterval(0.5f);
                    sequence.AppendCallback(()=> {
                        ldbManager.SendUserDataToServer(false);
                    });
                    sequence.Play();
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB set score 1100",
                function = () =>
                {
                    // The leaderboard points and the stored memory score are set to the same
                    // value, then ranks are fetched with that score.
                    ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 1100);
                    storage.ScoreCurrentMemory = 1100;
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB score +1000",
                function = () =>
                {
                    
                    // Adds to the pending increment instead of setting an absolute value; the
                    // stored score gets the same +1000 before the fetch.
                    ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType() , 1000);
                    storage.ScoreCurrentMemory += 1000;
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB score +10000",
                function = () =>
                {
                    // Same as the +1000 entry with 10000.
                    ldbManager.AddOrDeductPointsToIncrement(ldbTypesManager.GetCurrentLeaderboardType(), 10000);
                    storage.ScoreCurrentMemory += 10000;
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB set score 50000",
                function = () =>
                {
                    ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 50000);
                    storage.ScoreCurrentMemory = 50000;
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB set score 100001",
                function = () =>
                {
                    ldbManager.SetPointsAbsolute(ldbTypesManager.GetCurrentLeaderboardType(), 100001);
                    storage.ScoreCurrentMemory = 100001;
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB fake 9 users",
                function = () =>
                {
                    // The argument is how many fake users MakeFakeUsersForTowerLdb makes for the
                    // tower leaderboard.
                    ldbManager.MakeFakeUsersForTowerLdb(9);
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB fake 3 users",
                function = () =>
                {
                    ldbManager.MakeFakeUsersForTowerLdb(3);
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB fake 1 user",
                function = () =>
                {
                    ldbManager.MakeFakeUsersForTowerLdb(1);
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB fake PRO",
                function = () =>
                {
                    // Adds a fake player through CreateFakeUnbeatablePlayer.
                    ldbManager.CreateFakeUnbeatablePlayer();
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB refresh",
                function = () =>
                {
                    // Refetches ranks, sending the manager's pending points.
                    ldbManager.FetchRankDataFromServer(ldbTypesManager.GetCurrentLeaderboardType());
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB Hall Of Fame",
                function = () =>
                {
                    // Seeds last-leaderboard data for TOWER_DAILY and moves to the hall of fame.
                    // It then sets the moveToNewLeaderboardPPKey pref and publishes a reset event
                    // with true as its first argument.
                    ldbManager.SetLastLeaderboardData(LeaderboardTypes.Types.TOWER_DAILY, 1, 5, 1000, 1);
                    ldbManager.MoveToHallOfFame();
                    MHPlayerPrefs.SetPref("moveToNewLeaderboardPPKey", true);
                    EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardReset(true, 1000, 1, 5));
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/LDB Mock reset",
                function = () =>
                {
                    // Clears LeaderboardMockupServerData.beforeReset.
                    LeaderboardMockupServerData.beforeReset = false;
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/Fake HOF top 3 Reset",
                function = () =>
                {
                    // The tournament manager reset runs before the tower model restarts for the
                    // hall of fame.
                    tournamentManager.ResetForHOF();

                    tournamentManager.modelAsTower.RestartForHOF();
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/Trigger Reset Event",
                function = () =>
                {
                    // Publishes a reset event with false as its first argument.
                    EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardReset(false, 100, 10, 0));
                }
            });
            eventBus.Publish(new AddDebugFunction
            {
                name = "Leaderboard/Trigger Reset Event No rank and multiplier",
                function = () =>
                {
                    // Publishes a reset event that also passes 1 and "multiplier" as extra
                    // arguments.
                    EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardReset(false, 100, 0, 1, 1, "multiplier"));
                }
            });
            
            
        }

        
    }
}
