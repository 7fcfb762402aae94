using System;
using System.IO;
using BestHTTP.SocketIO;
using GameServer;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Account
{
    /// <summary>The persistent connection to the game-server stand-in: server time, one session a user, lost connection.</summary>
    public class ConnectionJobsTests
    {
        private static readonly object owner = new object();

        private static T Boot<T>(string game) where T : class
        {
            ServerHost.Stop();
            ServerHost.Start();
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "connection-tests-" + Guid.NewGuid().ToString("N")));
            Player.SceneSetup.Boot(game);
            T instance = null;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<T>>(owner, e => instance = e.instance);
            Assert.True(Engine.RunUntil(() => instance != null, 10f));
            return instance;
        }

        /// <summary>The connection test at connect answers with the server's time, which the game keeps.</summary>
        [Fact]
        public void TheConnectionTestSetsTheServerTime()
        {
            var connection = (PersistentConnectionManager)Boot<IPersistentConnectionManager>("cha1");
            Assert.True(Engine.RunUntil(() => connection.GetLastKnownServerTime() != 0, 10f));
            Assert.InRange(connection.GetLastKnownServerTime(), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
        }

        /// <summary>
        /// The same user joining from a second device kicks this one out during its round: the
        /// popup comes in and CIL stops sending; Retry takes the session back.
        /// </summary>
        [Fact]
        public void ASecondDeviceOfTheSameUserKicksThisOneWithItsPopup()
        {
            var cil = Boot<CILManager>("tower");
            bool joined = false;
            bool? popup = null;
            EventBus.Instance.AddListener<PersistentConnectionChannel.OnJoinedRoom>(owner, e => joined = true);
            EventBus.Instance.AddListener<UniqueActiveSessionChannel.UniqueActiveSessionModalAction>(owner, e => popup = e.popupOpened);
            Assert.True(Engine.RunUntil(() => joined && GameKlondikeBase.Instance != null && GameKlondikeBase.Instance.gameStarted, 30f));

            var other = new SocketManager(new Uri("wss://mp-1.multiplayer.example:443/socket.io/"), new SocketOptions
            {
                AdditionalQueryParams = new PlatformSupport.Collections.ObjectModel.ObservableDictionary<string, string> { { "game", "dev_tow1" } }
            });
            other.Socket.On(SocketIOEventTypes.Connect, (socket, packet, args) => socket.Emit("device_join", cil.currentDocument.cilID));
            other.Open();
            Assert.True(Engine.RunUntil(() => popup == true, 10f));
            var retry = GameObject.Find("MHNavManager/CanvasPopup/unique_active_session/Popup(Clone)/Panel/Retry");
            Assert.True(Engine.RunUntil(() => retry.GetComponent<UnityEngine.UI.Button>().interactable, 5f));
            Player.UiInspector.Tap(retry);
            Assert.True(Engine.RunUntil(() => popup == false, 10f));
            other.Close();
        }

        /// <summary>
        /// The same user joining from a second device before this one's round is ready stops this
        /// one's cloud sync at once, not only when the board is ready.
        /// </summary>
        [Fact]
        public void ASecondDeviceJoiningBeforeTheBoardIsReadyStopsThisOnesSyncAtOnce()
        {
            var cil = Boot<CILManager>("tower");
            bool joined = false, boardReady = false;
            bool? canSend = null;
            EventBus.Instance.AddListener<PersistentConnectionChannel.OnJoinedRoom>(owner, e => joined = true);
            EventBus.Instance.AddListener<Jalbelio.BoardV2.BoardV2Channel.BoardReadyAfterInitPlayer>(owner, e => boardReady |= e.boardModel.isLocalUser);
            EventBus.Instance.AddListener<CilEventChannel.SetCILCanSendData>(owner, e => canSend = e.enabled);
            Assert.True(Engine.RunUntil(() => joined, 30f));

            var other = new SocketManager(new Uri("wss://mp-1.multiplayer.example:443/socket.io/"), new SocketOptions
            {
                AdditionalQueryParams = new PlatformSupport.Collections.ObjectModel.ObservableDictionary<string, string> { { "game", "dev_tow1" } }
            });
            other.Socket.On(SocketIOEventTypes.Connect, (socket, packet, args) => socket.Emit("device_join", cil.currentDocument.cilID));
            other.Open();
            Assert.True(Engine.RunUntil(() => canSend == false || boardReady, 10f));
            Assert.False(boardReady);
            other.Close();
        }

        /// <summary>
        /// A cloud sync that fails in an outage (the socket fails the requests it held) leaves CIL
        /// free to sync: once the server is back, the next change reaches it.
        /// </summary>
        [Fact]
        public void ASyncFailedInAnOutageDoesNotStopLaterSyncs()
        {
            var cil = Boot<CILManager>("cha1");
            Assert.True(Engine.RunUntil(() => cil.HasData() && !cil.syncInProgress, 20f));
            bool failed = false;
            EventBus.Instance.AddListener<CilEventChannel.SyncFinished>(owner, e => failed |= !e.newDocumentWithSuccess);
            ServerHost.Stop();
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(1, CurrencyUpdateSource.Reward));
            Assert.True(Engine.RunUntil(() => failed, 30f));

            ServerHost.Start();
            EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(1, CurrencyUpdateSource.Reward));
            Assert.True(Engine.RunUntil(() => ServerHost.Current.CilIds.Count > 0, 30f));
        }

        /// <summary>
        /// The server going away shows the lost-connection popup; Try again while it is still away
        /// gives the buttons back; Try again once it is back reconnects and closes it.
        /// </summary>
        [Fact]
        public void LosingTheConnectionShowsItsPopupAndTryAgainRecovers()
        {
            var connection = (PersistentConnectionManager)Boot<IPersistentConnectionManager>("cha1");
            bool? popup = null;
            EventBus.Instance.AddListener<PersistentConnectionChannel.LostConnectionModalAction>(owner, e => popup = e.popupOpened);
            Assert.True(Engine.RunUntil(() => connection.GetLastKnownServerTime() != 0 && GameObject.Find("MHNavManager/CanvasModal").GetComponentInChildren<Jalbelio.Modals.ModalViewModel>() != null, 20f));

            ServerHost.Stop();
            Assert.True(Engine.RunUntil(() => popup == true, 20f));
            var tryAgain = GameObject.Find("MHNavManager/CanvasPopup/lost_connection/ModalPartialWithBackground(Clone)/Panel/TryAgain");
            var button = tryAgain.GetComponent<UnityEngine.UI.Button>();
            Engine.Run(1f);
            Player.UiInspector.Tap(tryAgain);
            Assert.False(button.interactable);
            Assert.True(Engine.RunUntil(() => button.interactable, 20f));

            ServerHost.Start();
            Player.UiInspector.Tap(tryAgain);
            Assert.True(Engine.RunUntil(() => popup == false, 20f));
            Assert.Equal(PersistentConnectionStatus.Connected, connection.GetCurrentStatus());
        }
    }
}
