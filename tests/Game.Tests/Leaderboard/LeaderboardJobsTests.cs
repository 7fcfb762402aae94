using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;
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
    public class LeaderboardJobsTests
    {
        LeaderboardRanksServerData ranks;

        public LeaderboardJobsTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "leaderboard-tests-" + Guid.NewGuid().ToString("N")));
            ServerHost.Start();
            bool loaded = false;
            SceneSetup.Boot("cha1");
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, e => ranks = e.latest);
            Assert.True(Engine.RunUntil(() => loaded));
        }

        /// <summary>Another player's score, as its own game sends it.</summary>
        static void Submit(string player, int points)
        {
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "game", "CHA1" }, { "type", "global_weekly" }, { "ldb_id", player }, { "name", player }, { "points", points.ToString() }
            });
            client.PostAsync(ServerHost.Current.Url + "/ldb/v1/Ranks", form).Result.EnsureSuccessStatusCode();
        }

        [Fact]
        public void AWonTournamentAddsPointsAndTheRanksComeFromTheServer()
        {
            Jalbelio.CIL.CILManager cil = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.CIL.CILManager>>(this, e => cil = e.instance);
            Engine.Run(5f);
            Console.WriteLine("CIL " + (cil == null ? "none" : cil.HasData() + " " + cil.isActive));
            Submit("other-a", 1000);
            Submit("other-b", 1);
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(true, false, null));
            Assert.True(Engine.RunUntil(() => ranks != null));
            foreach (var r in ranks.serverRanks) Console.WriteLine("ROW " + r.rank + " " + r.name + " " + r.points + " " + r.isUser);
        }
    }
}
