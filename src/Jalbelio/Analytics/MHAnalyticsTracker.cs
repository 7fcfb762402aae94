using System;
using System.Collections;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;
using Frankfort.Threading;
using SimpleJSON;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Base;
using MHExtensions;


namespace Jalbelio.Analytics
{
	public class MHAnalyticsTracker : LanmeLia
	{
		/// <summary>
		/// Upper bound passed to GetEvents, so one request carries at most this many stored events.
		/// </summary>
		public int MAX_EVENTS_PER_BATCH = 15;
		/// <summary>
		/// Milliseconds. The thread loop sleeps half of this before and half after each send.
		/// UpdateDelayed divides it by 1000 as an integer, so 5000 gives a 5-second gap and any
		/// value under 1000 gives 0.
		/// </summary>
		public int batchSleep = 5000;
		/// <summary>
		/// Picks the storage type in DBInit and decides whether Start waits for DBChannel.InitDone.
		/// </summary>
		public bool storageSqlLite = true;
		/// <summary>
		/// When true, the background pipeline runs and Update restarts it. When false,
		/// UpdateDelayed polls on the main thread.
		/// </summary>
		public bool useThreads = true;
		public bool useBestHTTP = true;

		/// <summary>
		/// Filled by AtLoggedEvent and drained only by ProcessThrottledWrites. Entries are put back
		/// here when a SQLite insert fails.
		/// </summary>
		public Queue<Jalbelio.Events.TrackingChannel.LogEvent> queue = new Queue<Jalbelio.Events.TrackingChannel.LogEvent>();

		protected bool initComplete;
		protected IMHAnalyticsStorage table;
		protected string proxySettings;
		protected string FbId = "0";
		/// <summary>
		/// Fallback sent as "ref" when the main-thread lookup of references returns null.
		/// </summary>
		protected string lastSentRefs = string.Empty;
		protected string analyticsURL = string.Empty;
		protected Thread dataThread;
		protected JSONClass basePayload;
		private DBHelper dbHelper;
		protected DebounceCallback throttleWrites;
		/// <summary>
		/// Copied into the debounce only once, in Start. Half of it is also the retry delay in
		/// DeleteQueuedEvents and ResetQueuedEvents, which is 0.35 s by default.
		/// </summary>
		public float throttleWritesSeconds = 0.7f;
		/// <summary>
		/// Set in both request callbacks. UpdateDelayed is the only reader.
		/// </summary>
		protected float lastSentDataTime;
		/// <summary>
		/// Stops Update from restarting the thread, and makes the pipeline's catch log a warning
		/// only.
		/// </summary>
		protected bool appWillQuit;

		#region Unity Methods
		void Start()
		{
			base.Start();

			BestHTTP.HTTPManager.Setup();

			//Init values for posting later on
			var javaSystemInstance = new AndroidJavaClass("java.lang.System");
			// Reads the Android JVM proxy properties so that BestHTTP requests use the same proxy.
			string proxyHost = javaSystemInstance.CallStatic<string>("getProperty", "http.proxyHost");
			string proxyPort = javaSystemInstance.CallStatic<string>("getProperty", "http.proxyPort");

			// A proxy is set only when both host and port are non-empty.
			if (!string.IsNullOrEmpty(proxyHost) && !string.IsNullOrEmpty(proxyPort))
			{
				Logger.Warn("proxy host:" + proxyHost + ":" + proxyPort);
				BestHTTP.HTTPManager.Proxy = new BestHTTP.HTTPProxy(new System.Uri("http://" + proxyHost + ":" + proxyPort), null, true);
			}

			// Built once. SendData deep-copies it for each batch, so the per-request keys ref, fID
			// and e never pile up on this shared object.
			basePayload = SimpleJSON.JSON.Parse("{}").AsObject;
			basePayload.Add("dID", MHDeviceID.deviceUniqueIdentifier);
			basePayload.Add("sID", MHSessionID.Get());
			basePayload.Add("p", ConfigManager.ConfigMain.projectUnityPlatform.ToString());
			basePayload.Add("v", ConfigManager.ConfigVersion.GetFullVersion());
			// Stored as a string such as "1080x1920".
			basePayload.Add("ds", Screen.width + "x" + Screen.height);
			basePayload.Add("os", SystemInfo.operatingSystem.ToString());
			basePayload.Add("sdk", "1.3");
			basePayload.Add("dm", SystemInfo.deviceModel.ToString());

			// The "{project}" placeholder in the configured base URL is replaced with the project
			// code.
			analyticsURL = ConfigManager.ConfigUrls.Mhanalytics_base.Replace("{project}", ConfigManager.ConfigMain.Mhanalytics_code.ToString());

			// AtLoggedEvent triggers this debounce. ForceWriteCacheToDisk forces it to finish on
			// exit.
			throttleWrites = new DebounceCallback(ProcessThrottledWrites, "MHAnalyticsTrackerQueue");
			throttleWrites.throttleTime = throttleWritesSeconds;

			//Register Listeners
			EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLoggedEvent);

			dbHelper = MHDBManager.GetHelper();

			//Check to see if there is a statement started
			if (dbHelper == null && storageSqlLite)
			{
				// SQLite storage is wanted but no helper exists yet, so initialization waits for
				// the DB init event. Otherwise DBInit runs at once, and the memory table does not
				// need a helper.
				EventBus.Instance.AddListener<DBChannel.InitDone>(this, DBInit);
			}
			else
			{
				DBInit(null);
			}

			EventBus.Instance.AddListener<FacebookChannel.Login>(this, (ev) =>
			{
				// Sent as "fID" in every later batch, and set back to "0" on logout.
				FbId = ev.user.FbId;
			});
			EventBus.Instance.AddListener<FacebookChannel.Logout>(this, (ev) =>
			{
				FbId = "0";
			});
			EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, (ev) =>
			{
				if (ev.exitingApp)
				{
					// Set before Interrupt so that the ThreadInterruptedException raised in Sleep
					// is logged as a warning, and so that Update does not restart the thread.
					appWillQuit = true;
					if (dataThread != null)
					{
						dataThread.Interrupt();
					}
					StartCoroutine(ForceWriteCacheToDisk());
				}
			});

			Log("MHAnalytics", "started");

			// Without threads, UpdateDelayed is polled every second, starting after one second.
			if (!useThreads)
			{
				InvokeRepeating("UpdateDelayed", 1, 1);
			}
		}

		/// <summary>
		/// The pipeline returns on its own when Unity is inactive, or ends on an exception. This
		/// check starts a new thread once Unity is active again and the old thread is dead.
		/// </summary>
		void Update()
		{

			//Check to see if the app is going to end - ForceWriteCacheToDisk will be called in this case
			if (!appWillQuit && useThreads)
			{
				// Check to see if the thread has died without telling us!
				bool unity = Loom.CheckUnityActive();

				if (dataThread != null && !dataThread.IsAlive && unity)
				{
					Logger.Warn("MHAnalytics Restarting the pipeline");
					dataThread = Loom.StartSingleThread(StartDataPipeline, System.Threading.ThreadPriority.Normal);
					dataThread.Name = "MHAnalyticsStartDataPipeline";
				}
			}
		}

		void UpdateDelayed()
		{
			if (useThreads)
			{
				return;
			}

			// For example, with lastSentDataTime 10 and batchSleep 5000, sending is allowed once
			// Time.time reaches 15.
			bool sendTime = (lastSentDataTime + (batchSleep / 1000) <= Time.time);

			if (!sendTime || !initComplete)
			{
				return;
			}

			var events = table.GetEvents(MAX_EVENTS_PER_BATCH);
			if (events != null && events.Count > 0)
			{
				SendData(events);
			}
		}

		void OnDestroy()
		{
			appWillQuit = true;

			EventBus.Instance.RemoveAllListeners (this);
		}
		#endregion

		#region Data Pipeline
		/// <summary>
		/// Removes its own listener so it runs once from the event. It then creates the storage,
		/// registers the SQLite table with the helper, and starts the thread when useThreads is
		/// set.
		/// </summary>
		protected virtual void DBInit(DBChannel.InitDone ev)
		{
			//Start pipeline
			EventBus.Instance.RemoveListener<DBChannel.InitDone>(this, DBInit);

			if (storageSqlLite)
			{
				if (dbHelper == null)
				{
					dbHelper = MHDBManager.GetHelper();
				}
				table = new MHAnalyticsTable(dbHelper);
				dbHelper.Register<MHAnalyticsSchema>((MHAnalyticsTable)table);
			}
			else
			{
				table = new MHAnalyticsTableMemory();
			}
			// Set before the thread starts, so that ProcessThrottledWrites and the pipeline find
			// the table ready.
			initComplete = true;

			if (useThreads)
			{
				dataThread = Loom.StartSingleThread(StartDataPipeline, System.Threading.ThreadPriority.Normal);
				dataThread.Name = "MhAnalyticsDBInit";
			}
		}

		/// <summary>
		/// Runs on the worker thread and refuses to run on the main thread, because it blocks in
		/// Sleep. Each cycle sleeps, sends one batch, exits if Unity is inactive, and sleeps again.
		/// </summary>
		void StartDataPipeline()
		{
			try
			{
				if (Loom.CheckIfMainThread())
				{
					Logger.Error("MHAnalytics data pipeline must be on separate thread!");
					return;
				}

				while (true)
				{
					// Integer division: 5000 gives 2500 ms, and 5001 also gives 2500.
					Thread.Sleep(Mathf.RoundToInt(batchSleep/2));

					Loom.DispatchToMainThread(() =>
					{
						Log("MHAnalytics", " send data...");
					});

					SendDataThreaded();

					bool unity = Loom.CheckUnityActive();

					//If the game is no longer active then we will quit as well
					if (!unity)
					{
						Loom.DispatchToMainThread(() =>
						{
							Log("MHAnalytics", "There is no more data and game is not focused. Stop sending!");
						});

						return;
					}

					Thread.Sleep(Mathf.RoundToInt(batchSleep/2));
				}
			}
			catch (Exception ex)
			{
				if (appWillQuit)
				{
					Debug.LogWarning(ex.ToString());
				}
				//Handle Unity3d or Android app quit - just finish the thread 
				else if (ex.GetType() == typeof(ThreadInterruptedException))
				{
					Debug.Log("MHAnalyticsTracker StartDataPipeline closed by main thread. " + ex.Message);
				}
				else
				{
					Debug.LogException (ex);
				}
			}
		}

		protected void AtLoggedEvent(TrackingChannel.LogEvent e)
		{
			queue.Enqueue(e);
			throttleWrites.Trigger();
		}

		/// <summary>
		/// Drains the whole queue into rows with IsQueued = 0 and inserts them with a single
		/// InsertAll. A SQLiteException re-queues the entries for the next trigger. Any other
		/// exception is logged, and the dequeued entries are not re-added.
		/// </summary>
		protected void ProcessThrottledWrites()
		{
			if (!initComplete || queue.Count == 0)
			{
				return;
			}
			var events = new List<MHAnalyticsSchema>(queue.Count);
			TrackingChannel.LogEvent entry;
			var entries = new List<TrackingChannel.LogEvent>(queue.Count);
			while (queue.Count > 0)
			{
				entry = queue.Dequeue();
				entries.Add(entry);

				MHAnalyticsSchema newMhAnalytics = new MHAnalyticsSchema();
				newMhAnalytics.IsQueued = 0;
				newMhAnalytics.Data = TrackingChannel.Serialize(entry);
				events.Add(newMhAnalytics);
			}

			try
			{
				Log("Inserting " + events.Count + " events in DB!");
				table.InsertAll(events);
			}
			catch (Exception ex)
			{
				if (ex is SQLite4Unity3d.SQLiteException)
				{
					foreach (TrackingChannel.LogEvent entry2 in entries)
					{
						queue.Enqueue(entry2);
					}
					Debug.LogWarning("MHAnalytics write error (rollback)" + ex.ToString());
				}
				else
				{
					Debug.LogException(ex);
				}
			}
		}
		#endregion

		#region Data Pipeline Other Methods
		/// <summary>
		/// Runs on the pipeline thread. An empty or null result returns without sending.
		/// </summary>
		protected void SendDataThreaded()
		{
			//On the thread get the events we want to send
			var events = table.GetEvents(MAX_EVENTS_PER_BATCH);
			if (events == null || events.Count == 0)
			{
				Loom.DispatchToMainThread(() =>
				{
				});
				return;
			}

			Loom.DispatchToMainThread(() =>
			{
				Logger.Info("MHAnalytics Got X events: " + events.Count);
			});

			//Send the events to the api webservice and then mark queue as completed
			SendData(events);
		}

		/// <summary>
		/// Builds one request from the stored rows. Rows containing "&lt;?xml" are skipped, and
		/// rows that fail to parse are logged and left out.
		/// </summary>
		protected void SendData(List<MHAnalyticsSchema> events)
		{
			// Stays true only when every parsed event has category "Dev". If any other category
			// appears, a SendWWWRequestEvent is published first.
			bool useUnityCache = true;

			JSONClass jsonToSend = JSONHelper.DeepCopy (basePayload).AsObject;

			//Convert the events list to send
			JSONArray jsonEvents = new JSONArray();
			TrackingChannel.LogEvent le = null;
			//Put all events as array
			foreach (MHAnalyticsSchema e in events)
			{
				try
				{
					var isXml = e.Data.Contains ("<?xml");
					if (isXml)
					{
						continue;
					}
					if (TrackingChannel.TryDeserialize (e.Data, out le)) {
						if (le.category != "Dev")
						{
							useUnityCache = false;
						}
						jsonEvents.Add(le.GetAsJsonForMhAnalytics());
					}else{
						LogThreadSafe("failed to parse " + e.Data);
					}
				}
				catch (Exception ex)
				{
					Loom.DispatchToMainThread(() =>
					{
						Debug.LogException (ex);
					});
				}
			}

			// When every row was skipped, no request is made, and neither DeleteQueuedEvents nor
			// ResetQueuedEvents is called.
			if (jsonEvents.Count == 0)
			{
				Loom.DispatchToMainThread(() =>
				{
					Debug.LogWarning ("MHTrackings - nothing to send anymore - the events were malformed");
				});
				return;
			}

			//Add references that are being used
			string references = lastSentRefs;
			if (useThreads)
			{
				// Blocks until the main thread returns the references. Null falls back to the last
				// value that was sent.
				references = (string)Loom.DispatchToMainThreadReturn(() => MHAnalyticsHelper.GetDeviceUserReferencesAsText (), true);
				if (references == null)
				{
					references = lastSentRefs;
				}
			}
			else
			{
				references = MHAnalyticsHelper.GetDeviceUserReferencesAsText ();
			}

			lastSentRefs = references;

			jsonToSend.Add("ref" , references);
			jsonToSend.Add("fID", FbId);
			// The final payload holds the base keys plus ref, fID and e, which is the array of
			// events.
			jsonToSend.Add("e", jsonEvents);

			//Send the request to the web service
			RequestStatus status = RequestStatus.IN_PROGRESS;

			if (!useUnityCache)
			{
				Loom.DispatchToMainThread(() =>
				{
					EventBus.Instance.Publish<PersistentConnectionChannel.SendWWWRequestEvent>(new PersistentConnectionChannel.SendWWWRequestEvent("MHAnalyticsTrackerSendData"));
				});
			}

			if (useBestHTTP)
			{
				// Everything travels in the query string: analyticsURL + "?data=" + the ToBase64
				// form of the JSON text.
				BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(analyticsURL + "?data=" + jsonToSend.ToString().ToBase64()), BestHTTP.HTTPMethods.Get, (req, resp) =>
				{
					int responseCode = -1;
					// A missing response leaves -1, which falls into the error branch.
					if (resp != null) // null if timeout
					{
						responseCode = resp.StatusCode;
					}

					if (responseCode == 200)
					{
						status = RequestStatus.DONE;
						LogThreadSafe ("Send data success to " + analyticsURL  + ". Status = " + status);

						//Delete the posted statements from the cache
						StartCoroutine(DeleteQueuedEvents());
					}
					else
					{
						status = RequestStatus.ERROR;
						Debug.LogWarning ("requestStatus error on " + analyticsURL + " responseCode = " + responseCode);

						//Reset the posted statements in the cache
						StartCoroutine(ResetQueuedEvents());
					}

					// Updated after success and failure alike, so UpdateDelayed waits batchSleep
					// after any response.
					lastSentDataTime = Time.time;

				});
				request.Send();
			}
			else
			{
				// WWW is created and awaited on the main thread, so the request and its callback
				// both run there.
				Loom.DispatchToMainThread(() => WWWRequest(analyticsURL + "?data=" + jsonToSend.ToString().ToBase64(), (success, error) =>
				{
					if (success)
					{
						status = RequestStatus.DONE;
						LogThreadSafe ("Send data success to " + analyticsURL  + ". Status = " + status);

						//Delete the posted statements from the cache
						StartCoroutine(DeleteQueuedEvents());
					}
					else
					{
						status = RequestStatus.ERROR;
						Debug.LogWarning ("requestStatus error on " + analyticsURL + " error = " + error);

						//Reset the posted statements in the cache
						StartCoroutine(ResetQueuedEvents());
					}

					lastSentDataTime = Time.time;
				}));
			}
		}

		/// <summary>
		/// Tries once and stops on success. After an exception it logs, waits half of
		/// throttleWritesSeconds, and tries once more without a catch.
		/// </summary>
		protected IEnumerator DeleteQueuedEvents()
		{
			try
			{
				table.DeleteQueuedEvents();
				yield break;
			}
			catch (Exception ex)
			{
				Debug.LogException (ex);
			}

			yield return new WaitForSeconds(throttleWritesSeconds/2);
			table.DeleteQueuedEvents();
		}

		/// <summary>
		/// Same retry shape as DeleteQueuedEvents. It asks storage to reset its queued events so a
		/// later batch can pick them up.
		/// </summary>
		protected IEnumerator ResetQueuedEvents()
		{
			try
			{
				table.ResetQueuedEvents();
				yield break;
			}
			catch (Exception ex)
			{
				Debug.LogException (ex);
			}

			yield return new WaitForSeconds(throttleWritesSeconds/2);
			table.ResetQueuedEvents();
		}

		protected void WWWRequest(string url, UnityWWWCallback callback)
		{
			StartCoroutine(WWWRequestCoroutine (url, callback));
		}

		protected IEnumerator WWWRequestCoroutine(string url, UnityWWWCallback callback)
		{
			var www = new WWW(url);

			yield return www;

			//Check to see if there is a error
			if (!string.IsNullOrEmpty(www.error))
			{
				callback(false, www.error);
			}
			else
			{
				callback(true, string.Empty);
			}
		}

		/// <summary>
		/// Lets the worker thread and HTTP callbacks log through the main thread.
		/// </summary>
		protected void LogThreadSafe(string message)
		{
			Loom.DispatchToMainThread(() =>
			{
				Log("MHAnalyticsTracker", message);
			});
		}

		/// <summary>
		/// Yielding a plain value waits one frame. ForceFinish then runs the pending debounce so
		/// the queue is written before exit.
		/// </summary>
		IEnumerator ForceWriteCacheToDisk()
		{
			//Wait to see if we need to cache to db or just handle logs later on
			yield return true;

			Log("App will exit, write queue to disk!");
			throttleWrites.ForceFinish();
		}
		#endregion

		#region Public Delegates
		public delegate void UnityWWWCallback (bool success, string error);
		#endregion
	}
}
