/*
 * Keeps the list of server-driven dashboard events, picks the one event the game shows, and
 * mirrors the user's completion and challenge progress into the CIL document through the event
 * bus. The constructor loads the cached list from storage and registers bus listeners. Once the
 * timestamp, CIL, user and leaderboard-type providers have all arrived, AfterProviderReceived
 * marks init complete, may fetch from GetEvents, and publishes the manager as a provider. Each
 * fetch merges per-user data from the previous list into the server events by slug, restarts
 * timers, reconciles completion flags, saves to storage and announces the update. Bundle-specific
 * internal managers are created or removed to match the shown event whenever events update or
 * change status.
 */
using AlraVex;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents.Testing;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Leaderboard;
using Jalbelio.TimestampManager;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalbelio.DashboardEvents {
    /// <summary>
    /// With a null or disabled module the constructor returns early, so no listener is registered,
    /// nothing is loaded and allDashboardEvents stays null.
    /// </summary>
    public class DashboardEventsManager : BelriLin {

        /// <summary>
        /// Set only by AfterProviderReceived once the four required providers are non-null. Until
        /// then UpdateEventsDataFromServer returns at once, so fetch requests arriving earlier are
        /// dropped, not queued.
        /// </summary>
        protected bool initComplete;
        /// <summary>
        /// Blocks overlapping GetEvents requests. It is set just before the request and cleared at
        /// the start of both the success and the fail callback.
        /// </summary>
        protected bool requestInprogress;
        protected DashboardEventsManagerMHModule module;
        protected ITimestampManager timestampManager;
        protected ILeaderboardTypes ldbTypesManager;
        protected UserManager userManager;
        protected CILManager cilManager;
        /// <summary>
        /// Not one of the providers AfterProviderReceived waits for, so it can still be null when
        /// IsEventValid hands it to IsLeaderboardValid.
        /// </summary>
        protected PlayerStorageTowerBase towerStorage;
        /// <summary>
        /// Holds at most one manager per bundle string, because UpdateSpecialEventManagers checks
        /// IsManagerInitialized before adding. Every manager removed from here gets RemoveListeners
        /// called first.
        /// </summary>
        List<IDashboardEventInternalManager> eventsInternalManagers = new List<IDashboardEventInternalManager>();

        /// <summary>
        /// Replaced as a whole after each successful parse and emptied in place by
        /// ClearAllDashboardEvents. It is null only when the constructor returned early or when
        /// decoding the cache gave null.
        /// </summary>
        private DashboardEventList allDashboardEvents;
        /// <summary>
        /// The pending retry timer after a failed fetch. It is killed when a new request starts, so
        /// a manual refresh doesn't leave a second retry scheduled.
        /// </summary>
        private DG.Tweening.Sequence failedRequestSequence;
        protected DashboardEventsNotificationsManager notificationsManager;

        /// <summary>
        /// True from the moment SplashWaitForLoad is published until TellSplashFinished publishes
        /// the matching finish event.
        /// </summary>
        private bool splashScreenLoad = false;

        #region Cil Keys&Data
        //special events manager keys
        private const string cilEventsDataKey = "dashboard_events_data";
        /// <summary>
        /// Completed slugs are stored as one comma-joined string under this key, inside the object
        /// stored under cilEventsDataKey.
        /// </summary>
        private const string cilCompletedEventsKey = "completed_slugs";
        #endregion

        #region Events Throttle
        /// <summary>
        /// Seconds, compared against Unity's Time.time, during which a successful response is
        /// reused instead of fetching again.
        /// </summary>
        private const int serverRequestThrottle = 10;
        /// <summary>
        /// Zero means "no success yet" and skips the throttle. A forced update and an identity
        /// switch reset it to zero to get an immediate fetch.
        /// </summary>
        private float lastServerSuccessTime = 0;
        #endregion
        

        public DashboardEventsManager(DashboardEventsManagerMHModule module) {
            this.module = module;            
            requestInprogress = false;
            initComplete = false;
            
            // A disabled module leaves the manager inert. The later methods that dereference
            // module are only reached through listeners, and none are registered in this case.
            if(module == null || !module.enabled.AsBool) {
                return;
            }

            if(module.send_local_notifications.AsBool) {
                notificationsManager = new DashboardEventsNotificationsManager();
            }

            // The cache is loaded before the listeners are attached, so events are available to
            // the first bus callbacks before any server response.
            LoadFromCache();
            AttachListeners();            
        }

        /// <summary>
        /// Reached from both the splash-wait timer and the init fetch callback, whichever comes
        /// first. The flag makes sure SplashFinishedLoading is published once for the single
        /// SplashWaitForLoad.
        /// </summary>
        void TellSplashFinished() {
            if(splashScreenLoad) {
                splashScreenLoad = false;
                EventBus.Instance.Publish(new StickyChannel.SplashFinishedLoading(GetType().Name));
            }
        }


        private void AttachListeners() {

            if(module == null || !module.enabled.AsBool) {
                return;
            }

            // The splash is held only when the module asks for a fetch at init. The timer below
            // caps the wait; for example, with splash_screen_wait_duration 5 the splash is
            // released after 5 seconds even if the providers or the request are slower.
            if(module.request_at_init.AsBool) {
                splashScreenLoad = true;
                EventBus.Instance.Publish(new StickyChannel.SplashWaitForLoad(GetType().Name));

                var sequence = DG.Tweening.DOTween.Sequence();
                sequence.AppendInterval(module.splash_screen_wait_duration.AsFloat);
                sequence.AppendCallback(() => { 
                    TellSplashFinished();
                });
                sequence.Play();
            }

            // Each required provider listener stores its instance and calls AfterProviderReceived.
            // That method goes on only when the last of the four has arrived, so the order of
            // arrival does not matter.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ITimestampManager>>(this, (e) => {
                timestampManager = e.instance;
                AfterProviderReceived();
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) => {
                cilManager = ev.instance;
                AfterProviderReceived();
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) => {
                userManager = ev.instance;
                AfterProviderReceived();
            });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, (ev) => {
                ldbTypesManager = ev.instance;
                AfterProviderReceived();
            });

            // Tower storage is stored without calling AfterProviderReceived, so its arrival
            // neither gates nor triggers initialisation.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) => {
                towerStorage = ev.instance;
            });

            //Listen to core events 
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdateEventsDataFromServer>(this, (ev) => {
                // A forced update zeroes the success time so the throttle check in
                // UpdateEventsDataFromServer is skipped for this call.
                if(ev.forceServerUpdate)
                {
                    lastServerSuccessTime = 0;
                }
                UpdateEventsDataFromServer(null);
            });

            // The CIL manager instance is replaced on every reset. On an identity switch, managers
            // and events are cleared before the fetch, so the parse finds an empty list and copies
            // no user data from the previous identity into the new events.
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, (ev) => {
                cilManager = ev.manager;

                if(ev.isFromIdentitySwitch) {
                    lastServerSuccessTime = 0;
                    ClearSpecialEventsManagers();
                    ClearAllDashboardEvents();
                    UpdateEventsDataFromServer(null);
                }
            });

            // A reconnect triggers a fetch. It is still subject to the init, in-progress and
            // throttle guards.
            EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, (ev) => {
                if(ev.connected) {
                    UpdateEventsDataFromServer(null);
                }
            });

            // A non-empty slug takes precedence; the event object is used only when no slug is
            // given.
            EventBus.Instance.AddListener<DashboardEventsChannel.SetEventCompleteStatus>(this, (ev) => {
                if(!string.IsNullOrEmpty(ev.dashboardEventSlug)) {
                    SetEventComplete(ev.dashboardEventSlug, ev.eventCompleted);
                } else if(ev.dashboardEvent != null) {
                    SetEventComplete(ev.dashboardEvent, ev.eventCompleted);
                }
            });

            EventBus.Instance.AddListener<DashboardEventsChannel.SaveEventsOnStorage>(this, (ev) => {
                SaveDashboardEventsOnStorage();
            });

            // GetActiveEvent returns null while timestampManager is null, so the short-circuit
            // keeps the timestamp call safe. Sessions are counted only while the shown event is in
            // Active status, not in its pre or post phase.
            EventBus.Instance.AddListener<PlayerPropertiesChannel.LoginTimesUpdated>(this, (ev) => {
                DashboardEvent activeEvent = GetActiveEvent();
                if(activeEvent != null && activeEvent.GetCurrentStatus(timestampManager.GetServerTimestamp()) == DashboardEvent.Status.Active) {
                    activeEvent.IncreaseSessionCount();
                }
            });

            #region SpecialEvents 

            // Limited-item updates go to AtUpdateEventLimitedItems, which posts the event slug to
            // the UpdateEvent endpoint.
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdateEventLimitedItems>(this, AtUpdateEventLimitedItems);

            //babylon tower

            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, (GameChannel.BeforeStopGame e) => {
                DashboardEvent ev = GetActiveEvent();
                if(e.gameResult != null && e.gameResult.IsAnyWin() && IsEventActive("babylon_tower") && ev != null) {
                    if(!ev.IsEventCompletedByUser()) {
                        EventBus.Instance.Publish(new DashboardEventsChannel.UpdateEventLimitedItems(ev));                        
                        UpdateChallengeEventProgressWithValue(ev.slug, 1);
                    }
                }
            });

            // A status change, such as active to post, can change which bundle managers should
            // exist.
            EventBus.Instance.AddListener<DashboardEventsChannel.EventStatusChanged>(this, (ev) => {
                UpdateSpecialEventManagers();
            });

            #endregion
        }

        /// <summary>
        /// Runs on every provider event, including ones arriving after initialisation. A provider
        /// sent again repeats the fetch, subject to its guards, and republishes this manager.
        /// </summary>
        protected void AfterProviderReceived() {
            
            //make sure everything is there before letting the process continue
            if(timestampManager == null
                || userManager == null
                || ldbTypesManager == null 
                || cilManager == null) {
                return;
            }

            initComplete = true;            

            if(module.request_at_init.AsBool) {
                UpdateEventsDataFromServer(() => {
                    TellSplashFinished();
                });
            }

            // Published last, so other components receiving the manager through the provider
            // channel find its dependencies already set.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<DashboardEventsManager>(this));
        }

        /// <summary>
        /// Guards run in order: init, in-progress, then throttle. For example, with the last
        /// success at Time.time 100, a call at 105 (5 &lt; 10) only republishes
        /// UpdatedEventsFromServer for the cached data. The callback is not invoked on any guarded
        /// return, which is why the splash also has its own timer.
        /// </summary>
        protected void UpdateEventsDataFromServer(Action callback = null) {
            if (!initComplete) { return; }
            if (requestInprogress) { return; }
            if (lastServerSuccessTime != 0 && Time.time - lastServerSuccessTime < serverRequestThrottle) {
                EventBus.Instance.Publish(new DashboardEventsChannel.UpdatedEventsFromServer(this));
                return; 
            }
            requestInprogress = true;

            // A manual fetch supersedes the scheduled retry. The new request's own failure path
            // will schedule a fresh one.
            if (failedRequestSequence != null && failedRequestSequence.IsPlaying()) {
                failedRequestSequence.Kill();
                failedRequestSequence = null;
            }

            // The URL is the base, then "/", then the lowercased project code, then "/v" and the
            // version number, then "/GetEvents". For example, version 3 gives a path ending in
            // "/v3/GetEvents".
            string url = ConfigManager.ConfigUrls.Mhapi_base + "/" + ConfigManager.ConfigMain.projectCode.ToString().ToLower() + "/v" +
                module.events_manager_version.AsInt  + "/GetEvents";

            // The timeout comes from the module. The request goes over the WebSocket transport
            // with empty post and header dictionaries.
            WebRequest.Options options = new WebRequest.Options( module.events_time_out_duration.AsInt);
            options.requestType = WebRequest.RequestType.WebSocket;
            WebRequest webRequest = new WebRequest();
            webRequest.Execute(url,
                new Dictionary<string, string>(),
                new WebRequest.WebRequestCallback(
                    (result) => {
                        // The flag is cleared before parsing, because the parse publishes
                        // UpdatedEventsFromServer and its listeners may request another fetch.
                        requestInprogress = false;
                        ParseDashboardEventsResponseToObjects(result.response, true);

                        if(callback != null) {
                            callback();
                        }
                        // The success time is stamped after parsing and the callback. An empty or
                        // unparsable response still counts as a success for the throttle.
                        lastServerSuccessTime = Time.time;
                    },
                    (result) => {
                        requestInprogress = false;

                        // A status code of -1 is not reported. Any other failure records the
                        // response, error and code in the webrequest tab before logging.
                        if(result.statusCode != -1) {
                            Bugsnag.ClearTab("webrequest");
                            Bugsnag.AddToTab("webrequest", "response", result.response);
                            Bugsnag.AddToTab("webrequest", "error", result.error);
                            Bugsnag.AddToTab("webrequest", "code", result.statusCode.ToString());
                            Logger.Error("DashboardEvents request failed " + result.statusCode.ToString());
                        }

                        // The retry delay is minutes_retry_after_fail times 60 seconds; for
                        // example, 2 gives a 120-second interval. The retry runs without a
                        // callback.
                        failedRequestSequence = DG.Tweening.DOTween.Sequence();
                        failedRequestSequence.AppendInterval(module.minutes_retry_after_fail.AsInt * 60);
                        failedRequestSequence.AppendCallback(() => {
                            UpdateEventsDataFromServer();
                        });
                        failedRequestSequence.Play();

                        // On failure the cached events still get their timers and completion state
                        // reconciled, as they would after a fresh parse.
                        StartEventTimer();

                        // The callback runs on failure too, so the init splash is released even
                        // when the server is unreachable.
                        if(callback != null) {
                            callback();
                        }

                        this.Log(new string[] { "failed request - wait and retry after " + module.minutes_retry_after_fail.AsInt });
                        EventBus.Instance.Publish(new DashboardEventsChannel.UpdatedEventsFromServer(this));
                    }),
                new Dictionary<string, string>(),
                options);
        }

        /// <summary>
        /// The empty list is replaced straight away by the decoded cache. The storage key string is
        /// the same one used by SaveDashboardEventsOnStorage.
        /// </summary>
        protected void LoadFromCache() {
            allDashboardEvents = new DashboardEventList();

            string encoded = DashboardEventsStorage.GetDashboardEventsFromStorageAsJSON("dashboardEventsStorageKey");
            allDashboardEvents = DecodeEventList(encoded);
        }

        protected void ParseDashboardEventsResponseToObjects(string responseAsJSON, bool storeEvents = false) {
            // An empty response returns before the timers, save and publish below, so listeners
            // are not told about an update.
            if(string.IsNullOrEmpty(responseAsJSON)) {
                this.Log(new string[] { "Dashboard events as JSON null or empty!" });
                return;
            }

            List<DashboardEvent> events = null;
            if(DashboardEvent.TryParse(responseAsJSON, out events)) {
                //we only want for the in-game mockup override to work
                if(!Debug.isDebugBuild) { DashboardEventsMockupServerData.overrideServerData = false;  }
                if(DashboardEventsMockupServerData.overrideServerData) {
                    events = DashboardEventsMockupServerData.GetMockupServerEvents;
                }

                // For each cached event, the first server event with the same slug receives its
                // user data. Server events with no cached match start fresh, and cached events the
                // server no longer sends are dropped.
                if(allDashboardEvents != null) {
                    //update current user data on new events fetched
                    foreach(DashboardEvent currentEvent in allDashboardEvents) {
                        foreach(DashboardEvent serverEvent in events) {
                            if(serverEvent.slug == currentEvent.slug) {
                                serverEvent.CopyUserData(currentEvent);
                                break;
                            }
                        }
                    }
                }

                // Old timers are stopped before the list is replaced, so callbacks bound to the
                // discarded event objects stop re-arming.
                ClearAllDashboardEvents();
                allDashboardEvents = new DashboardEventList(events);
            } else {
                //failure -> customise what-ever necessary here
            }

            StartEventTimer();

            if(storeEvents) {
                SaveDashboardEventsOnStorage();
            }
            EventBus.Instance.Publish(new DashboardEventsChannel.UpdatedEventsFromServer(this));
        }

        #region Start Timers
        /// <summary>
        /// Reconciles every valid event's completion between the CIL document and the local flags,
        /// then starts a timer for every event in the list, valid or not. Finally it tidies the
        /// challenge data and the bundle managers.
        /// </summary>
        private void StartEventTimer() {
            if(allDashboardEvents != null) {
                foreach(DashboardEvent ev in allDashboardEvents) {                    
                    if(IsEventValid(ev)) {
                        // Completion recorded in the CIL is applied locally without going back
                        // through the manager, so no reward is paid and the CIL is not rewritten.
                        // Basement events pass true as the second argument.
                        if(IsEventCompletedInCIL(ev)) {
                            if(DashboardEventsBundles.IsBasementEvent(ev.functionalityBundle)) {
                                //do not send analytics becuase it is basement event (no need some sort is in place)
                                ev.SetEventComplete(true, true);
                            } else {
                                ev.SetEventComplete(true);
                            }
                        } else {
                            // Completed locally but missing from the CIL: the manager overload
                            // with payout false writes the slug into the CIL without paying the
                            // reward again.
                            if(ev.IsEventCompletedByUser()) {
                                if(DashboardEventsBundles.IsBasementEvent(ev.functionalityBundle)) {
                                    //do not send analytics becuase it is basement event (no need some sort is in place)
                                    ev.SetEventComplete(true, true);
                                } else {
                                    SetEventComplete(ev, true, false);
                                }
                            }
                            // When HasLimitedSupply and CheckCurrentLimitedSupply both return true
                            // for an uncompleted event, it is completed through the manager with
                            // the reward paid.
                            if(!ev.IsEventCompletedByUser()
                                && ev.HasLimitedSupply() && ev.CheckCurrentLimitedSupply()) {
                                SetEventComplete(ev, true, true);
                            }
                        }
                    }
                    StartEventTimer(ev);
                }


                // If the shown event is absent or not a challenge, stored challenge progress is
                // removed from the CIL. Progress for a finished challenge is therefore gone once a
                // non-challenge event becomes the shown one.
                DashboardEvent activeEvent = GetActiveEvent();
                if (activeEvent == null || !activeEvent.isChallenge) {
                    SaveChallengeEventsProgressInCIL(null); //no challenge active > clear data
                }
                UpdateSpecialEventManagers(); //also check if special events managers are in order
            }
        }

        /// <summary>
        /// JsonUtility writes the list through its SerializeField, under the same storage key
        /// LoadFromCache reads.
        /// </summary>
        private void SaveDashboardEventsOnStorage() {
            if(allDashboardEvents != null) {
                string jsonString = EncodeEventList(allDashboardEvents);
                DashboardEventsStorage.SaveDashboardEventsOnStorage(jsonString, "dashboardEventsStorageKey");
            }
        }

        /// <summary>
        /// The event's timer callback starts a new timer from the server time at that moment, so
        /// each phase end re-arms the timer for the next phase.
        /// </summary>
        private void StartEventTimer(DashboardEvent ev) {            
            ev.StartTimer(timestampManager.GetServerTimestamp(), () => {
                StartEventTimer(ev);
            });
        }
        #endregion


        /// <summary>
        /// Stops each timer before emptying the list in place. The list object stays non-null, so a
        /// later merge finds nothing to copy.
        /// </summary>
        private void ClearAllDashboardEvents() {
            if(allDashboardEvents != null && allDashboardEvents.Count > 0) {
                foreach(DashboardEvent ev in allDashboardEvents) {
                    ev.StopTimer();
                }
                allDashboardEvents.Clear();
            }
        }

        #region Manage Special/Limited-Time Managers
        //clear the special event managers in the system
        private void ClearSpecialEventsManagers() {
            if(eventsInternalManagers != null) {
                foreach(IDashboardEventInternalManager manager in eventsInternalManagers) {
                    manager.RemoveListeners();
                }
                eventsInternalManagers.Clear();
            }
        }

        /// <summary>
        /// Removals are collected first and applied after the loop, because removing from a List
        /// while iterating it with foreach throws. Removal keeps only managers whose bundle is in
        /// Active status, while the cross-promo managers are created for either Active or PostEvent
        /// status.
        /// </summary>
        private void UpdateSpecialEventManagers() {
            //remove existing managers for events that are not active anymore
            if(eventsInternalManagers != null && eventsInternalManagers.Count > 0) {
                List<IDashboardEventInternalManager> removalList = new List<IDashboardEventInternalManager>();

                foreach(IDashboardEventInternalManager manager in eventsInternalManagers) {
                    if(!IsEventActive(manager.GetManagerEventBundle())) {
                        removalList.Add(manager);
                    }
                }

                foreach(IDashboardEventInternalManager remove in removalList) {
                    remove.RemoveListeners();
                    eventsInternalManagers.Remove(remove);
                }
            }


            #region init or re-enable managers for newly active events
            //SPEED CLIMBER
            if(IsEventActive("speed_climber")) {
                if(!IsManagerInitialized("speed_climber")) {
                    SpeedClimberDashboardEventManager manager = new SpeedClimberDashboardEventManager();
                    eventsInternalManagers.Add(manager);
                }
            }
            
            //WIN STREAK
            if(IsEventActive("win_streak")) {
                if(!IsManagerInitialized("win_streak")) {
                    WinStreakDashboardEventManager manager = new WinStreakDashboardEventManager();
                    eventsInternalManagers.Add(manager);
                }
            }

            //XPROMO BIS TOW
            if(IsEventActive("xpromo_challenge_bis_tow") || IsEventInPost("xpromo_challenge_bis_tow")) {
                if(!IsManagerInitialized("xpromo_challenge_bis_tow")) {
                    CrossPromoDashboardEventManagerBIS manager = new CrossPromoDashboardEventManagerBIS();
                    eventsInternalManagers.Add(manager);
                }
            }
            //XPROMO TOW BIS
            if(IsEventActive("xpromo_challenge_tow_bis") || IsEventInPost("xpromo_challenge_tow_bis")) {
                if(!IsManagerInitialized("xpromo_challenge_tow_bis")) {
                    CrossPromoDashboardEventManagerTOW manager = new CrossPromoDashboardEventManagerTOW();
                    eventsInternalManagers.Add(manager);
                }
            }

            //MAGIC DISCOVER
            if(IsEventActive("magic_discover")) {
                if(!IsManagerInitialized("magic_discover")) {
                    DetectiveMagicEventManager manager = new DetectiveMagicEventManager();
                    eventsInternalManagers.Add(manager);
                }
            }
            #endregion
        }

        //Check if the manager is already initialized as to not initialize again (i.e: If manager is initialized, it is already prepared to handle events in the system)
        private bool IsManagerInitialized(string eventBundle) {
            foreach(IDashboardEventInternalManager manager in eventsInternalManagers) {
                if(manager.GetManagerEventBundle() == eventBundle) {
                    return true;
                }
            }
            return false;
        }

        //find internal manager instance for a given bundle
        public IDashboardEventInternalManager GetEventInternalManager(string eventBundle) {
            foreach(IDashboardEventInternalManager manager in eventsInternalManagers) {
                if(manager.GetManagerEventBundle() == eventBundle) {
                    return manager;
                }
            }
            return null;
        }
        #endregion

        public ITimestampManager GetTimestampManager() {
            return timestampManager;
        }


        #region Events Functions  
        /// <summary>
        /// Tiers are checked in order, and within each tier the first event in list order wins:
        /// Active and completed by the user; any Active; in post duration and completed, with
        /// participation for challenges; in pre duration; in post duration, with participation for
        /// challenges. For example, with two Active events where only the second is completed, the
        /// second is returned. Each call rebuilds the valid list and may read challenge progress
        /// from the CIL.
        /// </summary>
        public DashboardEvent GetActiveEvent() {
            //first step is to find currently active event
            if(timestampManager == null) {
                //no active event here
                return null;
            } else {
                int serverTimestamp = timestampManager.GetServerTimestamp();

                List<DashboardEvent> validEvents = GetValidDashboardEvents();

                //return any active event if it has been completed
                foreach(DashboardEvent ev in validEvents) {
                    if (ev.GetCurrentStatus(serverTimestamp) == DashboardEvent.Status.Active 
                        && ev.hasEventCompleted 
                        && ev.IsEventCompletedByUser()) {
                            return ev;
                    }
                }

                //return any (first) active event stasy unchecked
                foreach(DashboardEvent ev in validEvents) {
                    if(ev.GetCurrentStatus(serverTimestamp) == DashboardEvent.Status.Active) {
                        return ev;
                    }
                }

                //get post event local if any
                foreach (DashboardEvent ev in validEvents)
                {
                    if (ev.IsInPostDuration(serverTimestamp)
                        && ev.hasEventCompleted
                        && ev.IsEventCompletedByUser())
                    {
                        // A challenge counts as participated in when its stored progress is above
                        // 0 or the user saw it while it was active.
                        if (!ev.isChallenge || (ev.isChallenge && (GetChallengeEventsProgress(ev.slug) > 0 || ev.GetUserHasSeenActive())))

                        {//don't show post - challenge - did not participate in challenge
                            return ev;
                        }
                    }
                }

                //get any pre  - active
                foreach(DashboardEvent ev in validEvents) {
                    if(ev.IsInPreDuration(serverTimestamp)) {
                        return ev;
                    }
                }

                //get any post active event
                foreach (DashboardEvent ev in validEvents)
                {
                    if (ev.IsInPostDuration(serverTimestamp))
                    {
                        if (!ev.isChallenge || (ev.isChallenge && (GetChallengeEventsProgress(ev.slug) > 0 || ev.GetUserHasSeenActive())))
                        {//don't show post - challenge - did not participate in challenge
                            return ev;
                        }
                    }
                }
            }

            //no active events at the moment
            return null;
        }

        /// <summary>
        /// Also true for events in pre or post duration, not just in Active status.
        /// </summary>
        public bool HasActiveEvent() {
            return GetActiveEvent() != null;
        }

        /// <summary>
        /// Only the one event chosen by GetActiveEvent is examined. A second Active event with the
        /// requested bundle that was not chosen yields false.
        /// </summary>
        public bool IsEventActive(string functionalityBundle) {
            bool isEventActive = false;

            DashboardEvent activeEvent = GetActiveEvent();
            if(activeEvent != null && activeEvent.functionalityBundle == functionalityBundle 
                && activeEvent.GetCurrentStatus(timestampManager.GetServerTimestamp()) == DashboardEvent.Status.Active) {
                isEventActive = true;
            }

            return isEventActive;
        }

        /// <summary>
        /// Like IsEventActive, but only the chosen event is examined, and it must be in PostEvent
        /// status.
        /// </summary>
        public bool IsEventInPost(string functionalityBundle) {
            bool isEventInPost = false;

            DashboardEvent activeEvent = GetActiveEvent();
            if(activeEvent != null && activeEvent.functionalityBundle == functionalityBundle 
                && activeEvent.GetCurrentStatus(timestampManager.GetServerTimestamp()) == DashboardEvent.Status.PostEvent) {
                isEventInPost = true;
            }

            return isEventInPost;
        }


        public bool HasActionButton(DashboardEvent ev) {
            return HasActionButton(ev.functionalityBundle);
        }

        /// <summary>
        /// Whether a bundle has an action button is decided entirely by the module configuration.
        /// </summary>
        public bool HasActionButton(string functionalityBundle) {
            return module.EventHasAction(functionalityBundle);
        }

        /// <summary>
        /// Throws UnityException when nothing is shown, so callers need HasActiveEvent first.
        /// </summary>
        public DashboardEvent.Status GetActiveEventStatus() {
            DashboardEvent activeEvent = GetActiveEvent();
            if(activeEvent == null) {
                throw new UnityException("No active event!");
            } else {
                return activeEvent.GetCurrentStatus(timestampManager.GetServerTimestamp());
            }
        }

        public DashboardEvent.Status GetEventStatus(DashboardEvent dashboardEvent) {
            return dashboardEvent.GetCurrentStatus(timestampManager.GetServerTimestamp());
        }

        public List<DashboardEvent> GetAllDashboardEvents() {
            // This returns the backing list itself, not a copy. Changes made by a caller affect
            // the manager. Before any events are loaded it returns a new empty list.
            return allDashboardEvents != null ? allDashboardEvents.ToList() : new List<DashboardEvent>();
        }

        /// <summary>
        /// Keeps events that are enabled and of a supported bundle, without the expiry,
        /// leaderboard, paying-status or platform checks of IsEventValid. The result is sorted by
        /// endDateTime, earliest first.
        /// </summary>
        public List<DashboardEvent> GetEnabledDashboardEvents() {
            List<DashboardEvent> enabledEvents = new List<DashboardEvent>();
            if(allDashboardEvents != null && allDashboardEvents.Count > 0) {
                foreach(DashboardEvent ev in allDashboardEvents) {
                    if(ev.enabled) {
                        if(module.IsSuportedEvent(ev.functionalityBundle)) {
                            enabledEvents.Add(ev);
                        }
                    }
                }
            }

            enabledEvents.Sort((a, b) => a.endDateTime.CompareTo(b.endDateTime));

            return enabledEvents;
        }

        /// <summary>
        /// Unlike the enabled list this one keeps the stored list order, and that order decides the
        /// tie-breaking in GetActiveEvent.
        /// </summary>
        public List<DashboardEvent> GetValidDashboardEvents() {
            List<DashboardEvent> validEvents = new List<DashboardEvent>();
            if(allDashboardEvents != null && allDashboardEvents.Count > 0) {
                foreach(DashboardEvent ev in allDashboardEvents) {
                    if(IsEventValid(ev)) {
                        validEvents.Add(ev);
                    }
                }
            }
            return validEvents;
        }

        /// <summary>
        /// An event is valid when its bundle is supported, it is enabled, not expired, and its
        /// leaderboard, paying-status and platform checks pass. Expiry uses a strict comparison:
        /// with expiration 1000, time 1000 is still valid and 1001 is not.
        /// </summary>
        public bool IsEventValid(DashboardEvent dashboardEvent) {

            if(!module.IsSuportedEvent(dashboardEvent.functionalityBundle)) {
                return false;
            }

            int time = timestampManager.GetServerTimestamp();

            bool isEnabled = dashboardEvent.enabled;
            bool isExpire = time > dashboardEvent.GetExpirationDate();
            bool isLeaderboardValid = dashboardEvent.IsLeaderboardValid(towerStorage);
            bool isPayingStatusValid = dashboardEvent.IsPayingStatusValid(userManager.UserPayingStatus);
            bool isPlatformValid = dashboardEvent.IsPlatformValid(ConfigManager.ConfigMain.projectUnityPlatform);

            if(isEnabled && !isExpire
                && isLeaderboardValid
                && isPayingStatusValid
                && isPlatformValid) {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Applies the change to the first event with the slug. When no event matches, an error is
        /// logged and nothing else happens.
        /// </summary>
        public void SetEventComplete(string slug, bool eventCompleted) {
            foreach(DashboardEvent ev in allDashboardEvents) {
                if(ev.slug == slug) {
                    SetEventComplete(ev, eventCompleted);
                    return;
                }
            }
            Debug.LogError("SetEventAsComplete could not find event with slug: " + slug);
        }

        /// <summary>
        /// Events without hasEventCompleted or without a slug are rejected before any state
        /// changes. Otherwise the local flag is set, then the CIL list is updated, then the reward
        /// or update event is published.
        /// </summary>
        public void SetEventComplete(DashboardEvent completedEvent, bool eventCompleted, bool payOurReaward = true) {

            if(completedEvent == null) {
                Debug.LogError("SetEventComplete - event is null");
                return;
            } else if(!completedEvent.hasEventCompleted || string.IsNullOrEmpty(completedEvent.slug)) {
                Debug.LogError("SetEventComplete - event not valid to be set as complete/uncomplete: " + completedEvent.name);
                return;
            } else {
                if(eventCompleted) {
                    completedEvent.SetEventComplete(true);
                    this.Log("SetEventComplete: " + completedEvent.ToString());
                } else {
                    completedEvent.SetEventComplete(false);
                    this.Log("SetEventUncomplete: " + completedEvent.ToString());
                }
            }

            //upload to cil service            
            if(cilManager != null && cilManager.currentDocument != null) {
                JSONClass cilData = new JSONClass();
                cilData.Add("version", new JSONData(module.events_manager_version.AsInt));

                // The CIL list is updated by read, modify, write. For example, with "a,b" stored,
                // completing c writes "a,b,c", and uncompleting a writes "b,c". Adding an existing
                // slug or removing a missing one leaves the list unchanged.
                List<string> completedEvents = GetCompletedEventsFromCILDocument(cilManager.currentDocument);
                if(!completedEvents.Contains(completedEvent.slug) && eventCompleted) {
                    completedEvents.Add(completedEvent.slug);
                } else if(completedEvents.Contains(completedEvent.slug) && !eventCompleted) {
                    completedEvents.Remove(completedEvent.slug);
                }

                cilData.Add(cilCompletedEventsKey, string.Join(",", completedEvents.ToArray()));

                if (cilData.Count > 0)
                    EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(cilEventsDataKey, cilData, false));

            }

            //pay out reward
            if(eventCompleted && payOurReaward) {
                int reward = GetRewardForEvent(completedEvent);
                Currencies.CurrencyName rewardType = GetRewardTypeForEvent(completedEvent);

                if (reward > 0 && !completedEvent.hasRewardNotification) {
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyByName(rewardType, reward, CurrencyUpdateSource.EventReward));
                }
                EventBus.Instance.Publish(new DashboardEventsChannel.EventCompletedByUser(completedEvent, this, false));
            } else {                
                EventBus.Instance.Publish(new DashboardEventsChannel.UpdatedEventsFromServer(this));
            }
        }

        /// <summary>
        /// Any exception while reading the CIL fields is logged and yields an empty list. Empty
        /// entries are dropped, so "a,,b," gives a and b.
        /// </summary>
        private List<string> GetCompletedEventsFromCILDocument(CILDocument cilDocument) {
            List<string> completedEvents = new List<string>();

            try {
                if(cilDocument != null && cilDocument.projectCustomDataFields[cilEventsDataKey] != null) {
                    string slugsString = cilDocument.projectCustomDataFields[cilEventsDataKey][cilCompletedEventsKey];
                    if(!string.IsNullOrEmpty(slugsString)) {
                        completedEvents = slugsString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }
                }
            } catch(Exception e) {
                Debug.LogError("Could not get dashboard events slugs from CIL document: " + e);
            }
            return completedEvents;
        }

        /// <summary>
        /// Events without hasEventCompleted never count as completed in the CIL, whatever slugs the
        /// document holds.
        /// </summary>
        private bool IsEventCompletedInCIL(DashboardEvent dashboardEvent) {
            if(!dashboardEvent.hasEventCompleted) {
                return false;
            }

            if(cilManager != null && cilManager.currentDocument != null) {
                List<string> completedEvents = GetCompletedEventsFromCILDocument(cilManager.currentDocument);

                foreach(string slug in completedEvents) {
                    if(slug == dashboardEvent.slug) {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion


        #region Caching
        /// <summary>
        /// JsonUtility writes only the serializable fields of DashboardEventList and
        /// DashboardEvent, so only those fields survive the storage round trip.
        /// </summary>
        private string EncodeEventList(DashboardEventList list) {
            return JsonUtility.ToJson(list);
        }

        private DashboardEventList DecodeEventList(string encoded) {
            DashboardEventList list = JsonUtility.FromJson<DashboardEventList>(encoded);
            return list;
        }
        #endregion


        /// <summary>
        /// Joins every event's ToString with ";" after each one, for a single log line.
        /// </summary>
        private void LogAllEvents(string optionalMessage = "") {
            string eventsString = string.Empty;
            foreach(DashboardEvent ev in allDashboardEvents) {
                eventsString += ev.ToString() + ";";
            }
            this.Log("AllEvents " + optionalMessage + " : " + eventsString);
        }

        #region TimestampManager
        /// <summary>
        /// The remaining seconds are measured against server time, not device time.
        /// </summary>
        public int GetSecondsUntilStart(DashboardEvent dashboardEvent) {
            return dashboardEvent.GetSecondsUntilStart(timestampManager.GetServerTimestamp());
        }
        #endregion
        
        #region Live Service
        /// <summary>
        /// Built like the GetEvents URL in UpdateEventsDataFromServer, but ending in
        /// "/UpdateEvent".
        /// </summary>
        private string GetUpdateEventUrl() {
            return ConfigManager.ConfigUrls.Mhapi_base + "/" + ConfigManager.ConfigMain.projectCode.ToString().ToLower() + "/v" 
                    + module.events_manager_version.AsInt + "/UpdateEvent";
        }

        /// <summary>
        /// Only special_sale_limited maps to an update type. Any other bundle returns null, and the
        /// post then carries only the slug.
        /// </summary>
        private string GetEventUpdateType(DashboardEvent e) {
            switch(e.functionalityBundle) {
                case "special_sale_limited":
                    return "quotient";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Posts the event slug, plus its type when one exists. On success, the "data" node of the
        /// response is parsed and its current limited supply applied. When
        /// UpdateCurrentLimitedSupply returns true, the event is completed with payout.
        /// </summary>
        private void AtUpdateEventLimitedItems(DashboardEventsChannel.UpdateEventLimitedItems e) {
            string url = GetUpdateEventUrl();
            string eventSlug = e.dashboardEvent.slug;

            Dictionary<string, string> post = new Dictionary<string, string>()
                        {
                            { "slug", eventSlug }
                        };

            string eventUpdateType = GetEventUpdateType(e.dashboardEvent);
            if(!string.IsNullOrEmpty(eventUpdateType)) {
                post.Add("type", GetEventUpdateType(e.dashboardEvent));
            }

            WebRequest.WebRequestCallback.OnSuccess success = (WebRequest.Result result) => {
                DashboardEvent parsedEvent;
                if(DashboardEvent.TryParse(result.GetResponseAsJSON()["data"], out parsedEvent)) {
                    if(e.dashboardEvent.UpdateCurrentLimitedSupply(parsedEvent.GetCurrentLimitedSupply())) {
                        SetEventComplete(e.dashboardEvent, true, true);
                    }
                }
                // A success here also refreshes the shared success time, so GetEvents fetches in
                // the next 10 seconds are answered from the cache.
                lastServerSuccessTime = Time.time;
            };

            WebRequest.WebRequestCallback.OnFail fail = (WebRequest.Result result) => {
                Bugsnag.ClearTab("webrequest");
                Bugsnag.AddToTab("webrequest", "response", result.response);
                Bugsnag.AddToTab("webrequest", "error", result.error);
                Bugsnag.AddToTab("webrequest", "code", result.statusCode.ToString());
                Logger.Error("Dashboard Events! Could not update progress for " + eventSlug + " webrequest response: " +
                    result.response + " " + result.error + " code: " + result.statusCode.ToString());
            };

            WebRequest.WebRequestCallback callback = new WebRequest.WebRequestCallback(success, fail);
            WebRequest.Options options = new WebRequest.Options(module.events_time_out_duration.AsInt);
            // Failed requests are retried up to 5 times by the request options. The fail callback
            // logs the slug with the response, error and status code.
            options.retryRequestOnFail = true;
            options.maxRetries = 5;
            options.requestType = WebRequest.RequestType.WebSocket;
            WebRequest webRequest = new WebRequest();


            // With the mockup override on in a debug build no request is sent, so neither callback
            // runs.
            if(!Debug.isDebugBuild) { DashboardEventsMockupServerData.overrideServerData = false; }
            if(!DashboardEventsMockupServerData.overrideServerData) {
                webRequest.Execute(url, post, callback, options);
            }
        }
        #endregion

        #region Special Event Functions
        /// <summary>
        /// A positive module reward is kept only for babylon_tower with the user's contribution,
        /// speed_climber, win_streak and cross-promo bundles; any other case gives -1. Zero or
        /// negative module values are returned as they are. For example, 50 for babylon_tower gives
        /// -1 with progress 0 and 50 with progress 3.
        /// </summary>
        public int GetRewardForEvent(DashboardEvent dashboardEvent) {
            int reward = module.GetRewardForEvent(dashboardEvent);

            if(reward > 0) {
                //ONLY give defined reward for certain events and certain conditions.

                //BCS - only if had contribution to event progress
                if(dashboardEvent.functionalityBundle == "babylon_tower" 
                    && DidUserContributedToEventProgress(dashboardEvent)) {
                    return reward;
                }
                else if (dashboardEvent.functionalityBundle == "speed_climber"
                    || dashboardEvent.functionalityBundle == "win_streak"
                    || DashboardEventsBundles.IsXpromoEvent(dashboardEvent.functionalityBundle)) {
                    return reward;
                }
                else
                {
                    reward = -1;
                }
            }
            return reward;
        }

        public Currencies.CurrencyName GetRewardTypeForEvent(DashboardEvent dashboardEvent) {
            return module.GetRewardTypeForEvent(dashboardEvent);
        }

        #region Challenge Events Collective Type support
        /// <summary>
        /// Requires a Collective challenge with progress above 0 stored under its slug.
        /// </summary>
        public bool DidUserContributedToEventProgress(DashboardEvent dashboardEvent) {
            Dictionary<string, int> playerProgress = GetChallengeEventsProgressFromCIL();

            if(dashboardEvent.isChallenge 
                && dashboardEvent.challengeType == DashboardEvent.ChallengeType.Collective 
                && playerProgress != null
                && playerProgress.ContainsKey(dashboardEvent.slug) 
                && playerProgress[dashboardEvent.slug] > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads all stored progress, adds the value to the slug's entry (creating it if absent),
        /// and writes the whole dictionary back. For example, {x: 2} plus 1 becomes {x: 3}.
        /// </summary>
        private void UpdateChallengeEventProgressWithValue(string eventSlug, int progress) {
            Dictionary<string, int> playerProgress = GetChallengeEventsProgressFromCIL();
            if(playerProgress != null) {
                if(playerProgress.ContainsKey(eventSlug)) {
                    playerProgress[eventSlug] += progress;
                } else {
                    playerProgress.Add(eventSlug, progress);
                }

                SaveChallengeEventsProgressInCIL(playerProgress);
            }
        }

        /// <summary>
        /// Returns 0 when the slug has no stored entry, including when no CIL document is loaded.
        /// </summary>
        public int GetChallengeEventsProgress(string eventSlug)
        {
            Dictionary<string, int> playerProgress = GetChallengeEventsProgressFromCIL();
            if (playerProgress != null)
            {
                if (playerProgress.ContainsKey(eventSlug))
                {
                    return playerProgress[eventSlug];
                }
            }
            return 0;
        }

        #region Cil Challenge Custom Data keys
        /// <summary>
        /// Stored layout: an object whose events_array holds objects with event_slug and progress
        /// fields.
        /// </summary>
        private const string DASHBOARD_EVENT_PROGRESS_CIL_KEY = "dashboardEventsProgress"; //json object with key-value pairs (eventSlug, progress)
        private const string eventsArrayKey = "events_array";
        private const string eventSlugKey = "event_slug";
        private const string eventProgressKey = "progress";

        /// <summary>
        /// A non-null dictionary replaces the whole stored object, with slugs lowercased on write.
        /// A null argument removes the key, but only if the document already holds it.
        /// </summary>
        private void SaveChallengeEventsProgressInCIL(Dictionary<string, int> challengeEventsProgress) {
            if(challengeEventsProgress != null) {
                var json = new JSONClass();
                var array = new JSONArray();

                foreach(KeyValuePair<string, int> pair in challengeEventsProgress) {
                    var node = JSON.Parse("{}");
                    node.Add(eventSlugKey, new JSONData(((string)pair.Key).ToLower()));
                    node.Add(eventProgressKey, new JSONData(pair.Value));

                    array.Add(node);

                }

                json.Add(eventsArrayKey, array);
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(DASHBOARD_EVENT_PROGRESS_CIL_KEY, json, false));

            } else {
                //remove data from cil; the events can arrive before the CIL document does
                if(cilManager == null || cilManager.currentDocument == null || cilManager.currentDocument.projectCustomDataFields == null) {
                    return;
                }
                var cilJson = cilManager.currentDocument.projectCustomDataFields[DASHBOARD_EVENT_PROGRESS_CIL_KEY];
                if(cilJson != null) {
                    EventBus.Instance.Publish(new CilEventChannel.RemoveCustomData(DASHBOARD_EVENT_PROGRESS_CIL_KEY, false));
                }
            }
        }

        /// <summary>
        /// Returns an empty dictionary when the document or its fields are missing. A duplicate
        /// slug in the array makes Add throw, and the catch then returns an empty dictionary,
        /// discarding every entry.
        /// </summary>
        private Dictionary<string, int> GetChallengeEventsProgressFromCIL() {
            try {
                Dictionary<string, int> dictionary = new Dictionary<string, int>();

                if(cilManager == null || cilManager.currentDocument == null || cilManager.currentDocument.projectCustomDataFields == null) {
                    return dictionary;
                }

                var cilJson = cilManager.currentDocument.projectCustomDataFields[DASHBOARD_EVENT_PROGRESS_CIL_KEY];
                if(cilJson != null) {
                    if(cilJson[eventsArrayKey] != null) {
                        var array = cilJson[eventsArrayKey].AsArray;
                        foreach(JSONNode node in array) {
                            string slug = (string)node[eventSlugKey];
                            dictionary.Add(slug, node[eventProgressKey].AsInt);
                        }
                    }
                }

                return dictionary;
            } catch(Exception e) {
                Logger.Error("Could not load challenge events progress from CIL : " + e.Message);
                return new Dictionary<string, int>();
            }
        }
        #endregion
        #endregion
        #endregion
        #region Helpers

        /// <summary>
        /// Returns null when the event is null, when no manager exists for its bundle, or when that
        /// manager is not a cross-promo manager.
        /// </summary>
        public CrossPromoDashboardEventManagerBase GetCrossPromoDashboardEventManager(DashboardEvent dashboardEvent) {
            if(dashboardEvent == null) {
                return null;
            }
            IDashboardEventInternalManager iinterface = GetEventInternalManager(dashboardEvent.functionalityBundle);
            if(iinterface == null) {
                return null;
            }
            CrossPromoDashboardEventManagerBase crossPromoManager = iinterface as CrossPromoDashboardEventManagerBase;
            return crossPromoManager;
        }
        #endregion

        #region DashboardEventList class
        /// <summary>
        /// A wrapper class, because JsonUtility serializes objects with fields and not a bare List
        /// at the top level.
        /// </summary>
        [Serializable]
        class DashboardEventList : IEnumerable {
            [SerializeField]
            protected List<DashboardEvent> list = new List<DashboardEvent>();

            public DashboardEventList() {
            }
            /// <summary>
            /// Keeps the passed list reference, so the list produced by TryParse becomes the stored
            /// list itself.
            /// </summary>
            public DashboardEventList(List<DashboardEvent> list) {
                this.list = list;
            }

            public IEnumerator GetEnumerator() {
                return list.GetEnumerator();
            }

            public int Count {
                get { return list.Count; }
            }

            public void Clear() {
                list.Clear();
            }

            /// <summary>
            /// Returns the internal list itself, so GetAllDashboardEvents shares it with callers.
            /// </summary>
            public List<DashboardEvent> ToList() {
                return list;
            }
        }
        #endregion

    }
}
