/*
 * Keeps a per-player JSON document in step with a remote service. Game events write fields into a
 * local copy of that document and into a queue of pending changes. A debounced callback then adds
 * references, currencies, FTUE progress, play counts and platforms, and sends the queue through
 * the provider. The manager starts only once the user manager, and the Facebook manager when the
 * module needs it, arrive over the event bus. Each reply is checked, compared with the previous
 * document to detect a new identity, may push stored values into the device, and is backed up to
 * player prefs.
 */
using Jalbelio.Analytics;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.FacebookChannel;
using static Jalbelio.Events.StickyChannel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalbelio.Framework.FTUE;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Timers;
using UnityEngine;
using SimpleJSON;
using DRADAFEN;
using AlraVex;

namespace Jalbelio.CIL
{
    /// <summary>
    /// Init is virtual and runs from this constructor, so an override of Init in a subclass runs
    /// before that subclass's own constructor body has assigned anything.
    /// </summary>
    public class CILManager : BelriLin
    {
        /// <summary>
        /// Keys of fields inside the document's project fields. CIL_GAMES_PLAYED is stored inside
        /// the CIL_CUSTOM_DATE object, not at the top level.
        /// </summary>
        protected const string CIL_REFERENCES = "references";
        protected const string CIL_CURRENCIES = "currency";
        protected const string CIL_FTUE = "ftue";
        protected const string CIL_CUSTOM_DATE = "custom_data";
        protected const string CIL_GAMES_PLAYED = "num_played_games";
        protected const string CIL_PLATFORMS = "platforms";

        /// <summary>
        /// Key for stored backup document
        /// </summary>
        protected const string CIL_BACKUP_KEY = "cil_backup";

        /// <summary>
        /// Key for stored last references devices
        /// </summary>
        protected const string CIL_DEVICE_REFERENCES = "cil_refs";

        /// <summary>
        /// Sent with every update request. It holds the device id and client version set in
        /// InitQueryParams, plus "btoken" while a Facebook user is logged in; login adds that
        /// entry, and logout or a failed login removes it.
        /// </summary>
        protected Dictionary<string, string> queryParams;

        /// <summary>
        /// Key for requests that are queued between the time that we receive a response and finish saving it on the device
        /// Ex: IAP sold event will trigger a sync request too fast and we will loose values
        /// </summary>
        protected DebounceCallback sendUpdateThrottled;

        /// <summary>
        /// Both managers are filled only by provider events in InitManagers, and StartCilIfCan
        /// waits until the required ones are present.
        /// </summary>
        protected UserManager userManager;
        protected FacebookManager fbManager;

        protected Thread dataThread;
        /// <summary>
        /// Replaced on each StartIdleTimer call and set to null by StopIdleTimer, so at most one
        /// idle timer is live at a time.
        /// </summary>
        protected SmarterTimer idleSyncCountdown;
        protected CILMHModule module;
        /// <summary>
        /// Set when a debounced send runs while no document is held yet. While it is set, the next
        /// accepted server document may overwrite local currencies, FTUE data and play counts in
        /// OverrideDeviceFlags. Both response handlers clear it.
        /// </summary>
        protected bool isFreshInstallThisSession = false;
        /// <summary>
        /// Debounces writes of the whole serialized document to player prefs, so a burst of field
        /// updates within its 0.2 s wait can end in a single write.
        /// </summary>
        protected ThrottleCallback saveCurrentDocumentThrottled;
        protected ICILProvider cilProvider;

        /// <summary>
        /// currentDocument is the latest accepted document. previousDocument is a deep copy of the
        /// last accepted response and is used to spot a changed cil id. previousIdentity keeps the
        /// document that was current before an identity switch, so its payer flags and business
        /// token can be carried over.
        /// </summary>
        public CILDocument currentDocument { get; protected set; }
        public CILDocument previousDocument { get; protected set; }
        public CILDocument previousIdentity { get; protected set; }

        /// <summary>
        /// True from the moment a request is issued until the success handler, the failure handler
        /// or the provider's completion callback resets it. While it is true,
        /// UpdateCILDocumentToServer does nothing, and changes wait in updateProjectParams.
        /// </summary>
        public bool syncInProgress { get; protected set; }

        /// <summary>
        /// If this is false some situation disabled the CIL
        /// Maybe device banned etc..
        /// </summary>
        public bool isActive { get; protected set; }

        /// <summary>
        /// CIL might be delayed from starting up because GDPR not accepted yet.
        /// In that case, we can still receive requests but we don't have the go ahead to send anything. 
        /// We just hold the requests until CIL can begin. Once started if this flag is true we trigger those waiting requests.
        /// </summary>
        public bool canSendData { get; protected set; }
        /// <summary>
        /// While true, debounced sends, document uploads and custom-data edits are all skipped.
        /// </summary>
        protected bool identityChangeInProgress;
        /// <summary>
        /// Guards GetLatestDataFromCILServer so that only one empty request runs at a time. It is
        /// independent of syncInProgress.
        /// </summary>
        protected bool blankRequestRunning;
        protected CILManagerDataPush dataPushManager;

        protected string sdk_client_ver = "1.0";

        /// <summary>
        /// Queue of fields changed since the last send, keyed by field name; a later write to the
        /// same key replaces the earlier one. It goes to the provider by ref, and a non-empty queue
        /// is what HasSyncInWaitingQueue treats as a pending sync.
        /// </summary>
        protected JSONNode updateProjectParams = JSON.Parse("{}");

        /// <summary>
        /// Marker values for date fields. The queue keeps the marker text unchanged, while
        /// UpdateGameField replaces both markers in the local copy with the same server Unix
        /// timestamp.
        /// </summary>
        protected string dateAndTimePlaceholder = "##datetime##";
        protected string dateRoundedPlaceholder = "##date##";

        /// <summary>
        /// Passed unchanged to the provider on every request, both normal syncs and blank ones.
        /// </summary>
        public bool useThreads = true;

        public CILManager()
        {
            Init();
        }

        /// <summary>
        /// isActive stays false until AddListeners finishes, and canSendData starts true. When the
        /// module is missing or disabled, Init returns before creating the provider, the callbacks
        /// or the listeners, so the manager stays inert.
        /// </summary>
        protected virtual void Init()
        {
            isActive = false;
            canSendData = true;
            module = GetMHModule<CILMHModule>();

            if (module == null || !module.enabled.AsBool)
                return;

            cilProvider = new CILProvider();
            dataPushManager = new CILManagerDataPush();

            // Both debounce callbacks are created before InitManagers. A provider event may start
            // the manager, and AddListeners then calls UpdateGameField, which triggers
            // sendUpdateThrottled.
            InitSaveDocumentCallback();
            InitSendUpdateCallback();
            InitQueryParams();
            InitManagers();
        }

        protected void InitQueryParams()
        {
            // The capacity of 2 matches the two entries set here; "btoken" is added later on
            // login.
            queryParams = new Dictionary<string, string>(2);
            queryParams["device_id"] = DeviceUtils.GetDeviceID();
            queryParams["skd_client"] = sdk_client_ver;
        }

        protected void InitManagers()
        {
            // Each provider event stores its instance and retries startup. The Facebook event
            // retries only when the module uses Facebook, because otherwise that instance is not
            // needed.
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (ProviderRequestAsync<UserManager> ev) =>
            {
                userManager = ev.instance;
                StartCilIfCan();
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<FacebookManager>>(this, (ProviderRequestAsync<FacebookManager> ev) =>
            {
                fbManager = ev.instance;

                if (module.facebook_connection.AsBool)
                    StartCilIfCan();
            });
        }

        protected void InitSaveDocumentCallback()
        {
            // Serializes the whole current document on each flush. When no document is held yet,
            // it writes nothing.
            saveCurrentDocumentThrottled = new DebounceCallback(() =>
            {
                if (currentDocument == null)
                    return;

                MHPlayerPrefs.SetPref(CIL_BACKUP_KEY, currentDocument.ToString());
            }, "SaveCurrentDocumentAsBackup");
            saveCurrentDocumentThrottled.throttleTime = 0.2f;
        }

        protected virtual void InitSendUpdateCallback()
        {
            // The wait goes to the constructor: the timer takes its length when it is made.
            sendUpdateThrottled = new DebounceCallback(() =>
            {
                // The checks run in order: identity change first, then send permission. Either one
                // drops this round without touching the queue.
                if (identityChangeInProgress)
                {
                    Log("Ignored sendUpdateThrottled because identity change in progress.");
                    return;
                }

                if (!canSendData)
                {
                    Log("sendUpdateThrottled skipped because CIL cannot send data!");
                    return;
                }

                try
                {
                    // When a document is held, fields that come from other systems are refreshed
                    // into the queue before sending. Without a document, the session is marked as
                    // a fresh install, so the first server reply may restore device data.
                    if (currentDocument != null)
                    {
                        UpdateReferencesToServer();
                        UpdateAllCurrenciesToServer();
                        UpdateFtueDataToServer();
                        UpdateGamesPlayed();
                        UpdatePlatformsPlayed();
                    }
                    else
                    {
                        isFreshInstallThisSession = true;
                    }
                }
                catch (Exception ex)
                {
                    // An exception in any step above is logged here, for example the
                    // unknown-platform error from UpdatePlatformsPlayed or a failure in the
                    // currency step. The later steps in the try block are skipped, but the upload
                    // below still runs.
                    Debug.LogException(ex);
                }

                // Runs even when no document is held, so an empty or partial queue still reaches
                // the server and brings back the first document.
                UpdateCILDocumentToServer();
            }, module.wait_after_update_sec.AsFloat, "MHAnalyticsTrackerQueue");
        }

        /// <summary>
        /// Both values go into every request. The game id is also passed to each CILDocument
        /// constructor, so overriding either hook changes them everywhere together.
        /// </summary>
        public virtual int GetApiVersion() { return 1; }

        public virtual string GetGameIDCIL() { return GameUtils.GetGameID(); }

        /// <summary>
        /// FacebookManager is instantiated on FBIntegrationManagerPrefab. If that prefab is not added to any level
        /// that instance will never exists and CIL will never start.
        /// </summary>
        /// <returns>If the project allows CIL to use FB and if that instance exists</returns>
        protected bool HasFacebookAndEnabled()
        {
            // Returns true when Facebook is not required. When it is required, it returns true
            // only once fbManager has been delivered.
            return !module.facebook_connection.AsBool || fbManager != null;
        }

        /// <summary>
        /// Needs both managers, so whichever provider event arrives second does the start. A backup
        /// is restored before the listeners are added, so the login-field writes that AddListeners
        /// may do already have a document to update.
        /// </summary>
        protected virtual void StartCilIfCan()
        {
            if (!HasFacebookAndEnabled() || userManager == null)
                return;

            if (MHPlayerPrefs.HasKey(CIL_BACKUP_KEY))
                RestoreDocumentFromBackup();

            AddListeners();
            EventBus.Instance.Publish(new ProviderRequestAsync<CILManager>(this));

            Log("is live and kicking!!");
        }

        /// <summary>
        /// A device-only session refreshes the login fields at once. A connected session waits for
        /// LoginUserData, which stores the token first and then does the same refresh.
        /// </summary>
        protected virtual void AtSessionStart(SessionStart ev)
        {
            if (!ev.connected)
            {
                Log("Start Session with DEVICE ID - not logged to FB");
                UpdateLocalData();
            }
            else
            {
                Log("Start Session - wait for LoginUserData - login FB");
            }
        }

        public bool HasData()
        {
            // Requires isActive, so after StopAndDisable this reports no data even though a
            // document is still held.
            return isActive && currentDocument != null && currentDocument.success;
        }

        protected virtual void StartIdleTimer()
        {
            // Stops any running timer first, so a restart never leaves two timers feeding the same
            // handler.
            StopIdleTimer();

            Log("Start Idle Timer - wait for " + module.idle_minutes_auto_sync.AsString + " minutes");

            idleSyncCountdown = new SmarterTimer("CILManager", 60);
            idleSyncCountdown.startValueSeconds = 0;
            // The end value is in seconds. For example, an idle_minutes_auto_sync of 5 gives 300
            // seconds counted from 0.
            idleSyncCountdown.endValueSeconds = module.idle_minutes_auto_sync.AsInt * 60;

            idleSyncCountdown.StatusChanged.AddListener(status =>
            {
                try
                {
                    // Only the Finished status acts. A trigger with an empty queue produces a sync
                    // with no changed fields, which just brings back the latest document.
                    if (idleSyncCountdown.CurrentStatus == SmarterCountdown.Status.Finished)
                    {
                        if (isActive && !syncInProgress && !HasSyncInWaitingQueue() && !identityChangeInProgress)
                        {
                            Log("IDLE timer finished - trigger an empty sync");
                            sendUpdateThrottled.Trigger();
                        }
                        else
                        {
                            Log("IDLE timer finished - but didn't do anything (cil busy)");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            });

            idleSyncCountdown.StartCount();
        }

        protected void StopIdleTimer()
        {
            if (idleSyncCountdown != null)
            {
                // Listeners are removed before stopping, so nothing the old timer raises while it
                // stops can reach these handlers.
                idleSyncCountdown.StatusChanged.RemoveAllListeners();
                idleSyncCountdown.StepChanged.RemoveAllListeners();
                idleSyncCountdown.StopCount();
                idleSyncCountdown = null;
            }
        }

        public virtual PayingStatus GetPayingStatus(bool onlyLocal = false)
        {
            // Without usable data, this returns nonPayer. Dolphin is checked first, so a document
            // flagged both dolphin and payer reports dolphin; onlyLocal is passed through to the
            // document's checks.
            if (!HasData())
                return PayingStatus.nonPayer;

            if (currentDocument.IsDolphin(onlyLocal))
                return PayingStatus.dolphin;
            else if (currentDocument.IsPayer(onlyLocal))
                return PayingStatus.regular;

            return PayingStatus.nonPayer;
        }

        protected void UpdateGameField(string key, string value, bool triggerSendUpdate = true)
        {
            // The queue receives the raw value, markers included. For example, "##date##" is
            // queued as is, while the local field gets the timestamp derived from
            // currentDocument.currentServerUnixTime.
            updateProjectParams[key] = value;

            if (currentDocument != null)
            {
                value = value.Replace(dateAndTimePlaceholder, DateTimeUtil.GetUnixTimestamp(currentDocument.currentServerUnixTime).ToString());
                value = value.Replace(dateRoundedPlaceholder, DateTimeUtil.GetUnixTimestamp(currentDocument.currentServerUnixTime).ToString());
                currentDocument.UpdateLocalField(key, value);
                SaveCurrentDocumentAsBackup();
            }

            // Passing false only queues the value, so a caller can batch several writes and rely
            // on a later trigger to send them.
            if (triggerSendUpdate)
                sendUpdateThrottled.Trigger();
        }

        protected void UpdateCustomDataGameField(string key, JSONNode jsonNode,  bool triggerSendUpdate = true)
        {
            if (identityChangeInProgress)
            {
                Log("Ignored UpdateCustomDataGameField jsonClass because identity change in progress.");
                return;
            }

            // With no current document, the value is dropped rather than queued. The document's
            // own custom-data object is changed in place and queued as a whole, so every custom
            // key travels with each change.
            if (currentDocument != null)
            {
                string customKey = CIL_CUSTOM_DATE;
                JSONNode customDataObject;
                //Check if current document exists and we aren't losing reference on current data 
                if (currentDocument.projectFields[customKey] == null)
                    customDataObject = JSON.Parse("{}");
                else
                    customDataObject = currentDocument.projectFields[customKey];

                customDataObject.Add(key, jsonNode);
                UpdateGameArray(customKey, customDataObject, triggerSendUpdate);
            }
        }

        protected void UpdateGameArray(string key, JSONNode value, bool triggerSendUpdate=true)
        {
            try
            {
                // Any failure while queueing or updating the local copy is logged and swallowed,
                // so event handlers calling this never throw.
                updateProjectParams.AsObject.Add(key, value);

                if (currentDocument != null)
                {
                    currentDocument.UpdateLocalField(key, value);

                    SaveCurrentDocumentAsBackup();
                }

                if (triggerSendUpdate)
                    sendUpdateThrottled.Trigger();
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected virtual void AddListeners()
        {
            // With Facebook, the login fields are written on session and login events. Without it,
            // they are written once here, when the manager goes live.
            if (module.facebook_connection.AsBool)
            {
                EventBus.Instance.AddListener<LoginUserData>(this, AtLoginUserData);
                EventBus.Instance.AddListener<Logout>(this, AtFacebookLogout);
                EventBus.Instance.AddListener<LoginFailed>(this, AtLoginFailed);
                EventBus.Instance.AddListener<SessionStart>(this, AtSessionStart);
            }
            else
            {
                UpdateGameField("last_login", dateRoundedPlaceholder);
                UpdateGameField("last_login_time", dateAndTimePlaceholder);
            }

            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyWasConverted<Currency.Diamonds, Currency.Magic>>(this, AtCurrencyWasUpdated);
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtCurrencyWasUpdated);
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Diamonds>>(this, AtCurrencyWasUpdated);
            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank>>(this, AtCurrencyWasUpdated);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdate);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.AiLevelPropertyUpdate>(this, AtAiLevelUpdate);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.TowerServerDataUpdated>(this, AtTowerDataUpdated);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.PiggyBankServerDataUpdated>(this, AtPiggyBankDataUpdated);
            EventBus.Instance.AddListener<CilEventChannel.CustomDataUpdated>(this, AtCustomDataUpdated);

            EventBus.Instance.AddListener<FtueChannel.FtueStepUpdated>(this, AtFTUEStepUpdated);

            //We use this to trigger a sync when the last update we made is not enough to push. One example is piggybank opening -> purchase -> trigger a reward
            //You get a call to send update from piggybank opening and also from purchase flow, two different sources can't stack it up, this event handles it
            EventBus.Instance.AddListener<CilEventChannel.SyncCILNow>(this, (CilEventChannel.SyncCILNow e) =>
            {
                sendUpdateThrottled.Trigger();
            });

            isActive = true;
        }

        public void StopAndDisable()
        {
            Log("SHUT DOWN!");

            // Removes every bus listener owned by this instance, including the provider listeners
            // added later by the update helpers. The idle timer is stopped but kept.
            EventBus.Instance.RemoveAllListeners(this);

            if (idleSyncCountdown != null)
                idleSyncCountdown.StopCount();

            isActive = false;
        }

        protected virtual void AtLoginUserData(LoginUserData e)
        {
            try
            {
                // The token is stored before the refresh, so the request that follows carries the
                // logged-in identity.
                queryParams["btoken"] = e.user.TokenForBusiness;
                Log("Logged with FB, change Identity");
                UpdateLocalData();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected virtual void AtLoginFailed(LoginFailed e)
        {
            try
            {
                Log("Logged failed FB, change Identity");

                // A guest document is left alone. Otherwise the token is removed and the login
                // data refreshed, so the next request goes out without a business token.
                if(currentDocument == null || !currentDocument.IsGuest())
                {
                    queryParams.Remove("btoken");
                    UpdateLocalData();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);

            }
        }

        protected virtual void AtFacebookLogout(Logout e)
        {
            try
            {
                queryParams.Remove("btoken");
                Log("Logout FB, change Identity");
                UpdateLocalData();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void AtCustomDataUpdated(CilEventChannel.CustomDataUpdated e)
        {
            // A null value is logged as an error and ignored, so nothing is queued.
            if (e.value != null) UpdateCustomDataGameField(e.key, e.value, e.triggerSendUpdate);
            else Logger.Error("Ignoring CustomDataUpdated because value is null!");
        }

        /// <summary>
        /// The counterpart of UpdateCustomDataGameField: it removes the key from the document's
        /// custom-data object and queues the whole object. Without a document, nothing happens.
        /// </summary>
        protected void AtRemoveCustomData(CilEventChannel.RemoveCustomData e)
        {
            if (identityChangeInProgress)
            {
                Log("Ignored UpdateCustomDataGameField value because identity change in progress.");
                return;
            }

            if (currentDocument != null)
            {
                string customKey = CIL_CUSTOM_DATE;
                JSONNode customDataObject;
                //Check if current document exists and we aren't losing reference on current data 
                if (currentDocument.projectFields[customKey] == null)
                    customDataObject = JSON.Parse("{}");
                else
                    customDataObject = currentDocument.projectFields[customKey];

                customDataObject.Remove(e.key);
                UpdateGameArray(customKey, customDataObject, e.triggerSendUpdate);
            }
        }

        protected void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            try
            {
                // Only store packages count. Both the success and notValid results stamp
                // last_purchase with the server date and time and trigger a send.
                if (e.package.IsStorePackage())
                {
                    if( e.result == PurchaseResult.success || e.result == PurchaseResult.notValid)
                    {
                        UpdateGameField("last_purchase", dateAndTimePlaceholder);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void AtCurrencyWasUpdated(CurrenciesChannel.CurrencyWasConverted<Currency.Diamonds, Currency.Magic> e)
        {
            TriggerSendAtCurrencyChange();
        }

        /// <summary>
        /// Updates whose source is CIL come from OverrideDeviceFlags restoring server values, so
        /// skipping them keeps those values from being sent straight back.
        /// </summary>
        private void AtCurrencyWasUpdated(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e)
        {
            if(e.source!=CurrencyUpdateSource.CIL)
                TriggerSendAtCurrencyChange();
        }

        private void AtCurrencyWasUpdated(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Diamonds> e)
        {
            if (e.source != CurrencyUpdateSource.CIL)
                TriggerSendAtCurrencyChange();
        }

        private void AtCurrencyWasUpdated(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.PiggyBank> e )
        {
            if(e.source!= CurrencyUpdateSource.CIL)
                TriggerSendAtCurrencyChange();
        }

        /// <summary>
        /// Nothing is queued here, because the debounced send reads every currency fresh through
        /// UpdateAllCurrenciesToServer.
        /// </summary>
        private void TriggerSendAtCurrencyChange()
        {
            SaveCurrentDocumentAsBackup();
            sendUpdateThrottled.Trigger();
        }

        /// <summary>
        /// With no document, both flags are always written. With one, a flag is written only when
        /// it differs from the document's local flag. For example, a new value of regular on a
        /// document already marked payer and not dolphin writes nothing and sends nothing.
        /// </summary>
        protected virtual void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev)
        {
            try
            {
                if(currentDocument == null)
                {
                    if( ev.newValue == PayingStatus.dolphin)
                    {
                        UpdateGameField("is_dolphin", "1");
                    }
                    else
                    {
                        UpdateGameField("is_dolphin", "0");
                    }

                    // Any status ordered at or above regular counts as a payer here.
                    if (ev.newValue >= PayingStatus.regular)
                    {
                        UpdateGameField("is_payer", "1");
                    }
                    else
                    {
                        UpdateGameField("is_payer", "0");
                    }
                }
                else
                {
                    if (ev.newValue == PayingStatus.dolphin)
                    {
                        if (!currentDocument.IsDolphin(true))
                        {
                            UpdateGameField("is_dolphin", "1");
                        }
                    }
                    else
                    {
                        if (currentDocument.IsDolphin(true))
                        {
                            UpdateGameField("is_dolphin", "0");
                        }
                    }

                    if (ev.newValue >= PayingStatus.regular)
                    {
                        if (!currentDocument.IsPayer(true))
                        {
                            UpdateGameField("is_payer", "1");
                        }
                    }
                    else
                    {
                        if (currentDocument.IsPayer(true))
                        {
                            UpdateGameField("is_payer", "0");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void AtAiLevelUpdate(PlayerPropertiesChannel.AiLevelPropertyUpdate ev)
        {
            Log("new ai_level");
            // ai_level is queued without a send; it goes out with the next triggered sync.
            UpdateGameField("ai_level", ev.aiLevel.ToString(), false);
        }

        protected void AtTowerDataUpdated(PlayerPropertiesChannel.TowerServerDataUpdated ev)
        {
            if (ev.data == null)
                return;

            // Tower data is queued without a send, while piggy bank data below triggers one. A
            // null payload is ignored in both cases.
            UpdateGameArray(ev.documentKey, ev.data, false);
        }

        protected void AtPiggyBankDataUpdated(PlayerPropertiesChannel.PiggyBankServerDataUpdated ev)
        {
            if (ev.data == null)
                return;

            UpdateGameArray(ev.documentKey, ev.data);
        }

        protected void AtFTUEStepUpdated(FtueChannel.FtueStepUpdated e)
        {
            // Steps applied from an overwrite come from CIL data, so they do not trigger a send.
            // Other steps trigger one, and that send rebuilds FTUE state through
            // UpdateFtueDataToServer.
            if (!e.isFromOverwrite)
            {
                sendUpdateThrottled.Trigger();
            }
        }

        /// <summary>
        /// Runs only for a document marked as a new user. Device state or the previous identity can
        /// raise is_dolphin and is_payer to "1" but never writes "0", and ai_level always comes
        /// from the local player. Each part has its own try block, so one failure does not stop the
        /// rest.
        /// </summary>
        protected virtual void UpdateAllKnownParams()
        {
            try
            {
                if (userManager.GetLocalDataPayingStatus() == PayingStatus.dolphin)
                {
                    Log("overwrite server data (local cil) with local device (is_dolphin true)");
                    UpdateGameField("is_dolphin", "1");
                }
                else if (previousIdentity != null && previousIdentity.IsDolphin(false))
                {
                    Log("overwrite server data (local cil) with previous identity (is_dolphin true)");
                    UpdateGameField("is_dolphin", "1");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            try
            {
                if (userManager.GetLocalDataPayingStatus() == PayingStatus.regular || userManager.GetLocalDataPayingStatus() == PayingStatus.dolphin)
                {
                    Log("overwrite server data (local cil) with local device (is_payer true)");
                    UpdateGameField("is_payer", "1");
                }
                else if (previousIdentity != null)
                {
                    if (previousIdentity.IsPayer(false) || previousIdentity.IsDolphin(false))
                    {
                        Log("overwrite server data (local cil) with previous identity (is_payer true)");
                        UpdateGameField("is_payer", "1");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            try
            {
                UpdateGameField("ai_level", userManager.userPlayer.GetLevel(false).ToString());
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void UpdateReferencesToServer()
        {
            try
            {
                // Merges the server references first, then the device references, with duplicates
                // removed and order kept. For example, server [a, b] and device [b, c] give [a, b,
                // c]. Index -1 appends to a SimpleJSON array.
                List<string> allReferences = new List<string>();
                JSONArray serverReferencesArray = new JSONArray();

                if (currentDocument != null && currentDocument.projectFields["references"] != null && currentDocument.projectFields["references"].Count > 0)
                {
                    foreach (JSONNode item in currentDocument.projectFields["references"].Childs)
                    {
                        if (allReferences.Contains(item.Value))
                            continue;

                        serverReferencesArray[-1] = item.Value;
                        allReferences.Add(item.Value);
                    }
                }

                foreach (string deviceReference in MHAnalyticsHelper.GetDeviceUserReferences())
                {
                    if (allReferences.Contains(deviceReference))
                        continue;

                    serverReferencesArray[-1] = deviceReference;
                    allReferences.Add(deviceReference);
                }

                // Queued without a send, because this runs inside the debounced send just before
                // the upload.
                UpdateGameArray("references", serverReferencesArray, false);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected void UpdateAllCurrenciesToServer()
        {
            // Publishes one request per currency name; each reply appends an entry and re-queues
            // the whole shared array. With three currencies answered at once, the queue holds 1,
            // then 2, then 3 entries, and the last write wins. A currency whose callback never
            // runs is left out.
            JSONArray currencies = new JSONArray();

            foreach (CurrencyName name in Enum.GetValues(typeof(CurrencyName)))
            {
                EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrencyByName(name, (quantity, lastUpdateTimestamp) =>
                {
                    JSONClass currencyData = new JSONClass();
                    // Entries use short keys: the lower-cased name, the quantity and the last
                    // update timestamp. OverrideDeviceFlags reads the same keys back.
                    currencyData.Add("n", new JSONData(name.ToString().ToLower()));
                    currencyData.Add("q", new JSONData(quantity));
                    currencyData.Add("t", new JSONData(lastUpdateTimestamp));
                    currencies[-1] = currencyData;
                    UpdateGameArray(CIL_CURRENCIES, currencies, false);
                }));
            }
        }

        protected void UpdateFtueDataToServer()
        {
            // Storage is used only if the listener has delivered an instance by the time of the
            // null check below. Otherwise the method returns without touching the queue.
            IFtueStorage ftueStorage = null;
            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ProviderRequestAsync<IFtueStorage> e) =>
            {
                ftueStorage = e.instance;
            });

            if (ftueStorage == null)
                return;

            string cilKey = CIL_FTUE;
            JSONArray ftues = new JSONArray();
            Dictionary<string, int> maxSteps = ftueStorage.GetMaxSteps();

            // Builds one entry per key returned by GetMaxSteps, holding the current step and
            // whether that FTUE is finished.
            foreach (var ftue in maxSteps.Keys)
            {
                JSONClass data = new JSONClass();
                data.Add("ftue_progress_key", new JSONData(ftue));
                data.Add("current_ftue_step", new JSONData(ftueStorage.GetStepFor(ftue)));
                data.Add("ftue_completed", new JSONData(ftueStorage.HasFinished(ftue)));
                ftues.Add(data);
            }

            UpdateGameArray(cilKey, ftues, false);
        }

        protected void UpdateGamesPlayed()
        {
            // The counts are queued when the StatsManager provider listener runs, not at this
            // call. UpdateCustomDataGameField drops them while no document is held.
            EventBus.Instance.AddListener<ProviderRequestAsync<StatsManager>>(this, (ProviderRequestAsync<StatsManager> e) =>
            {
                int gamesPlayed = e.instance.GetNumPlayedGames();
                int tournamentsPlayed = e.instance.GetTournamentsPlayed();
                int tournamentWins = e.instance.GetTournamentWins();

                UpdateCustomDataGameField(CIL_GAMES_PLAYED, new JSONData(gamesPlayed), false);
                UpdateCustomDataGameField("num_played_tournaments", new JSONData(tournamentsPlayed), false);
                UpdateCustomDataGameField("num_won_tournaments", new JSONData(tournamentWins), false);
            });
        }

        protected void UpdateLocalData()
        {
            // Pending changes are forced out first, and then the queue is replaced with an empty
            // object. The backup is deleted so a restart cannot restore the document of the old
            // identity, and the login fields are written again, which triggers a send.
            if (updateProjectParams.Count > 0)
            {
                sendUpdateThrottled.ForceFinish();
                updateProjectParams = JSON.Parse("{}");
            }

            DeleteBackupDocument();
            UpdateGameField("last_login", dateRoundedPlaceholder);
            UpdateGameField("last_login_time", dateAndTimePlaceholder);
        }

        protected bool HasSyncInWaitingQueue()
        {
            // Any queued field counts as a pending sync; the idle timer and both response handlers
            // rely on this.
            return updateProjectParams != null && updateProjectParams.Count > 0;
        }

        protected void UpdateCILDocumentToServer()
        {
            // The module is checked again at send time; if it is disabled, the whole manager shuts
            // down.
            if (module == null || !module.enabled.AsBool)
            {
                StopAndDisable();
                return;
            }

            if (syncInProgress)
            {
                Log("Ignored UpdateDocument because one is already in progress.");
                return;
            }

            if (identityChangeInProgress)
            {
                Log("Ignored UpdateDocument because identity change in progress.");
                return;
            }
                
            // The flag is set before the call, and the idle timer is stopped so it cannot fire
            // during the request. The final lambda clears the flag as well as the two handlers.
            syncInProgress = true;
            StopIdleTimer();

            cilProvider.UpdateDocumentToServer(GetApiVersion(), GetGameIDCIL(), ref updateProjectParams, queryParams, UpdateDocumentToServerSuccessResponse, UpdateDocumentToServerFailedResponse, useThreads, ()=> { syncInProgress = false; });
        }

        protected virtual void UpdateDocumentToServerSuccessResponse(JSONNode resultSuccess, bool expectingNewIdentity)
        {
            // The reply is processed before the fresh-install flag is cleared, because
            // OverrideDeviceFlags reads that flag to decide whether to restore currencies, FTUE
            // data and stats.
            SyncResultSuccess(resultSuccess);
            isFreshInstallThisSession = false;

            // When present, the server's "now" value is published as the server timestamp.
            if(resultSuccess!=null && resultSuccess["data"]!=null && resultSuccess["data"]["now"]!=null)
            {
                int now = resultSuccess["data"]["now"].AsInt;
                EventBus.Instance.Publish(new PersistentConnectionChannel.ReceivedServerTimeStamp(now));
            }
        }

        protected virtual void UpdateDocumentToServerFailedResponse(JSONNode resultFailed, JSONNode projectParamsCopy, bool expectingNewIdentity)
        {
            SyncResultFailed(resultFailed, projectParamsCopy, expectingNewIdentity);
            isFreshInstallThisSession = false;
        }

        public virtual void SyncResultSuccess(JSONNode result)
        {
            syncInProgress = false;

            // Fields queued while the request was in flight make this reply stale. It is
            // discarded, and the queued fields are forced out, so the document comes from the next
            // reply.
            if (HasSyncInWaitingQueue())
            {
                Log("Ignoring response document - because another sync is in queue - will be made soon , current values : " + updateProjectParams.ToString());
                EventBus.Instance.Publish(new CilEventChannel.SyncFinished(false, this));
                sendUpdateThrottled.ForceFinish();
                return;
            }

            StartIdleTimer();

            bool forcePreviousIdentityFirstRun = false;

            // check if I am the first time using
            if (currentDocument == null)
            {
                forcePreviousIdentityFirstRun = true;
            }

            //Note that as soon as we parse the document we will have a new current user
            currentDocument = new CILDocument(result, GetGameIDCIL());

            // A rejected reply brings back the previous document, publishes a failed sync and
            // update events for it, and copies it again as previousDocument. If the rejection came
            // from an identity check, CheckResponseSanity has already disabled the manager.
            if (!CheckResponseSanity(true, true))
            {
                currentDocument = previousDocument;
                EventBus.Instance.Publish(new CilEventChannel.SyncFinished(false, this));
                EventBus.Instance.Publish(new CilEventChannel.DocumentUpdate(this, currentDocument, false));
                EventBus.Instance.Publish(new CilEventChannel.AfterDocumentUpdate(this, currentDocument, false));
                if (currentDocument != null)
                    previousDocument = new CILDocument(JSONHelper.DeepCopy(currentDocument.GetServerResponse()), GetGameIDCIL());
                return;
            }

            bool switchIdentity = false;

            // Worked cases: on the first reply with no backup, currentDocument was null, so the
            // flag is true and previousDocument is null, and there is no switch. On a reply whose
            // cilID differs from previousDocument's, the old document moves to previousIdentity,
            // previousDocument becomes null and NewIdentity is published.
            if ((!forcePreviousIdentityFirstRun && previousDocument == null) ||
                ((previousDocument != null && currentDocument.cilID != previousDocument.cilID)))
            {
                previousIdentity = previousDocument;
                previousDocument = null;

                Log("NEW CIL ID - new guy in town - alert all systems...");
                EventBus.Instance.Publish(new CilEventChannel.NewIdentity(this, currentDocument));
                switchIdentity = true;
            }

            // A new user gets local values pushed up into the document. An existing user gets
            // server values pulled down into the device. Register is told whether projectCount is
            // 1.
            if (currentDocument.isNewUser)
            {
                Log("This document is new - first time in CIL");
                UpdateAllKnownParams();
                EventBus.Instance.Publish(new CilEventChannel.Register(currentDocument.projectCount == 1));
            }
            else
            {
                Log("OverrideDeviceFlags - not a new user");
                OverrideDeviceFlags(currentDocument);
            }

            SaveCurrentDocumentAsBackup();

            if(dataPushManager!=null)
                dataPushManager.CheckServer(currentDocument.cilID);

            EventBus.Instance.Publish(new CilEventChannel.SyncFinished(true, this));

            EventBus.Instance.Publish(new CilEventChannel.DocumentUpdate(this, currentDocument, true));
            EventBus.Instance.Publish(new CilEventChannel.AfterDocumentUpdate(this, currentDocument, false));

            // Stored as a deep copy, so local field updates made later on currentDocument do not
            // change the baseline used for the next cil id comparison.
            if (!switchIdentity)
            {
                previousDocument = new CILDocument(JSONHelper.DeepCopy(currentDocument.GetServerResponse()), GetGameIDCIL());
            }
        }

        protected virtual void SyncResultFailed(JSONNode result, JSONNode projectParamsCopy, bool expectingNewIdentity = false)
        {
            syncInProgress = false;

            if (result != null)
            {
                Log("RESPONSE FAILED: " + result.ToString());
            }
            else
            {
                Log("RESPONSE FAILED");
            }

            // The failed fields go back into the queue before the queue check. For example, a
            // failed send of {ai_level} re-adds it, the queue is non-empty, and ForceFinish sends
            // again. Once DidNotExceedMaxRetries returns false, the fields stay queued and the
            // idle timer takes over.
            ReAddFailedParameters(projectParamsCopy);

            if (cilProvider.DidNotExceedMaxRetries())
            {
                if (HasSyncInWaitingQueue())
                {
                    Log("Ignoring failed response - because another sync is in queue - will be made soon");
                    EventBus.Instance.Publish(new CilEventChannel.SyncFinished(false, this));
                    sendUpdateThrottled.ForceFinish();
                    return;
                }

                StartIdleTimer();
            }
            else
            {
                Log("Over max number of retries. Starting idle timer");
                StartIdleTimer();
            }

            // Clearing previousDocument lets the next accepted reply be treated as a new identity
            // by the comparison in SyncResultSuccess, as long as a current document is held.
            if (expectingNewIdentity)
            {
                previousDocument = null;
            }

            // With no document at all, the backup is the only fallback source for this session.
            if (currentDocument == null)
            {
                if (MHPlayerPrefs.HasKey(CIL_BACKUP_KEY))
                {
                    RestoreDocumentFromBackup();
                }
                else
                {
                    Log("OOps - no cil response, and no previous document found on device");
                }
            }

            EventBus.Instance.Publish(new CilEventChannel.SyncFinished(false, this));
        }

        protected void ReAddFailedParameters(JSONNode sentDataCopy)
        {
            // Only keys not already queued again are restored, so newer values win. For example,
            // if ai_level "3" failed while ai_level "4" was queued during the request, "4" is
            // kept.
            if (sentDataCopy == null || sentDataCopy.Count == 0)
                return;

            JSONClass copyJsonClass = sentDataCopy.AsObject;

            if (copyJsonClass == null)
                return;

            foreach (var item in copyJsonClass)
            {
                //if some variant is already created on "queue" (updateProjectParams) to be sent, we ignore the (older) copy
                if (updateProjectParams[item.Key] == null)
                    UpdateGameArray(item.Key, item.Value, false);
            }

            Log("CIL sync failed , re-added params : " + updateProjectParams.ToString());
        }

        public virtual bool CheckResponseSanity(bool fromServer = true, bool checkFbLogin = true)
        {
            try
            {
                // The checks run in order. Identity failures in a server reply disable the whole
                // manager, a missing fbManager returns false without disabling it, and any
                // exception also returns false. A backup restore passes false for both flags, so a
                // Facebook document can come back before login.
                if (!currentDocument.success)
                {
                    Debug.LogError("Malformed json - CIL");

                    if (fromServer)
                    {
                        Debug.LogError("Json from server - disabling CIL");
                        StopAndDisable();
                    }

                    return false;
                }

                // A guest document must list this device's id.
                if (currentDocument.IsGuest() && !currentDocument.ContainsDeviceId(DeviceUtils.GetDeviceID()))
                {
                    Debug.LogError("CIL sent us a guest CIL document but with different device ID");

                    if (fromServer)
                    {
                        Debug.LogError("Document from server - disabling CIL");
                        StopAndDisable();
                    }

                    return false;
                }

                if (module.facebook_connection.AsBool && fbManager == null)
                {
                    Debug.LogError("CIL cannot CheckResponseSanity because no fbManager - facebook_connection");
                    return false;
                }

                if (module.multiple_identities_support.AsBool && fbManager == null)
                {
                    Debug.LogError("CIL cannot CheckResponseSanity because no fbManager - multiple_identities_support");
                    return false;
                }

                // A Facebook document is accepted only while the local Facebook user is logged in
                // with data, and only when checkFbLogin is set.
                if (checkFbLogin && !currentDocument.IsGuest() && !fbManager.isLoggedInAndHasData())
                {
                    Debug.LogError("CIL sent us a FB CIL document but the local user is not logged in with FB");

                    if (fromServer)
                    {
                        Debug.LogError("Document from server - disabling CIL");
                        StopAndDisable();
                    }

                    return false;
                }

                // A logged-in user's business token must match the one in the document.
                if (!currentDocument.IsGuest() && fbManager.isLoggedInAndHasData() && fbManager.userData.TokenForBusiness != currentDocument.GetFacebookBusinessToken())
                {
                    Debug.LogError("CIL sent us a FB CIL document with different business token");

                    if (fromServer)
                    {
                        Debug.LogError("Document from server - disabling CIL");
                        StopAndDisable();
                    }

                    return false;
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }

            return true;
        }

        protected virtual void OverrideDeviceFlags(CILDocument fromDocument, bool forceOverride = false)
        {
            try
            {
                // Each block has its own try, so a failure in one does not stop the others. The
                // local AI level is replaced by the document's whenever the two differ.
                if (fromDocument.projectFields["ai_level"] == null)
                {
                    Log("Received document without ai_level!");
                }
                else
                {
                    if (userManager.userPlayer.GetLevel(false) != fromDocument.projectFields["ai_level"].AsInt)
                    {
                        Log("Promote current user ai level - found local default - to " + fromDocument.projectFields["ai_level"].AsInt);
                        userManager.userPlayer.SetLevel(fromDocument.projectFields["ai_level"].AsInt, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            try
            {
				// Only a payer or dolphin status from the document is copied to the user manager,
				// so this never lowers the device's paying status.
				if(GetPayingStatus(true)!=PayingStatus.nonPayer)
				{
					if (userManager.UserPayingStatus != GetPayingStatus(true))
					{
						 
						Log("Change device paying status from CIL to " + GetPayingStatus(true).ToString() );
						userManager.UserPayingStatus = GetPayingStatus(true);
					}
				}
				else
				{
					Log("ignore changing device paying status because has no data (.nonPayer)" );
				}
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            try
            {
                // A non-empty reference list is saved to player prefs as a string array under
                // CIL_DEVICE_REFERENCES.
                if (fromDocument.projectFields["references"] != null && fromDocument.projectFields["references"].AsArray!=null && fromDocument.projectFields["references"].AsArray.Count>0)
                {
                    List<string> cilReferences = new List<string>(fromDocument.projectFields["references"].AsArray.Count);

                    foreach (JSONNode item in fromDocument.projectFields["references"].Childs)
                    {
                        cilReferences.Add(item.Value);
                    }

                    MHPlayerPrefs.SetPref(CIL_DEVICE_REFERENCES, cilReferences.ToArray());
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }

            try
            {
                // Currencies are restored only on a fresh install or a forced override, and only
                // from a non-empty array. Names are matched without regard to case or outer
                // spaces, and the source CIL keeps the currency handlers from sending them back.
                bool isValidCurrency = (isFreshInstallThisSession || forceOverride) && (fromDocument.projectFields[CIL_CURRENCIES] != null && fromDocument.projectFields[CIL_CURRENCIES].AsArray != null && fromDocument.projectFields[CIL_CURRENCIES].AsArray.Count > 0);

                if (isValidCurrency)
                {
                    foreach (JSONNode item in fromDocument.projectFields[CIL_CURRENCIES].Childs)
                    {
                        string key = (string)item["n"];
                        int quantity = item["q"].AsInt;
                        int lastUpdate = item["t"].AsInt;

                        foreach (CurrencyName name in Enum.GetValues(typeof(CurrencyName)))
                        {
                            if (name.ToString().ToLower().Trim() == key.ToLower().Trim())
                            {
                                Log("CIL - restoring currency " + name + " , quantity = " + quantity);
                                EventBus.Instance.Publish(new CurrenciesChannel.SetAvailableCurrencyByName(name, quantity, lastUpdate, CurrencyUpdateSource.CIL));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            if(isFreshInstallThisSession || forceOverride)
            {
                // The FTUE data is captured now and handed to the storage whenever the provider
                // listener runs, with the first argument set to true.
                JSONNode ftueData = fromDocument.projectFields["ftue"];

                EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ProviderRequestAsync<IFtueStorage> e) =>
                {
                    e.instance.OverrideFtueDataWithCILdata(true, ftueData);
                });
            }

            try
            {
                if (isFreshInstallThisSession || forceOverride)
                {
                    StatsManager statsManager = null;

                    // statsManager is filled by this listener; the overrides below use it only if
                    // a custom_data object exists.
                    EventBus.Instance.AddListener<ProviderRequestAsync<StatsManager>>(this, (ProviderRequestAsync<StatsManager> e) =>
                    {
                        statsManager = e.instance;
                    });

                    JSONNode customData = fromDocument.projectFields["custom_data"];

                    if (customData != null)
                    {
                        JSONNode gamesPlayed = customData["num_played_games"];

                        if (gamesPlayed != null)
                        {
                            statsManager.OverrideNumPlayedGames(gamesPlayed.AsInt);
                        }

                        JSONNode tournamentsPlayed = customData["num_played_tournaments"];

                        if (tournamentsPlayed != null)
                        {
                            statsManager.SetTournamentsPlayed(tournamentsPlayed.AsInt, true);
                        }

                        JSONNode tournamentWins = customData["num_won_tournaments"];

                        if (tournamentWins != null)
                        {
                            statsManager.SetTournamentWins(tournamentWins.AsInt, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Cleared so that only the first accepted document of a fresh install overrides device
            // data.
            isFreshInstallThisSession = false;
        }

        protected void SaveCurrentDocumentAsBackup()
        {
            // Null-conditional because the callback is never created when the module is disabled.
            saveCurrentDocumentThrottled?.Trigger();
        }

        protected void RestoreDocumentFromBackup()
        {
            try
            {
                currentDocument = new CILDocument(JSON.Parse(MHPlayerPrefs.GetPref(CIL_BACKUP_KEY, "{}").ToString()).AsObject, GetGameIDCIL());

                // Checked without disabling the manager and without the Facebook login check. A
                // backup that fails is deleted, so it is not tried again on the next start.
                if (!CheckResponseSanity(false, false))
                {
                    Log("Found broken CIL : " + MHPlayerPrefs.GetPref(CIL_BACKUP_KEY, "{}").ToString());
                    currentDocument = null;
                    DeleteBackupDocument();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                currentDocument = null;
                DeleteBackupDocument();
            }

            // A good backup publishes update events flagged false and becomes previousDocument, so
            // the first server reply is compared against the restored cil id.
            if (currentDocument != null && currentDocument.success)
            {
                EventBus.Instance.Publish(new CilEventChannel.DocumentUpdate(this, currentDocument, false));
                EventBus.Instance.Publish(new CilEventChannel.AfterDocumentUpdate(this, currentDocument, false));
                previousDocument = new CILDocument(JSONHelper.DeepCopy(currentDocument.GetServerResponse()), GetGameIDCIL());
            }
        }

        protected void DeleteBackupDocument()
        {
            Log("Remove backup document from device if any");

            MHPlayerPrefs.DeletePref(CIL_BACKUP_KEY);
        }

        protected virtual void GetLatestDataFromCILServer(Action callback, bool showLoadingBlocker = false)
        {
            if (blankRequestRunning)
                return;

            blankRequestRunning = true;
            // Sends an empty payload and leaves the queue untouched. The callback runs before the
            // success processing and only on success; on failure it is never called.
            JSONNode sendData = JSON.Parse("{}");

            cilProvider.UpdateDocumentToServer(GetApiVersion(), GetGameIDCIL(), ref sendData, queryParams,
             (JSONNode resultSuccess, bool expectingNewIdentity) =>
             {
                 if (callback != null)
                     callback();

                 UpdateDocumentToServerSuccessResponse(resultSuccess, expectingNewIdentity);
                 blankRequestRunning = false;
             },
             (JSONNode resultFailed, JSONNode projectParmsCopy, bool expectingNewIdentity) =>
             {
                 UpdateDocumentToServerFailedResponse(resultFailed, projectParmsCopy, expectingNewIdentity);
                 blankRequestRunning = false;
             }, useThreads, null);
        }

        /// <summary>
        /// Queues both login fields without a send; they go out with the next triggered sync.
        /// </summary>
        protected void UpdateLastLoginTimes()
        {
            UpdateGameField("last_login", dateRoundedPlaceholder, false);
            UpdateGameField("last_login_time", dateAndTimePlaceholder, false);
        }

        public string GetBusinessTokenFromDocuments()
        {
            // The token is looked up in the current document, then previousDocument, then
            // previousIdentity, but previousIdentity is consulted only when previousDocument
            // exists. It throws when no token is found or no document is held.
            string businessToken = string.Empty;

            if(currentDocument!=null)
            {
                businessToken = currentDocument.GetFacebookBusinessToken();

                if (string.IsNullOrEmpty(businessToken) && previousDocument!=null)
                {
                    businessToken = previousDocument.GetFacebookBusinessToken();

                    if( string.IsNullOrEmpty(businessToken) && previousIdentity!=null)
                    {
                        businessToken = previousIdentity.GetFacebookBusinessToken();
                    }
                }

                if(string.IsNullOrEmpty(businessToken))
                    throw new UnityException("CIL no FB business token found in any of the documents!");

            }else
            {
                throw new UnityException("CIL currentDocument is null when trying to get FB business token!");
            }

            return businessToken;
        }

        protected void UpdatePlatformsPlayed()
        {
            if (currentDocument != null)
            {
                ConfigMain configMain = ConfigManager.ConfigMain;
                RuntimePlatform projectPlatform = configMain.projectUnityPlatform;
                string finalPlatformValue = string.Empty;

                // Only Android and iOS map to a value. Any other platform throws, and the
                // debounced send logs that exception.
                switch (projectPlatform)
                {
                    case RuntimePlatform.Android:
                        finalPlatformValue = "android";
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        finalPlatformValue = "ios";
                        break;
                    default:
                        throw new UnityException("Unknown platform for CIL : " + projectPlatform);
                }

                bool alreadyContainsPlatform = false;
                JSONArray platformsPlayed = currentDocument.projectFields[CIL_PLATFORMS].AsArray;

                // Values are compared without regard to case, and the platform is appended only
                // when missing. For example, ["ios"] on Android becomes ["ios", "android"]; the
                // array is then queued without a send.
                foreach (JSONNode item in platformsPlayed)
                {
                    if(item.Value.ToLower() == finalPlatformValue.ToLower())
                    {
                        alreadyContainsPlatform = true;
                        break;
                    }
                }

                if(!alreadyContainsPlatform)
                {
                    platformsPlayed.Add(new JSONData(finalPlatformValue));
                }

                UpdateGameArray(CIL_PLATFORMS, platformsPlayed, false);
            }
        }
    }
}
