/*
 * Queues every LogEvent published on the EventBus and sends them in batches to the analytics URL
 * from config. Each event is wrapped in a TrackingLogEvent whose status moves from New to
 * TimestampFixed (once a server offset is known), then to Sending, and then to Done on success or
 * back to TimestampFixed on failure. A background thread wakes every 10 seconds, takes up to 15
 * TimestampFixed events, and sends them base64-encoded on top of a shared device/session payload.
 * Only one request is in flight at a time. The queue is written to a file on pause and quit, and
 * merged back from it at start and on resume.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.TrackingChannel;
using Jalbelio.Framework.IO;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.TimestampManager;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using BestHTTP;
using Frankfort.Threading;

namespace Jalbelio.Analytics
{
    public class MHAnalyticsTrackerV2 : LanmeLia
    {
        [Serializable]
        private class TrackingLogEvent : LogEvent
        {
            /// <summary>
            /// Only TimestampFixed events are ever picked for sending. New events wait until a
            /// server timestamp offset is applied, and Done events are purged before the next batch
            /// is chosen.
            /// </summary>
            public enum Status
            {
                New,            // Newly created, did not set timestamp...
                TimestampFixed, // We have server timestamp at least!
                Sending,        // We are sending this event...
                Done            // Event server received the event.
            }

            public Status status;
            public long timestampFixed;

            public TrackingLogEvent(LogEvent e)
            {
                this.status = Status.New;
                
                category = e.category;
                action = e.action;
                label = e.label;
                value = e.value;
                currencies = e.currencies;
                ai_level = e.ai_level;
                timestamp = e.timestamp;
                extras = e.extras;
            }

            /// <summary>
            /// The offset is multiplied by 1000 to match the millisecond timestamp. For example,
            /// timestamp 1,000,000 with offset 5 gives timestampFixed 995,000. The original
            /// timestamp is kept unchanged, and Load uses it to match events.
            /// </summary>
            public void UpdateTimestamp(int offset)
            {
                timestampFixed = timestamp - offset * 1000;
                status = Status.TimestampFixed;
            }

            /// <summary>
            /// Uses single-letter keys to keep the payload small. "t" carries the corrected
            /// timestamp, not the original one. Extras are written under their Name without
            /// FormatString, unlike the fixed fields and currencies.
            /// </summary>
            public override JSONNode GetAsJsonForMhAnalytics()
            {
                JSONClass node = new JSONClass();
                node.Add("v", FormatString(value.ToString()));
                node.Add("c", FormatString(category));
                node.Add("a", FormatString(action));
                node.Add("l", FormatString(label));
                node.Add("i", FormatString(ai_level.ToString()));
                node.Add("t", FormatString(timestampFixed.ToString()));

                if (currencies != null)
                {
                    foreach (CurrencyName name in currencies.Keys())
                    {
                        node.Add(GetCurrencyNameSimpleString(name), FormatString(currencies[name].ToString()));
                    }
                }

                if (extras != null)
                {
                    foreach (AlraVex.TrackingBase.Extras extrasKey in extras.Keys())
                    {
                        node.Add(extrasKey.Name, extras[extrasKey]);
                    }
                }

                return node;
            }
        }


        private class EventQueue
        {
            public List<TrackingLogEvent> list = new List<TrackingLogEvent>();
        }

        private class EventLogStorage : FileStorage<EventQueue>
        {
            private const string storageKey = "analyticsTrackerEventQueuePPKey";

            protected override string GetKey()
            {
                return storageKey;
            }
        }

        /// <summary>
        /// The batch size, sleep time, timeout and retry count together set the send rate. With 40
        /// ready events, they go out as 15, 15 and 10 over at least three 10-second cycles.
        /// </summary>
        private const int eventBatchSize = 15;

        private const int batchSleep = 10000; //wait 10000 ms to create new batch and send
        private const int requestTimeout = 30000; //wait 30 seconds for request confirmation

        private const int requestRetries = 5;

        private Jalbelio.TimestampManager.ITimestampManager timestampManager;

        /// <summary>
        /// Shared between the main thread, which adds events and loads the file, and the sending
        /// thread, which picks and purges events. Additions and the pick/purge step take a lock on
        /// this list.
        /// </summary>
        private List<TrackingLogEvent> eventQueue = new List<TrackingLogEvent>();
        private EventLogStorage storage;
        private JSONClass basePayload;

        /// <summary>
        /// Set just before a request starts and cleared by its success or fail callback. While it
        /// is true, the sender loop skips its turn, so batches never overlap.
        /// </summary>
        private bool requestRunning = false;
        private bool appClosing = false;
        string fbId = "0";

        /// <summary>
        /// Last non-null reference text. It is reused when the main-thread lookup returns null.
        /// </summary>
        string lastSentRefs;

        string analyticsURL;

        /// <summary>
        /// The order matters: storage must exist before Load, or Load does nothing. The base
        /// payload must exist before the sending thread copies it. Listeners are added only after
        /// the saved queue has been loaded.
        /// </summary>
        void Start()
        {

            SetAnalyticsURL();

            HTTPManager.Setup();

            SetupProxy();

            storage = new EventLogStorage();

            Load();

            CreateBasePayload();

            AddListeners();

            StartSending();
        }



        void OnDestroy()
        {
            appClosing = true;

            EventBus.Instance.RemoveAllListeners(this);
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<ITimestampManager>>(this, AtTimestampManagerReceived);
            EventBus.Instance.AddListener<PersistentConnectionChannel.TimestampOffsetRecalculated>(this, AtTimestampUpdate);
            EventBus.Instance.AddListener<LogEvent>(this, AtLoggedEvent);
            EventBus.Instance.AddListener<ApplicationChannel.AfterApplicationPaused>(this, AtSendAppToBackground);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtResumeAppFromBackground);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationWillQuit>(this, AtAppWillQuit);
            
            EventBus.Instance.AddListener<Login>(this, AtFacebookLogin);
            EventBus.Instance.AddListener<Logout>(this, AtFacebookLogout);
        }

        void SetAnalyticsURL()
        {
            analyticsURL = ConfigManager.ConfigUrls.Mhanalytics_base.Replace("{type}", ConfigManager.ConfigMain.Mhanalytics_type.ToString()).Replace("{project}", ConfigManager.ConfigMain.Mhanalytics_code.ToString());
        }

        void CreateBasePayload()
        {
            // Holds the fields common to every request. Per-request fields are added only to deep
            // copies made by GetBasePayloadCopy, so this object stays unchanged between batches.
            basePayload = JSON.Parse("{}").AsObject;
            basePayload.Add("dID", MHDeviceID.deviceUniqueIdentifier);
            basePayload.Add("sID", MHSessionID.Get());
            basePayload.Add("p", ConfigManager.ConfigMain.projectUnityPlatform.ToString());
            basePayload.Add("v", ConfigManager.ConfigVersion.GetFullVersion());
            basePayload.Add("ds", Screen.width + "x" + Screen.height);
            basePayload.Add("os", SystemInfo.operatingSystem.ToString());
            basePayload.Add("sdk", "1.4");
            basePayload.Add("dm", SystemInfo.deviceModel.ToString());
        }

        JSONClass GetBasePayloadCopy()
        {
            return JSONHelper.DeepCopy(basePayload).AsObject;
        }

        void StartSending()
        {
            Loom.StartSingleThread(StartSendingThreaded, System.Threading.ThreadPriority.Normal, true);
        }

        /// <summary>
        /// If the server offset is already known, the timestamp is corrected at once and the event
        /// is ready for the next batch. Otherwise it stays New until a timestamp manager arrives or
        /// the offset is recalculated.
        /// </summary>
        private void AtLoggedEvent(LogEvent e)
        {
            TrackingLogEvent newLogEvent = new TrackingLogEvent(e);

            if (timestampManager != null && timestampManager.HasValidTimestamp())
            {
                newLogEvent.UpdateTimestamp(timestampManager.GetServerTimestampOffset());
            }

            lock (eventQueue)
            {
                eventQueue.Add(newLogEvent);
            }
        }

        /// <summary>
        /// Existing New events are corrected with the first offset. Events already fixed keep their
        /// earlier correction.
        /// </summary>
        private void AtTimestampManagerReceived(ProviderRequestAsync<ITimestampManager> e)
        {
            timestampManager = e.instance;

            foreach (TrackingLogEvent trackEvent in eventQueue)
            {
                if (trackEvent.status == TrackingLogEvent.Status.New)
                {
                    trackEvent.UpdateTimestamp(timestampManager.GetServerTimestampOffset());
                }
            }
        }

        private void AtTimestampUpdate(PersistentConnectionChannel.TimestampOffsetRecalculated e)
        {
            foreach (TrackingLogEvent trackEvent in eventQueue)
            {
                if (trackEvent.status == TrackingLogEvent.Status.New)
                {
                    trackEvent.UpdateTimestamp(timestampManager.GetServerTimestampOffset());
                }
            }
        }

        void AtSendAppToBackground(ApplicationChannel.ApplicationPaused e)
        {
            Save();
        }

        void AtSendAppToBackground(ApplicationChannel.AfterApplicationPaused e)
        {
            Save();
        }

        /// <summary>
        /// Reloads only when the app was actually paused for a nonzero time, merging saved events
        /// into the in-memory queue.
        /// </summary>
        void AtResumeAppFromBackground(ApplicationChannel.ApplicationResumed e)
        {
            if (e.secondsPaused != 0)
                Load();
        }

        void AtAppWillQuit(ApplicationChannel.ApplicationWillQuit e)
        {
            Save();
        }

        void AtFacebookLogin(Login e)
        {
            fbId = e.user.FbId;
        }

        void AtFacebookLogout(Logout e)
        {
            fbId = "0";
        }

        /// <summary>
        /// Merges saved events into the queue. A saved event matches a queued one when category,
        /// action, label and original timestamp are all equal. On a match, the queued event takes
        /// the saved status instead of being added again, so two distinct events sharing all four
        /// fields collapse into one.
        /// </summary>
        private void Load()
        {
            if (storage == null) return;

            var fileData = storage.LoadFile();

            if (fileData == null) return;

            List<TrackingLogEvent> loggedData = fileData.list;

            foreach (TrackingLogEvent ev in loggedData)
            {
                // If it was sending, set it to done as we won't interrupt sending!
                if (ev.status == TrackingLogEvent.Status.Sending)
                    ev.status = TrackingLogEvent.Status.Done;

                bool exists = false;

                // Check if event exists in queue...
                for (int i = 0; i < eventQueue.Count; i++)
                {
                    TrackingLogEvent eventToCheck = eventQueue[i];

                    // Check if exists
                    if (eventToCheck.category == ev.category
                        && eventToCheck.action == ev.action
                        && eventToCheck.label == ev.label
                        && eventToCheck.timestamp == ev.timestamp)
                    {
                        // Set status to another since this is probably another status that loaded via file
                        // whereas right now we can have other status because app was maybe reopened and
                        // serv. timestamp exists.
                        eventToCheck.status = ev.status;
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    // The event does not exist so add it...
                    lock (eventQueue)
                    {
                        eventQueue.Add(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the live queue list as it is, including Done events not yet purged. The file
        /// therefore reflects every status at the moment of the pause or quit.
        /// </summary>
        private void Save()
        {
            if (storage == null) return;

            EventQueue evQueue = new EventQueue();

            evQueue.list = eventQueue;

            storage.SaveFile(evQueue);
        }



        /// <summary>
        /// Runs on a separate thread. It waits one full batch interval before the first send, then
        /// repeats until interrupted. An interrupt ends the loop quietly. Other exceptions also end
        /// it, and are logged unless the app is closing.
        /// </summary>
        private void StartSendingThreaded()
        {
            try
            {
                Thread.Sleep(batchSleep);

                while (true)
                {
                    Loom.SleepOrAbortIfUnityInactive();

                    //If the request is not sent, do not send and wait until next so we can batch it all...
                    if (!requestRunning)
                    {
                        SendDataThreaded();
                    }
                    else
                    {
                        this.LogThreadSafe("Request is running. Do nothing!");
                    }



                    Thread.Sleep(batchSleep);
                }

            }
            catch (ThreadInterruptedException ex)
            {
                this.LogThreadSafe("MH Analytics thread closed by main thread! " + ex.Message);
                return;
            }
            catch (Exception e)
            {
                if (!appClosing)
                {
                    Debug.LogException(e);
                }
            }

        }

        /// <summary>
        /// Marks the batch as Sending before building the request, so the next pick skips these
        /// events. On success they become Done and are purged by the next GetEventsToSend. On
        /// failure they return to TimestampFixed and are sent in a later batch.
        /// </summary>
        private void SendDataThreaded()
        {
            //Theoretically we have one data batch per time...
            List<TrackingLogEvent> eventList = GetEventsToSend(eventBatchSize);   //Send max events each time (some number of events)

            if (eventList == null || eventList.Count == 0) return;

            JSONClass payload = GetBasePayloadCopy();

            JSONArray events = new JSONArray();

            foreach (TrackingLogEvent ev in eventList)
            {
                ev.status = TrackingLogEvent.Status.Sending;

                events.Add(ev.GetAsJsonForMhAnalytics());
            }

            //Get refs on the main thread
            string refs = (string)Loom.DispatchToMainThreadReturn(() => MHAnalyticsHelper.GetDeviceUserReferencesAsText(), true);
            if (refs == null) refs = lastSentRefs;
            lastSentRefs = refs;

            payload.Add("ref", refs);
            payload.Add("fID", fbId);

            payload.Add("e", events);

            Dictionary<string, string> d = new Dictionary<string, string>();

            try
            {
                // If the payload cannot be encoded, the whole batch is marked Done, so it is
                // dropped from the queue on the next pick.
                d["data"] = MHExtensions.StringExtension.ToBase64(payload.ToString());
            }
            catch (Exception)
            {
                Logger.Error("Could not convert payload to string!");

                requestRunning = false;

                foreach (TrackingLogEvent ev in eventList)
                {
                    ev.status = TrackingLogEvent.Status.Done;
                }

                return;
            }



            WebRequest request = new WebRequest();

            WebRequest.Options options = new WebRequest.Options(requestTimeout);

            options.retryRequestOnFail = true;
            options.maxRetries = requestRetries;
            options.addDefaultParams = false;
            options.requestType = WebRequest.RequestType.BestHTTP;
            // The base64 data is sent with usePostMethod set to false. The request retries up to
            // requestRetries times within the 30-second timeout before the fail callback runs.
            options.usePostMethod = false;
            options.encryptData = false;

            WebRequest.WebRequestCallback.OnSuccess successfulCallback = result =>
            {
                requestRunning = false;

                foreach (TrackingLogEvent ev in eventList)
                {
                    ev.status = TrackingLogEvent.Status.Done;
                }
            };

            WebRequest.WebRequestCallback.OnFail failCallback = result =>
            {
                requestRunning = false;

                foreach (TrackingLogEvent ev in eventList)
                {
                    ev.status = TrackingLogEvent.Status.TimestampFixed;
                }
            };

            WebRequest.WebRequestCallback callback = new WebRequest.WebRequestCallback(successfulCallback, failCallback);

            requestRunning = true;
            request.Execute(analyticsURL, d, callback, options);
        }


        /// <summary>
        /// Purges Done events and takes up to count TimestampFixed events in queue order, all under
        /// one lock. For example, with 20 ready events it returns the first 15, and the other 5 go
        /// in the next cycle.
        /// </summary>
        private List<TrackingLogEvent> GetEventsToSend(int count)
        {
            List<TrackingLogEvent> list = new List<TrackingLogEvent>(count);

            lock (eventQueue)
            {
                //Remove "DONE" events first...
                eventQueue.RemoveAll(a => a.status == TrackingLogEvent.Status.Done);

                foreach (TrackingLogEvent ev in eventQueue)
                {
                    if (ev.status == TrackingLogEvent.Status.TimestampFixed)
                    {
                        list.Add(ev);

                        if (list.Count == count)
                            break;
                    }
                }
            }

            return list;
        }

        private void SetupProxy()
        {
            Dictionary<string, string> data = MHAnalyticsHelper.GetProxyData();
            string proxyUrl = data["url"];
            string proxyPort = data["port"];

            if (!string.IsNullOrEmpty(proxyUrl) && !string.IsNullOrEmpty(proxyPort))
            {
                string proxy = string.Format("http://{0}:{1}", proxyUrl, proxyPort);

                this.Log("Setting proxy to " + proxy);

                BestHTTP.HTTPManager.Proxy = new BestHTTP.HTTPProxy(new Uri(proxy), null, true)
                {
                    SendWholeUri = false
                };
            }
        }
    }
}
