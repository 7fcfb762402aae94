/*
 * Keeps one Socket.IO connection to the game server open and carries request-and-reply calls over
 * it. A singleton, created on first access, loads its settings module, subscribes to bus commands
 * and app pause/resume events, and opens the socket. When a connection test gets no reply in time,
 * or the socket drops outside a room leave, it fetches an external check URL; a good reply there
 * means the internet works, so the lost-connection popup shows a servers-down message. Requests
 * made while the socket is closed wait in a queue that a repeating one-second tween drains.
 * Running requests each carry a timeout tween and fail with 408 on disconnect. The flags
 * applicationResumed, lostConnectionModalShowing and disconnectingBecauseLeavingRoom decide which
 * branch runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using BestHTTP.SocketIO;
using DG.Tweening;
using Frankfort.Threading;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.LostConnection;
using Jalbelio.Navigation;
using PersistentConnectionChannel = Jalbelio.Framework.PersistentConnection.PersistentConnectionChannel;
using PlatformSupport.Collections.ObjectModel;
using UnityEngine;

namespace Jalbelio.Framework.PersistentConnection
{
	public class PersistentConnectionManager : LanmeLia, IPersistentConnectionManager
	{
		#region LOCALS
		/// <summary>
		/// Callback shape for socket requests. Failures made on this side use 408 for cancellations
		/// and timeouts, and 500 for a reply with fewer than three items.
		/// </summary>
		public delegate void WebRequestResponse(string error, int statusCode, string body);

		private SocketManager socketManager;
		private PersistentConnectionMHModule module;

		/// <summary>
		/// Sent as the "thread" query parameter whenever a new SocketManager is built. JoinRoom and
		/// LeaveRoom take their own roomId parameter, which hides this field.
		/// </summary>
		private int roomId = 1;
		private static PersistentConnectionManager mInstance;

		private Sequence reconnectSequence;
		/// <summary>
		/// Non-null while a connection test waits for its ack; TestSocketConnectionEvent uses it to
		/// run only one test at a time.
		/// </summary>
		private Sequence eventDurationSequence;
		/// <summary>
		/// Delays the popup decision after a disconnect that happens during resume; OnConnected
		/// kills it so no popup appears once the socket is back.
		/// </summary>
		private Sequence disconnectResumeSequence;
		/// <summary>
		/// Started after the splash screen if the socket is still down; OnConnected kills it.
		/// </summary>
		private Sequence splashScreenLoaderSequence;
		/// <summary>
		/// Deadline timer for the join-room connection test; non-null while that test runs, which
		/// stops a second test from starting.
		/// </summary>
		private Sequence testSocketConnectionAtJoinRoomSquence;
		/// <summary>
		/// Set by the connection_test ack and read when the test deadline fires.
		/// </summary>
		private bool eventReceived = false;
		private bool joinRoomEventReceived = false;
		/// <summary>
		/// Set when the popup is requested and cleared only by the popup's exit callback.
		/// </summary>
		private bool lostConnectionModalShowing = false;
		/// <summary>
		/// ShowLostConnectionModal shows nothing until this is true.
		/// </summary>
		private bool splashScreenLoadedComplete = false;
		/// <summary>
		/// True from app resume until a connect, an error at the attempt limit, or a resume-time
		/// popup decision. While true, ShowLostConnectionModal returns without showing.
		/// </summary>
		private bool applicationResumed = false;

		private LostConnectionModalWithBackground lostConnectionPopup;

		/// <summary>
		/// Keeps the deliberate close in LeaveRoom from starting the popup path; cleared on connect
		/// and on reconnect_failed.
		/// </summary>
		private bool disconnectingBecauseLeavingRoom = false;

		/// <summary>
		/// Server time from the first ack argument; 0 until an ack with arguments arrives.
		/// </summary>
		private int currentServerTime = 0;
		private DateTime connectionTestStartTime;

		/// <summary>
		/// Requests made while the socket was closed; ExecuteQueuedWebRequests sends or fails them.
		/// </summary>
		private List<WebRequestData> webRequestQueue = new List<WebRequestData>();
		/// <summary>
		/// Requests already emitted and waiting for a reply or a timeout. Being in this list is
		/// what lets a reply through in ParseWebRequestResponse.
		/// </summary>
		private List<WebRequestData> runningWebRequests = new List<WebRequestData>();
		/// <summary>
		/// Created once by CheckQueuedEvents and looped without end.
		/// </summary>
		private Sequence executeQueuedWebRequestsRetrySequence;

		/// <summary>
		/// One socket request. url holds the trimmed route, not the full URL. timeoutSequence is
		/// set only when the request is emitted.
		/// </summary>
		private class WebRequestData
		{
			public string url;
			public Dictionary<string, object> emitParams;
			public WebRequestResponse onSuccess;
			public WebRequestResponse onFail;
			public float timeout;
			public Sequence timeoutSequence;

			public WebRequestData(string url, Dictionary<string, object> emitParams, WebRequestResponse onSuccess,
				WebRequestResponse onFail, float timeout)
			{
				this.url = url;
				this.emitParams = emitParams;
				this.onSuccess = onSuccess;
				this.onFail = onFail;
				this.timeout = timeout;
			}

			public override string ToString()
			{
				return "WebRequest " + url;
			}
		}

		#endregion
		#region PROPERTIES

		/// <summary>
		/// The first access builds a GameObject with this component. AttachListeners must run
		/// before Connect, because it loads the module and Connect returns early while the module
		/// is null. The instance then survives scene loads and is published on the bus as the
		/// IPersistentConnectionManager provider.
		/// </summary>
		public static PersistentConnectionManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject socketIODispatcherTheRed = new GameObject();
					socketIODispatcherTheRed.name = "PersistentConnectionManager";
					mInstance = socketIODispatcherTheRed.AddComponent<PersistentConnectionManager>();
					mInstance.enabledLogging = true;

					// Initialize the SocketIO Manager
					mInstance.AttachListeners();
					mInstance.Connect();
					DontDestroyOnLoad(mInstance);
					EventBus.Instance.Publish(
						new StickyChannel.ProviderRequestAsync<IPersistentConnectionManager>(mInstance));

				}

				return mInstance;
			}
		}

		#endregion
		#region PUBLIC METHODS

		/// <summary>
		/// There are only two outcomes: Connected when the socket is open, otherwise Disconnected.
		/// </summary>
		public PersistentConnectionStatus GetCurrentStatus()
		{
			if (socketManager == null) return PersistentConnectionStatus.Disconnected;
			if (socketManager.Socket.IsOpen) return PersistentConnectionStatus.Connected;
			return PersistentConnectionStatus.Disconnected;
		}

		/// <summary>
		/// Once the manager has used up its reconnect attempts, it is closed and dropped so that
		/// Connect builds a new one. Otherwise Connect only reopens the existing manager.
		/// </summary>
		public void Reconnect()
		{
			if (module == null || !module.enabled.AsBool)
			{
				Log("PersistentConnection module is null or disabled!");
				return;
			}

			if (socketManager != null && socketManager.ReconnectAttempts >= module.socketMaxReconnectionAttempts.AsInt)
			{
				//we already tried to reconnect socket at maxAttempts and stopped , need to reinit socket
				socketManager.Close();
				socketManager = null;
			}

			Connect();
		}

		/// <summary>
		/// Clearing the field makes the next Connect build a fresh manager. With no socket,
		/// OnDisconnected runs directly, so listeners hear of the disconnect and pending requests
		/// are failed.
		/// </summary>
		public void Disconnect()
		{
			if (socketManager != null)
			{
				socketManager.Close();
				socketManager = null;
			}
			else
			{
				OnDisconnected();
			}
		}

		/// <summary>
		/// Takes one of three paths: does nothing when the module is missing or disabled, reopens
		/// an existing closed manager, or builds a new one.
		/// </summary>
		public void Connect()
		{
			if (module == null || !module.enabled.AsBool)
			{
				Log("PersistentConnection module is null or disabled!");
				return;
			}
			//if recovers from disconnected
			if (socketManager != null)
			{
				if (!socketManager.Socket.IsOpen)
				{
					socketManager.Open();
				}
				return;
			}

			// Always secure WebSocket on port 443 with the socket.io path; only the host comes
			// from the module.
			string url = "wss://" + module.socketIoURL.AsString + ":443/socket.io/";
			SocketOptions options = new SocketOptions();
			options.AutoConnect = module.socketAutoConnect.AsBool;
			options.ConnectWith = BestHTTP.SocketIO.Transports.TransportTypes.WebSocket;
			options.Reconnection = module.socketReconnection.AsBool;
			options.ReconnectionAttempts = module.socketMaxReconnectionAttempts.AsInt;
			// Module values are milliseconds; for example, a socketReconnectionDelay of 1500
			// becomes a 1.5-second TimeSpan.
			options.ReconnectionDelay = TimeSpan.FromMilliseconds(module.socketReconnectionDelay.AsInt);
			options.ReconnectionDelayMax = TimeSpan.FromMilliseconds(module.socketReconnectionDelayMax.AsInt);
			options.Timeout = TimeSpan.FromMilliseconds(module.socketTimeout.AsInt);

			// The server receives the config bundle name in lower case as "game" and roomId as
			// "thread".
			options.AdditionalQueryParams = new ObservableDictionary<string, string>()
			{
				{"game", ConfigManager.ConfigMain.configBundle.ToString().ToLower()},
				{"thread", roomId.ToString()}
			};

			socketManager = new SocketManager(new Uri(url), options);
			// Handlers are attached before Open is called. Besides the standard events, the
			// reconnect_* names and server_update are registered by name.
			socketManager.Socket.On(SocketIOEventTypes.Connect, AtConnect);
			socketManager.Socket.On(SocketIOEventTypes.Disconnect, AtDisconnect);
			socketManager.Socket.On(SocketIOEventTypes.Error, AtError);
			socketManager.Socket.On(SocketIOEventTypes.Event, AtEvent);
			socketManager.Socket.On("reconnect", AtReconnect);
			socketManager.Socket.On("reconnecting", AtReconnecting);
			socketManager.Socket.On("reconnect_attempt", AtReconnectAttempt);
			socketManager.Socket.On("reconnect_failed", AtReconnectFailed);
			socketManager.Socket.On("server_update", AtServerUpdate);
			socketManager.Open();

		}

		/// <summary>
		/// Test the current socket connection by sending an event
		/// If socket has closed/lost connection since last client request --> it will timeout
		/// After timeout we send a www request to a 3rd party server, recreate the socket and,
		/// if the application was resumed, show the lost connection popup
		/// If the test succeeds while the lost connection popup is showing, the popup is hidden
		/// </summary>
		public void TestSocketConnectionEvent(String eventName)
		{
			// No test runs without a live manager and an enabled module; callers get no result
			// either way.
			if (socketManager == null || module == null || !module.enabled.AsBool) return;
			//send only one request at a time
			if (eventDurationSequence == null)
			{
				eventReceived = false;
				// The start time is used for the round-trip duration reported by
				// SendConnectionTestCompleteEvent, both on ack and on timeout.
				connectionTestStartTime = DateTime.Now;
				socketManager.Socket.Emit("connection_test", OnConnectionTestEventAckCallback);  

				eventDurationSequence = DOTween.Sequence();
				// DOTween intervals are in seconds, so socketEventMaxResponseTime is the deadline
				// in seconds.
				eventDurationSequence.AppendInterval(module.socketEventMaxResponseTime.AsFloat);
				eventDurationSequence.AppendCallback(() =>
				{
					// No ack by the deadline: the socket is treated as dead. After the external
					// ping, the socket is closed and rebuilt. A "200" reply means the internet
					// works, so the servers-down variant is chosen.
					if (!eventReceived)
					{
						Ping3rdPartyServer((response) =>
						{
							if (socketManager != null)
							{
								socketManager.Close();
								socketManager = null;
							}
							ShowLostConnectionAtResume(!string.IsNullOrEmpty(response));
							// A popup that is up gets the failed test as its connect result, so the
							// loader that Try again started stops while the socket is rebuilt.
							if (lostConnectionModalShowing)
							{
								EventBus.Instance.Publish(new PersistentConnectionChannel.OnConnectRequestFinished(false, !string.IsNullOrEmpty(response)));
							}
							Connect();
							if (string.IsNullOrEmpty(response))
							{
								Log("TestSocketConnectionEvent connection 3rdParty FAIL!");
							}
						});

						// The timeout is reported right away, before the external ping finishes.
						SendConnectionTestCompleteEvent(connectionTestStartTime, WebRequestStatus.TimeOut);
					}
					else
					{
						// Reached when eventReceived is already true at the deadline. The flag is
						// reset, and a popup that is up is closed because the link is working.
						eventReceived = false;
						if (lostConnectionModalShowing)
						{
							Log("HideLostConnectionModal since connection OK after TEST");
							HideLostConnectionModal();
						}
					}
					// Clearing the field lets the next test start.
					eventDurationSequence = null;
				});
				eventDurationSequence.Play();
			}
		}

		/// <summary>
		/// Marks the test answered and stops its deadline timer so the timeout branch does not run.
		/// OnConnected also sends connection_test with this callback but without a timer, so there
		/// only the server-time part applies.
		/// </summary>
		private void OnConnectionTestEventAckCallback(Socket socket, Packet originalPacket, params object[] args)
		{
			eventReceived = true;
			if (eventDurationSequence != null)
			{
				eventDurationSequence.Complete();
				if (eventDurationSequence != null)
				{
					eventDurationSequence.Kill();
				}
				eventDurationSequence = null;
			}
			// Convert first item of args to be an int (for currentServerTime)
			try
			{
				// The first ack argument is taken as server time; for example, a value "1234"
				// becomes 1234. The timestamp and a Success report are published only when
				// arguments exist. A failed conversion is logged and not rethrown.
				if (args != null && args.Length > 0)
				{
					currentServerTime = Convert.ToInt32(args[0]);
					EventBus.Instance.Publish(new PersistentConnectionChannel.ReceivedServerTimeStamp(currentServerTime));
					SendConnectionTestCompleteEvent(connectionTestStartTime, WebRequestStatus.Success);
				}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
			}

		}

		private void AtConnect(Socket socket, Packet packet, params object[] args)
		{
			OnConnected();
		}

		private void AtDisconnect(Socket socket, Packet packet, params object[] args)
		{
			OnDisconnected();
		}

		/// <summary>
		/// Joins all arguments with spaces for the log. When the socket is down and the next
		/// attempt would reach the limit, the resume flag is cleared so OnDisconnected takes the
		/// immediate popup path. For example, with a limit of 5 and 4 attempts made, 4 + 1 &gt;= 5
		/// holds.
		/// </summary>
		private void AtError(Socket socket, Packet packet, params object[] args)
		{
			string str = string.Empty;
			if (args != null)
			{
				foreach (object item in args)
				{
					str += item.ToString() + " ";
				}
			}
			Log("Socket error: " + str);
			if (GetCurrentStatus() == PersistentConnectionStatus.Disconnected)
			{
				if (socketManager != null && socketManager.ReconnectAttempts + 1 >= module.socketMaxReconnectionAttempts.AsInt)
				{
					applicationResumed = false;
					OnDisconnected();
				}
			}
		}

		private void AtEvent(Socket socket, Packet packet, params object[] args)
		{
		}

		private void AtReconnect(Socket socket, Packet packet, params object[] args)
		{
		}
		private void AtReconnecting(Socket socket, Packet packet, params object[] args)
		{
		}
		private void AtReconnectAttempt(Socket socket, Packet packet, params object[] args)
		{
		}
		/// <summary>
		/// Tells listeners the connect failed with no servers-down information. The resume popup
		/// path then runs, and the leave-room flag is cleared so later drops show the popup again.
		/// </summary>
		private void AtReconnectFailed(Socket socket, Packet packet, params object[] args)
		{
			EventBus.Instance.Publish(new PersistentConnectionChannel.OnConnectRequestFinished(false, false));
			ShowLostConnectionAtResume();
			disconnectingBecauseLeavingRoom = false;
		}

		/// <summary>
		/// Accepts exactly one argument, a dictionary. Only from=server, action=device_join and
		/// data.type=connect counts as being kicked from the room. Missing keys throw, and the
		/// exception is caught and logged.
		/// </summary>
		private void AtServerUpdate(Socket socket, Packet packet, params object[] args)
		{
			if (args == null || args.Length != 1)
			{
				Logger.Error("ServerUpdate got invalid data , null , incorrect length or not string!");
				return;
			}

			try
			{
				Dictionary<string, System.Object> serverUpdate = args[0] as Dictionary<string, System.Object>;
				if (serverUpdate != null)
				{
					if (serverUpdate["from"].ToString() == "server" && serverUpdate["action"].ToString() == "device_join")
					{
						Dictionary<string, System.Object> reasonData = serverUpdate["data"] as Dictionary<string, System.Object>;
						if (reasonData != null)
						{
							string connectionType = reasonData["type"].ToString();
							if (connectionType == "connect")
							{
								OnKickedFromRoom();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
			}
		}

		/// <summary>
		/// Acts at most once per resume because the flag is cleared before the ping. Clearing it
		/// also lets ShowLostConnectionModal get past its resume check. The message choice comes
		/// from this method's own ping result.
		/// </summary>
		private void ShowLostConnectionAtResume(bool showServersDownMessage = false)
		{
			if (applicationResumed)
			{
				applicationResumed = false;
				Ping3rdPartyServer((response) =>
				{
					ShowLostConnectionModal(!string.IsNullOrEmpty(response));
				});
			}
		}

		/// <summary>
		/// Marks the splash as done, which the popup requires. If the socket is still down, waits
		/// socketSplashScreenReconnectResponseTime seconds, pings, and shows the popup only if the
		/// socket is still down when the ping returns.
		/// </summary>
		public void SplashScreenLoaderFinished()
		{
			splashScreenLoadedComplete = true;
			if (GetCurrentStatus() == PersistentConnectionStatus.Disconnected)
			{
				splashScreenLoaderSequence = DOTween.Sequence();
				splashScreenLoaderSequence.AppendInterval(module.socketSplashScreenReconnectResponseTime.AsFloat);
				splashScreenLoaderSequence.AppendCallback(() =>
				{
					splashScreenLoaderSequence = null;
					Ping3rdPartyServer((response) =>
					{
						//didnt connect even after 3rd party response
						if (GetCurrentStatus() == PersistentConnectionStatus.Disconnected)
						{
							ShowLostConnectionModal(!string.IsNullOrEmpty(response));
						}
					});
				});
				splashScreenLoaderSequence.Play();
			}
		}

		/// <summary>
		/// Only asks the popup to finish; lostConnectionModalShowing is cleared by the popup's
		/// atModalExit callback.
		/// </summary>
		public void HideLostConnectionModal()
		{
			if (lostConnectionPopup != null)
			{
				lostConnectionPopup.Finish();
			}
		}

		/// <summary>
		/// The gates run in order: popup setting, splash done, already showing, resume. An open
		/// popup is not shown again. A ping refreshes it instead, through
		/// OnConnectRequestFinished(false, servers-down).
		/// </summary>
		public void ShowLostConnectionModal(bool showServersDownMessage = false)
		{
			if (!module.popupEnabled.AsBool) return;
			if (!splashScreenLoadedComplete) return;
			if (lostConnectionModalShowing)
			{
				//check if we can close it
				Ping3rdPartyServer((response) =>
				{
					EventBus.Instance.Publish(new PersistentConnectionChannel.OnConnectRequestFinished(false, !string.IsNullOrEmpty(response)));
				});
				return;
			}

			if (applicationResumed) return;

			lostConnectionModalShowing = true;
			// The popup is created once through the slot bus and reused after that. Its setup
			// callback stores the component, brings it to the front and wires the exit handler.
			if (lostConnectionPopup == null)
			{
				EventBus.Instance.Publish(new SlotChannel.ForceAttachGameObject("lost_connection", Jalbelio.Navigation.Manager.ScreenType.Popup, "LostConnection", "ModalPartialWithBackground",
						new SlotChannel.CustomModalSetup(go =>
						{
							GameObjectHelper.ResetLocalPositionScaleRotation(go, true);
							go.transform.SetAsLastSibling();
							lostConnectionPopup = go.GetComponent<LostConnectionModalWithBackground>();
							if (lostConnectionPopup != null)
							{
								lostConnectionPopup.atModalExit = () =>
								{
									lostConnectionModalShowing = false;
									EventBus.Instance.Publish(new PersistentConnectionChannel.OnCloseLostConnectionPopup());
								};
								lostConnectionPopup.ShowModalWithServerStatus(showServersDownMessage);
							}
						})));
			}
			else
			{
				lostConnectionPopup.gameObject.transform.SetAsLastSibling();
				lostConnectionPopup.ShowModalWithServerStatus(showServersDownMessage);
			}

			EventBus.Instance.Publish(new PersistentConnectionChannel.OnShowLostConnectionPopup());
		}

		private void OnDestroy()
		{
			if (socketManager != null) socketManager.Close();
		}

		#endregion
		#region PRIVATE METHODS
		/// <summary>
		/// Clears the resume state, reports success, and kills every pending delay so no late popup
		/// appears. It then asks for server time with connection_test and makes sure the
		/// queue-drain loop is running.
		/// </summary>
		public void OnConnected()
		{
			applicationResumed = false;
			EventBus.Instance.Publish(new PersistentConnectionChannel.OnConnectRequestFinished(true, false));
			disconnectingBecauseLeavingRoom = false;
			if (disconnectResumeSequence != null)
			{
				disconnectResumeSequence.Kill();
				disconnectResumeSequence = null;
			}
			if (splashScreenLoaderSequence != null)
			{
				splashScreenLoaderSequence.Kill();
				splashScreenLoaderSequence = null;
			}
			if (reconnectSequence != null)
			{
				reconnectSequence.Kill();
				reconnectSequence = null;
			}
			if (socketManager != null && socketManager.Socket != null)
			{
				connectionTestStartTime = DateTime.Now;
				socketManager.Socket.Emit("connection_test", OnConnectionTestEventAckCallback);
			}
			else
			{
				Log("Received an OnConnected with disconnected socket!");
			}
			CheckQueuedEvents();

		}

		/// <summary>
		/// Unless the close came from a room leave, the popup path starts: right after a ping
		/// normally, or after a delay while resuming. In the resume case, status is checked both
		/// before and after the ping. After that, every running and queued request fails with 408.
		/// </summary>
		public void OnDisconnected()
		{
			if (!disconnectingBecauseLeavingRoom)
			{
				if (applicationResumed)
				{
					Log("Application disconnected at resume");
					disconnectResumeSequence = DOTween.Sequence();
					disconnectResumeSequence.AppendInterval(module.socketEventMaxResponseTime.AsFloat);
					disconnectResumeSequence.AppendCallback(() =>
					{
						if (GetCurrentStatus() == PersistentConnectionStatus.Disconnected)
						{
							Ping3rdPartyServer((response) =>
							{
								if (GetCurrentStatus() == PersistentConnectionStatus.Disconnected)
								{
									ShowLostConnectionModal(!string.IsNullOrEmpty(response));
								}
							});
						}
					});
					disconnectResumeSequence.Play();
				}
				else
				{
					Ping3rdPartyServer((response) =>
					{
						ShowLostConnectionModal(!string.IsNullOrEmpty(response));
					});
				}
			}
			EventBus.Instance.Publish(new PersistentConnectionChannel.OnDisconnected());
			if (runningWebRequests != null && runningWebRequests.Count > 0)
			{
				// Each timeout tween is killed so WebRequestTimeOut does not call onFail a second
				// time for the same request.
				foreach (var webRequestData in runningWebRequests)
				{
					if (webRequestData.timeoutSequence != null && webRequestData.timeoutSequence.IsPlaying())
					{
						webRequestData.timeoutSequence.Kill();
					}
					webRequestData.timeoutSequence = null;
					if (webRequestData.onFail != null)
					{
						webRequestData.onFail("Request cancelled", 408, "Socket disconnected");
					}
				}
				//remove all elements
				runningWebRequests.Clear();
			}

			if(webRequestQueue != null && webRequestQueue.Count > 0)
			{
				// The queue is copied and cleared first, so an onFail that enqueues a new request
				// does not change the list being iterated.
				var tempList = new List<WebRequestData>(webRequestQueue);
				webRequestQueue.Clear();
				foreach (var webRequestData in tempList)
				{
					if (webRequestData.onFail != null)
					{
						webRequestData.onFail("Request cancelled", 408, "Socket disconnected");
					}
				}
			}
			// The drain loop is started here too, so requests queued after this point are handled
			// once the socket reopens.
			CheckQueuedEvents();
		}

		void AtApplicationPaused(ApplicationChannel.ApplicationPaused ev)
		{
		}

		/// <summary>
		/// Sets the resume flag before testing so that a failed test, or a disconnect, goes through
		/// the resume-specific popup handling.
		/// </summary>
		void AtApplicationResumed(ApplicationChannel.ApplicationResumed ev)
		{
			eventReceived = true;
			applicationResumed = true;
			TestSocketConnectionEvent("PersistentConnectionManager");
		}

		/// <summary>
		/// The module is loaded here, so this must run before Connect. The bus commands map
		/// straight onto the public methods.
		/// </summary>
		private void AttachListeners()
		{
			module = LanmeLia.GetMHModule<PersistentConnectionMHModule>();
			EventBus.Instance.AddListener<PersistentConnectionChannel.Reconnect>(this, e => Reconnect());
			EventBus.Instance.AddListener<PersistentConnectionChannel.Connect>(this, e => Connect());
			EventBus.Instance.AddListener<PersistentConnectionChannel.Disconnect>(this, e => Disconnect());
			EventBus.Instance.AddListener<PersistentConnectionChannel.SendWWWRequestEvent>(this, e => TestSocketConnectionEvent(e.eventName));
			EventBus.Instance.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>(this, e => SplashScreenLoaderFinished());
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);
		}

		/// <summary>
		/// Used when socketio fails to connect! 
		/// Pings a static url , if there is an internet connection and the static url is working we know that socket is off --> show lost connection alert
		/// Else we don't know the status
		/// </summary>
		/// <param name="callback">Callback receives "200" if request was received OK, null otherwise</param>
		private void Ping3rdPartyServer(Action<String> callback)
		{
			StartCoroutine(Ping3rdPartyServerCoroutine(callback));
		}

		/// <summary>
		/// Polls once a frame. After socketReconnectionDelayMax milliseconds (for example 5000, so
		/// about five seconds) the request is disposed and the callback gets null. Otherwise it
		/// passes null on error and "200" on success.
		/// </summary>
		private IEnumerator Ping3rdPartyServerCoroutine(Action<String> callback)
		{
			var startRequestTime = DateTime.Now;
			var serverUrlRequest = new WWW("https://connectivitycheck.gstatic.com/generate_204");
			//stop waiting if request is taking more than (socketReconnectionDelayMax) milliseconds
			while (!serverUrlRequest.isDone)
			{
				var response = DateTime.Now;
				var ts = response - startRequestTime;
				if (ts.TotalMilliseconds > module.socketReconnectionDelayMax.AsInt)
				{
					DisposeWWWInBackground(serverUrlRequest, callback);
					yield break;
				}
				yield return true;
			}

			yield return serverUrlRequest;
			if (!string.IsNullOrEmpty(serverUrlRequest.error))
			{
				if (callback != null)
				{
					callback(null);
				}
				Log("3rd party request error = " + serverUrlRequest.error);
				yield break;
			}
			if (callback != null)
			{
				callback("200");
			}
		}

		/// <summary>
		/// Disposes on the calling thread. It reports null whether disposal succeeds or throws, so
		/// the caller always gets exactly one callback.
		/// </summary>
		private void DisposeWWWInBackground(WWW www, Action<String> callback)
		{
			if (www == null) return;
			try
			{
				www.Dispose();
				www = null;
				if (callback != null)
				{
					callback(null);
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				if (callback != null)
				{
					callback(null);
				}
			}
		}

		/// <summary>
		/// Disposes on a separate Loom thread and sends the null callback back to the main thread.
		/// If the thread cannot be started, the callback is called directly with null.
		/// </summary>
		private void DisposeWWWInBackgroundOnNewThread(WWW www, Action<String> callback)
		{
			if (www == null) return;
			try
			{
				//we are using a single thread because this is used once at lost internet connection popup and only once 
				var disposeWwwThread = Loom.StartSingleThread(()=>
				{
					LogThreadSafe("GetServerURL dispose started in background thread");
					www.Dispose();
					www = null;
					LogThreadSafe("GetServerURL dispose finished.");
					Loom.DispatchToMainThread(() =>
					{
						if (callback != null)
						{
							callback(null);
						}
					}, false, true);
				}, System.Threading.ThreadPriority.Normal, true);
				disposeWwwThread.Name = "DisposeWWWInBackgroundPersistentConnection";
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				if (callback != null)
				{
					callback(null);
				}
			}
		}

		/// <summary>
		/// Reports the elapsed milliseconds since the test started, together with the socket URI
		/// when one exists. For example, an ack 350 ms after the emit is reported as 350.
		/// </summary>
		private void SendConnectionTestCompleteEvent(DateTime startRequestTime, WebRequestStatus status)
		{
			var endRequestTime = DateTime.Now;
			var ts = endRequestTime - startRequestTime;

			String url = null;
			if (socketManager != null && socketManager.Uri != null)
			{
				url = socketManager.Uri.ToString();
			}

			var connectionSpeedInMetric = (long)ts.TotalMilliseconds;

			EventBus.Instance.Publish(new WebRequestChannel.WebRequestComplete(url, connectionSpeedInMetric, status, false));
		}


		/// <summary>
		/// Marks the join-room test answered and stops its deadline timer, so the timer's result
		/// callback does not run.
		/// </summary>
		private void OnConnectionTestAtJoinRoomEventAckCallback(Socket socket, Packet originalPacket, params object[] args)
		{
			joinRoomEventReceived = true;
			if (testSocketConnectionAtJoinRoomSquence != null)
			{
				testSocketConnectionAtJoinRoomSquence.Complete();
				if (testSocketConnectionAtJoinRoomSquence != null)
				{
					testSocketConnectionAtJoinRoomSquence.Kill();
				}
				testSocketConnectionAtJoinRoomSquence = null;
			}
		}

		/// <summary>
		/// With no live socket, the callback gets false at once. If a test is already running, this
		/// call returns without calling its callback. Otherwise the callback gets the ack result at
		/// the deadline, and a failure escalates to the full TestSocketConnectionEvent.
		/// </summary>
		public void TestSocketConnectionAtJoinRoom(String eventName, bool autoConnect, Action<bool> callback)
		{
			if (socketManager == null || module == null || !module.enabled.AsBool)
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}
			//send only one request at a time
			if (testSocketConnectionAtJoinRoomSquence == null)
			{
				joinRoomEventReceived = false;
				socketManager.Socket.Emit("connection_test", OnConnectionTestAtJoinRoomEventAckCallback);

				testSocketConnectionAtJoinRoomSquence = DOTween.Sequence();
				testSocketConnectionAtJoinRoomSquence.AppendInterval(module.socketEventMaxResponseTime.AsFloat);
				testSocketConnectionAtJoinRoomSquence.AppendCallback(() =>
				{
					if (callback != null)
					{
						callback(joinRoomEventReceived);
					}

					if (!joinRoomEventReceived)
					{
						TestSocketConnectionEvent(eventName);
					}
					joinRoomEventReceived = false;
					testSocketConnectionAtJoinRoomSquence = null;
				});
				testSocketConnectionAtJoinRoomSquence.Play();
			}
		}

		/// <summary>
		/// Needs an open socket. device_join is emitted only after the join-room test confirms the
		/// link, and the caller gets the test result either way.
		/// </summary>
		public void JoinRoom(string roomId, Action<bool> callback)
		{
			if (socketManager == null || socketManager.Socket == null || !socketManager.Socket.IsOpen)
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			TestSocketConnectionAtJoinRoom("JoinRoom", true, (bool connected) =>
			{
				if (connected)
				{
					socketManager.Socket.Emit("device_join", new object[] { roomId });
				}

				if (callback != null)
				{
					callback(connected);
				}
			});
		}

		/// <summary>
		/// The flag is set before the close so that the resulting disconnect skips the popup. A
		/// fresh socket is then built with Connect.
		/// </summary>
		public void LeaveRoom(String roomId)
		{
			disconnectingBecauseLeavingRoom = true;
			if (socketManager != null)
			{
				socketManager.Close();
				socketManager = null;
			}
			Connect();
		}

		private void OnKickedFromRoom()
		{
			EventBus.Instance.Publish(new PersistentConnectionChannel.KickedFromRoom());
		}


		/// <summary>
		/// Returns 0 when no ack with server time has arrived yet.
		/// </summary>
		public int GetLastKnownServerTime()
		{
			if (currentServerTime != 0) return currentServerTime;
			return 0;
		}
		#endregion region
		#region REGION WEBREQUEST
		/// <summary>
		/// Each pass empties the queue, so nothing carries over. For example, three requests queued
		/// while the socket is closed all fail with 408 on the next tick unless the socket has
		/// opened by then.
		/// </summary>
		private void ExecuteQueuedWebRequests()
		{
			var tempList = new List<WebRequestData>(webRequestQueue);
			//avoid infinite loop if we have a list with strange connection
			webRequestQueue.Clear();
			while (tempList.Count > 0)
			{
				var wrData = tempList[0];
				tempList.RemoveAt(0);
				if (socketManager == null || socketManager.Socket == null || !socketManager.Socket.IsOpen)
				{
					if (wrData.onFail != null)
					{
						wrData.onFail("Request cancelled", 408, "Socket not connected");
					}
				}
				else
				{
					WebRequest(wrData);

				}
			}

		}

		/// <summary>
		/// Makes a websocket call on request route (example https://api.gamebackend.example/api/request/view/premslotday)
		/// With following params and then returns onSuccess or onFail as callbacks
		/// </summary>
		public void WebRequest(string url, Dictionary<string, string> paramList, WebRequestResponse onSuccess, WebRequestResponse onFail, float timeOut)
		{
			// Throws UnityException for any URL outside the supported API host.
			if (!url.Contains("api.gamebackend.example"))
			{
				throw new UnityException("WebSocket calls only support sapi endpoints! " + url);
			}

			var uri = new Uri(url);
			// Only the path and query are sent, with slashes trimmed at both ends; for example,
			// "/api/request/view/x/" becomes "api/request/view/x".
			var requestRoute = uri.PathAndQuery;
			//remove leading and ending slashes
			requestRoute = requestRoute.Trim('/');
			var emitParams = new Dictionary<string, object>();
			
			emitParams.Add("request", requestRoute);
			var data = new Dictionary<string, string>();
			// Parameters are copied into a new dictionary; a null paramList throws here.
			foreach (var keyValuePair in paramList)
			{
				data.Add(keyValuePair.Key, keyValuePair.Value);
			}
			emitParams.Add("data", data);
			var webRequestData = new WebRequestData(requestRoute, emitParams, onSuccess, onFail, timeOut);
			if (socketManager == null || socketManager.Socket == null || !socketManager.Socket.IsOpen)
			{
				Log("Trying to make a call before socket is open! Adding " + url + " to queue!");
				webRequestQueue.Add(webRequestData);
			}
			else
			{
				WebRequest(webRequestData);
			}
		}

		/// <summary>
		/// The config type picks the request event name; any type other than Live or Staging throws
		/// before a timeout starts. The request joins runningWebRequests before the emit, so the
		/// reply handler, which ignores requests not in that list, can match it.
		/// </summary>
		private void WebRequest(WebRequestData data)
		{
			ConfigManager.ConfigUrlsType urlType = ConfigManager.ConfigUrls.configBaseUrls.configType;
			string requestPath = string.Empty;
			if (urlType == ConfigManager.ConfigUrlsType.Live)
			{
				requestPath = "api/request";
			}
			else if (urlType == ConfigManager.ConfigUrlsType.Staging)
			{
				requestPath = "staging-api/request";
			}
			else
			{
				throw new NotImplementedException();
			}

			data.timeoutSequence = DOTween.Sequence();
			// data.timeout is used directly as the DOTween interval length.
			data.timeoutSequence.AppendInterval(data.timeout);
			data.timeoutSequence.AppendCallback(() => { WebRequestTimeOut(data); });
			data.timeoutSequence.Play();
			runningWebRequests.Add(data);

			//websocket call
			socketManager.Socket.Emit(requestPath, (socket, originalPacket, args) =>
			{
				ParseWebRequestResponse(data, args);
			}, data.emitParams, "empty");
		}

		/// <summary>
		/// A reply for a request no longer running, because it timed out or was cancelled on
		/// disconnect, is dropped so onFail never runs twice. The reply must be [error, status,
		/// body]. Success needs an empty error and status 200, 201 or 304; for example, [null,
		/// "404", body] goes to onFail.
		/// </summary>
		private void ParseWebRequestResponse(WebRequestData data, object[] args)
		{
			if (!runningWebRequests.Contains(data))
			{
				Logger.Info(data.url + " Request timed out!");
				return;
			}
			data.timeoutSequence.Kill();
			data.timeoutSequence = null;
			runningWebRequests.Remove(data);
			//verify if we have 3 items
			if (args == null || args.Length < 3)
			{
				Logger.Error("Missing response from websocket server!");
				if (data.onFail != null)
				{
					data.onFail("Missing response from websocket server!", 500, null);
				}
				return;
			}

			//parse and assemble response
			var serverError = args[0] == null ? null : args[0].ToString();
			var statusCode = args[1] == null ? -1 : int.Parse(args[1].ToString());
			var body = args[2] == null ? null : args[2].ToString();
			var responseOk = statusCode == 200 || statusCode == 201 || statusCode == 304;

			//no error and status 200 , 201, 304
			if (string.IsNullOrEmpty(serverError) && responseOk)
			{
				if (data.onSuccess != null)
				{
					data.onSuccess(serverError, statusCode, body);
				}
			}
			else
			{
				if (data.onFail != null)
				{
					data.onFail(serverError, statusCode, body);
				}
			}
		}

		/// <summary>
		/// Removing the request first means a late reply is ignored by ParseWebRequestResponse.
		/// </summary>
		private void WebRequestTimeOut(WebRequestData data)
		{
			runningWebRequests.Remove(data);
			data.timeoutSequence = null;
			if (data.onFail != null)
			{
				data.onFail("Request time out after " + data.timeout + "ms", 408, "Local Time Out");
			}
		}

		/// <summary>
		/// If we have some items waiting to be executed when socket opens
		/// </summary>
		private void CheckQueuedEvents()
		{
			if (executeQueuedWebRequestsRetrySequence == null)
			{
				executeQueuedWebRequestsRetrySequence = DOTween.Sequence();
				executeQueuedWebRequestsRetrySequence.AppendCallback(() => { ExecuteQueuedWebRequests(); });
				executeQueuedWebRequestsRetrySequence.AppendInterval(1.0f);
				executeQueuedWebRequestsRetrySequence.SetLoops(-1);
				executeQueuedWebRequestsRetrySequence.Play();
			}


		}

		#endregion
	}
}
