/*
 * Runs the game's network jobs end to end against a local game server. xUnit builds a new instance
 * for each test, so the constructor gives every test a new data folder, a restarted server and a
 * freshly booted "cha1" game whose modules have finished loading. The tests then cover an
 * encrypted web request, the persistent connection's request path, the failure callbacks for an
 * unknown endpoint, a second session of the same user, and the analytics queue kept in SQLite.
 * Each wait goes through Engine.RunUntil inside Assert.True, so a condition that never comes fails
 * the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP.SocketIO;
using GameServer;
using Jalbelio.Analytics;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Framework.PersistentConnection;
using PlatformSupport.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Network
{
    /// <summary>
    /// The network jobs, through the game's own WebRequest, PersistentConnectionManager and
    /// DBHelper, against the game-server stand-in (started once, on 127.0.0.1).
    /// </summary>
    public class NetworkJobsTests
    {
        public NetworkJobsTests()
        {
            // A unique temporary folder for each test keeps saved state from an earlier test from
            // being loaded.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "network-tests-" + Guid.NewGuid().ToString("N")));
            // A fresh server: an earlier test may have moved the last one's clock on.
            ServerHost.Stop();
            ServerHost.Start();
            bool loaded = false;
            Player.SceneSetup.Boot("cha1");
            // loaded is set only by this listener, and RunUntil keeps stepping the engine until it
            // is.
            EventBus.Instance.AddListener<MHModuleChannel.ModulesLoadFinished>(this, e => loaded = true);
            Assert.True(Engine.RunUntil(() => loaded));
        }

        [Fact]
        public void EncryptedWebRequestReachesTheServerAndItsAnswerIsRead()
        {
            // Both the success and the failure callbacks store the result, so the wait ends either
            // way and status tells which one ran.
            WebRequest.Result result = null;
            var options = new WebRequest.Options(5000) { requestType = WebRequest.RequestType.BestHTTP };
            // The ai_level sent here is read back from the first game in the answer further down.
            var json = "{\"ai_level\":\"4\"}";
            new WebRequest().Execute(ConfigManager.ConfigUrls.Mhapi_base + "/cil3/v2/User",
                new Dictionary<string, string> { { "game", "CHA1" }, { "device_id", "device-a" }, { "json", json } },
                new WebRequest.WebRequestCallback(r => result = r, r => result = r), options);

            Assert.True(Engine.RunUntil(() => result != null));
            Assert.Equal(WebRequest.StatusCodes.OK, result.status);
            var data = result.GetResponseAsJSON()["data"];
            Assert.Equal("4", data["games"][0]["ai_level"].Value);
            // The cilId in the answer must be one the server itself handed out.
            Assert.Contains(data["cilId"].Value, ServerHost.Current.CilIds);
        }

        [Fact]
        public void PersistentConnectionConnectsPassesItsTestAndSurvivesARequest()
        {
            var connection = PersistentConnectionManager.Instance;
            // A server time above zero means the connection has received at least one time from
            // the server.
            Assert.True(Engine.RunUntil(() => connection.GetLastKnownServerTime() > 0));
            int serverTime = connection.GetLastKnownServerTime();
            Assert.Equal(PersistentConnectionStatus.Connected, connection.GetCurrentStatus());
            // The server time is expected within 60 seconds either side of the local clock.
            Assert.InRange(serverTime, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);

            string body = null;
            int status = 0;
            // The failure callback stores its error text in body, so the wait ends on either
            // outcome.
            connection.WebRequest(ConfigManager.ConfigUrls.Mhapi_base + "/cil3/v2/User",
                new Dictionary<string, string> { { "game", "CHA1" }, { "device_id", "device-b" } },
                (error, code, text) => { status = code; body = text; },
                (error, code, text) => { status = code; body = error; }, 5f);

            Assert.True(Engine.RunUntil(() => body != null));
            Assert.Equal(200, status);
            Assert.Contains("\"device-b\"", body);
            // Running 6 seconds, past the 5-second timeout given to the request, checks that no
            // late timeout drops the connection.
            Engine.Run(6f);
            Assert.Equal(PersistentConnectionStatus.Connected, connection.GetCurrentStatus());
        }

        [Fact]
        public void RequestsTheServerRejectsEndInTheirFailCallbacks()
        {
            WebRequest.Result failed = null;
            // The success callback throws, so an answer that counts as success fails the test.
            new WebRequest().Execute(ConfigManager.ConfigUrls.Mhapi_base + "/cil3/v2/NoSuchEndpoint",
                new Dictionary<string, string> { { "game", "CHA1" } },
                new WebRequest.WebRequestCallback(r => throw new InvalidOperationException("succeeded"), r => failed = r),
                new WebRequest.Options(5000) { requestType = WebRequest.RequestType.BestHTTP });
            Assert.True(Engine.RunUntil(() => failed != null));
            Assert.Equal(WebRequest.StatusCodes.ERROR, failed.status);
            Assert.Equal(404, failed.statusCode);

            var connection = PersistentConnectionManager.Instance;
            // The connection has to be Connected before a request can go through it.
            Assert.True(Engine.RunUntil(() => connection.GetCurrentStatus() == PersistentConnectionStatus.Connected));
            string error = null;
            int status = 0;
            connection.WebRequest(ConfigManager.ConfigUrls.Mhapi_base + "/cil3/v2/NoSuchEndpoint", new Dictionary<string, string>(),
                (e, code, text) => throw new InvalidOperationException("succeeded"),
                (e, code, text) => { status = code; error = e; }, 5f);
            Assert.True(Engine.RunUntil(() => error != null));
            Assert.Equal(404, status);
            Assert.Contains("unknown endpoint", error);
        }

        [Fact]
        public void ASecondSessionOfTheSameUserKicksTheFirst()
        {
            var connection = PersistentConnectionManager.Instance;
            bool joined = false, kicked = false;
            EventBus.Instance.AddListener<PersistentConnectionChannel.KickedFromRoom>(this, e => kicked = true);
            Assert.True(Engine.RunUntil(() => connection.GetCurrentStatus() == PersistentConnectionStatus.Connected));
            connection.JoinRoom("user-1", ok => joined = ok);
            Assert.True(Engine.RunUntil(() => joined));

            // A second socket with its own manager and the same game and thread query values joins
            // as "user-1" once connected. The test then waits for the first session to receive
            // KickedFromRoom.
            var secondDevice = new SocketManager(new Uri("wss://mp-1.multiplayer.example:443/socket.io/"), new SocketOptions
            {
                AdditionalQueryParams = new ObservableDictionary<string, string>
                {
                    { "game", ConfigManager.ConfigMain.configBundle.ToString().ToLower() }, { "thread", "1" }
                }
            });
            secondDevice.Socket.On(SocketIOEventTypes.Connect, (socket, packet, args) => socket.Emit("device_join", "user-1"));

            Assert.True(Engine.RunUntil(() => kicked));
            // Closes the extra socket so it does not outlive the test.
            secondDevice.Close();
        }

        [Fact]
        public void AnalyticsQueueIsStoredInSQLiteUnderPersistentDataPath()
        {
            // Dropped before and after the test so that no helper named "mhdb" carries over
            // between tests.
            DBHelper.ResetInstance("mhdb");
            var manager = new GameObject("MHDBManager").AddComponent<MHDBManager>();
            // One engine step runs between adding the manager and asking for its helper, so the
            // manager's start-up has run.
            Engine.Step();
            var helper = MHDBManager.GetHelper();
            var table = new MHAnalyticsTable(helper);
            helper.Register<MHAnalyticsSchema>(table);
            table.InsertAll(new List<MHAnalyticsSchema>
            {
                new MHAnalyticsSchema { Data = "first" }, new MHAnalyticsSchema { Data = "second" }, new MHAnalyticsSchema { Data = "third" }
            });

            // Of three events inserted, the batch of two holds the first two in insertion order.
            var batch = table.GetEvents(2);
            Assert.Equal(new[] { "first", "second" }, batch.ConvertAll(e => e.Data));
            // Removing the queued batch leaves one event, "third", so a request for five returns
            // only that one.
            table.DeleteQueuedEvents();
            Assert.Equal("third", Assert.Single(table.GetEvents(5)).Data);
            // The database file lives at persistentDataPath/db/mhdb.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "db", "mhdb")));
            DBHelper.ResetInstance("mhdb");
        }
    }
}
