/*
 * Keeps the player's basement run (tower seed, floor, score, power, upgrade tiers, currencies and
 * event kind) in one JSON document. That document is written to player prefs through a debounced
 * save and pushed to the CIL service as custom data. The constructor loads the local copy first,
 * then registers event-bus listeners that pick up the CIL manager, dashboard events manager,
 * timestamp manager and tower storage as they are announced, and finally announces itself. Most
 * fields sit behind properties whose getters write a default when the key is missing and whose
 * setters stamp the server time, which lets UpdateLocalDataFromCilDocument skip server copies
 * older than the local one. Balance numbers come from the BasementMHModule, and Reset rebuilds
 * floor, score, generator parts and power from checkpoint state after a loss before saving and
 * syncing.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.TimestampManager;
using SimpleJSON;
using System;
using UnityEngine;
using Jalbelio.Currencies;
using Jalbelio.BoardV2;
using AlraVex;

namespace Jalbelio.Tower.Basement {
    public class BasementPlayerStorage : BelriLin {
        /// <summary>
        /// Chosen by SetBasementUpgradeManager and null until the dashboard events manager has been
        /// announced; HasValidUpgrade and the second-power-shop checks call it without a null
        /// check, so they need that announcement to have happened.
        /// </summary>
        public IBasementUpgrade upgradeManager;

        /// <summary>
        /// The same key names the player-prefs entry and the CIL custom-data field;
        /// ShouldResetLocalStats repeats the literal, so both must change together.
        /// </summary>
        private const string cilDocumentKey = "basement_data";
        private const string basementTimestampKey = "timestamp";
        private const string basementEventSlugKey = "events_slug";
        private const string basementTransitionCompleteKey = "transition_complete";
        private const string basementTowerSeedKey = "seed";
        private const string basementShuffleIdKey = "shuffle_id";
        private const string basementShuffleScenarioKey = "shuffle_scenario";
        private const string basementShuffleTypeKey = "shuffle_type";
        private const string basementRoundKey = "floor";
        /// <summary>
        /// This key lives only in the local document: neither SendDataToCIL nor
        /// UpdateLocalDataFromCilDocument copies it, and the roundStarted setter does not stamp the
        /// timestamp.
        /// </summary>
        private const string basementRoundStartedKey = "floor_started";        
        private const string basementScoreKey = "score";
        private const string basementMultiplierKey = "multiplier";
        private const string basementBestFloorKey = "best_floor";
        private const string basementTotalFloorsKey = "total_floors";
        private const string basementHealthPointsKey = "hp";
        private const string basementMaxHealthPointsKey = "max_hp";
        private const string basementHealthPointsRegenerationKey = "hp_regen";
        private const string basementHealthPointsFromItemKey = "hp_from_item";
        private const string basementUpgradeTokenKey = "upgrade_token";
        private const string basementGeneratorPartsKey = "gen_parts";
        private const string basementCheckpointKey = "checkpoint";
        private const string basementChargerUnlocked = "charger_unlocked";
        private const string basementLastPowerPackegeValue = "last_power_package_value";
        private const string basementScrapsKey = "scraps";
        private const string basementScrapsPayedOutKey = "scraps_payed_out";
        private const string basementEventType = "event_type";
        private const string basementEventSkin = "event_skin";
        private const string basementEventUpgradeStyle = "upgrade_style";

        protected DashboardEventsManager dashboardEventsManager;
        protected CILManager cil;
        /// <summary>
        /// Replaced by Load in the constructor and by a fresh empty object in Clear; the properties
        /// read and write this object directly.
        /// </summary>
        protected JSONNode localDocument = JSON.Parse("{}");
        protected ITimestampManager timestampManager;
        protected PlayerStorageTowerBase towerStorage;

        /// <summary>
        /// Writes the whole localDocument to player prefs; being debounced, a burst of setter calls
        /// within 0.2 seconds ends in one write of the latest state.
        /// </summary>
        private ThrottleCallback saveBackupEvent;

        private BasementMHModule module;

        /// <summary>
        /// Also set by the server-events listener, after which InitTournamentModel no longer
        /// registers its tournament listener.
        /// </summary>
        private bool tournamentModelInitialized = false;

        /// <summary>
        /// Set by Clear and never reset, so after a Clear this instance stops publishing to CIL for
        /// the rest of its life.
        /// </summary>
        private bool cleared = false;

        /// <summary>
        /// Assigned in the constructor, so the most recently constructed storage is the one
        /// Instance returns.
        /// </summary>
        private static BasementPlayerStorage instance;
        public static BasementPlayerStorage Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// The module is fetched and the prefs copy loaded before any listener is added, because
        /// listener callbacks and derived properties read both.
        /// </summary>
        public BasementPlayerStorage() {
            instance = this;
            module = GetMHModule<BasementMHModule>();
            // The lambda serializes localDocument when the debounce fires, not when Trigger is
            // called, so it always saves the latest state.
            saveBackupEvent = new DebounceCallback(() => {
                MHPlayerPrefs.SetPref(cilDocumentKey, localDocument.ToString());
            }, "SaveAndSync");
            saveBackupEvent.throttleTime = 0.2f;
            Load();
            
            // InitTournamentModel needs both the CIL manager and the dashboard events manager, so
            // whichever of these two providers arrives second is the one that can register the
            // tournament listener.
            EventBus.Instance.AddListener<ProviderRequestAsync<CILManager>>(this, (ProviderRequestAsync<CILManager> ev) => {
                cil = ev.instance;
                InitTournamentModel();
            });
            EventBus.Instance.AddListener<ProviderRequestAsync<DashboardEventsManager>>(this, (ProviderRequestAsync<DashboardEventsManager> e) => {
                dashboardEventsManager = e.instance;
                SetBasementUpgradeManager();
                InitTournamentModel();
            });

            // A server refresh may change the active event, so the upgrade manager is chosen
            // again; the flag is then forced true even when InitTournamentModel found the basement
            // inactive.
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this,
                (DashboardEventsChannel.UpdatedEventsFromServer e) => {
                    SetBasementUpgradeManager();
                    InitTournamentModel();

                    tournamentModelInitialized = true;
                });

            EventBus.Instance.AddListener<ProviderRequestAsync<TimestampManager.ITimestampManager>>(this, (ProviderRequestAsync<TimestampManager.ITimestampManager> e) => {
                timestampManager = e.instance;
            });

            EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ProviderRequestAsync<PlayerStorageTowerBase> e) => {
                towerStorage = e.instance;
            });

            // Starting the transition into the basement announces floor 1 and forces an immediate
            // CIL sync.
            EventBus.Instance.AddListener<BasementChannel.StartBasementTransition>(this, AtStartBasementTransition);

            // Announces this storage to other components that listen for it on the event bus.
            EventBus.Instance.Publish(new ProviderRequestAsync<BasementPlayerStorage>(this));
        }

        /// <summary>
        /// Uses the scraps upgrade rules when the active event's bundle is a scraps basement event,
        /// and generator-part rules otherwise, including when there is no manager or no active
        /// event; an instance of the right kind is kept rather than rebuilt.
        /// </summary>
        private void SetBasementUpgradeManager() {
            if(dashboardEventsManager != null && dashboardEventsManager.GetActiveEvent() != null && DashboardEventsBundles.IsBasementWithScrapsEvent(dashboardEventsManager.GetActiveEvent().functionalityBundle)) {
                if(upgradeManager == null || !(upgradeManager is BasementUpgradeWithScraps)) {
                    upgradeManager = new BasementUpgradeWithScraps();
                }
            } else {
                if(upgradeManager == null || !(upgradeManager is BasementUpgradeWithGeneratorParts)) {
                    upgradeManager = new BasementUpgradeWithGeneratorParts();
                }
            }
        }

        /// <summary>
        /// Runs only once both managers are known, the basement is active and no earlier call
        /// succeeded; the added listener then initializes tournament models when a
        /// TowerTournamentManager is announced.
        /// </summary>
        private void InitTournamentModel() {
            if(cil != null && dashboardEventsManager != null && !tournamentModelInitialized) {
                if(IsActive()) {
                    EventBus.Instance.AddListener<ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, (ProviderRequestAsync<AlraVex.BaseTournamentManager> ev) => {
                        if(ev.instance is TowerTournamentManager) {
                            (ev.instance as TowerTournamentManager).InitTournamentModels();
                        }
                    });
                    tournamentModelInitialized = true;
                }
            }
        }

        public enum FTUESteps {
            TransitionSeen = 0,

            LampUnlocked = 1,
            PowerLossUnlocked = 2,
            ChargerUnlocked = 3,
            BatteryUnlocked = 4,
            GeneratorPartFound = 5,
            GeneratorFixed = 6,
            CheckpointUnlocked = 7
        }
        /// <summary>
        /// GetFloorUnlockForItem maps each member to its unlock floor, and GetUpgradeValue covers
        /// only Lamp, Charger and Battery.
        /// </summary>
        public enum InventoryItem {
            Lamp = 0,
            Battery,
            Generator,
            Charger,

            PowerLoss,
            Checkpoint
        }

        public enum InventoryItemStatus {
            Locked = 0,
            Disabled,
            Unlocked
        }

        /// <summary>
        /// Stored in the document as its integer value, so renumbering members would change how
        /// saved and server data are read; the same holds for EventType and UpgradeStyle.
        /// </summary>
        public enum EventSkin {
            Basement = 0,
            TrickOrTreat
        }
        public enum EventType {
            Flash = 0,
            Quick,
            Regular,
            Slow
        }

        public enum UpgradeStyle {
            GeneratorParts = 0,
            Scraps
        }

        /// <summary>
        /// Reports whether prefs held the key before parsing; when the stored text fails to parse,
        /// the exception is logged and an empty document is used instead.
        /// </summary>
        private bool Load() {
            bool hasPref = MHPlayerPrefs.HasKey(cilDocumentKey);
            try {
                localDocument = JSON.Parse(MHPlayerPrefs.GetPref(cilDocumentKey, "{}"));
            } catch(Exception e) {
                Logger.DebugException(e);
                localDocument = JSON.Parse("{}");
            }
            return hasPref;
        }

        /// <summary>
        /// The achievement check reads eventSkin, which throws outside an active or post-event
        /// basement; the IsActive guard keeps that read safe here, while the sync request is sent
        /// in every case.
        /// </summary>
        private void AtStartBasementTransition(BasementChannel.StartBasementTransition e) {
            if(IsActive()) {
                if(ShouldSendAchievements()) {
                    EventBus.Instance.Publish(new BasementChannel.NewBestFloorReached(1));
                }
            }
            EventBus.Instance.Publish(new CilEventChannel.SyncCILNow());
        }

        /// <summary>
        /// Returns true when the local document has basement data and the server has none, or when
        /// the server holds all seven checked fields and any of them differs locally; a local copy
        /// missing any of those fields counts as different. It returns false when neither side has
        /// data or the server lacks one of the seven fields. The parameter localDocument hides the
        /// field of the same name inside this method.
        /// </summary>
        public bool ShouldResetLocalStats(CILDocument localDocument, CILDocument serverDocument) {
            const string key = "basement_data";

            bool hasLocalDoc = localDocument != null && localDocument.success && localDocument.projectCustomDataFields[key] != null;
            bool hasServerDoc = serverDocument != null && serverDocument.success && serverDocument.projectCustomDataFields[key] != null;

            JSONNode localData = hasLocalDoc ? localDocument.projectCustomDataFields[key] : JSON.Parse("{}");
            JSONNode serverData = hasServerDoc ? serverDocument.projectCustomDataFields[key] : JSON.Parse("{}");

            if(hasLocalDoc && !hasServerDoc) {
                return true;
            } else if(!hasLocalDoc && !hasServerDoc) {
                return false;
            }

            // If the server copy lacks any of these seven fields, nothing is compared and the
            // local stats are kept.
            if(serverData[basementTowerSeedKey] != null && serverData[basementRoundKey] != null && serverData[basementScoreKey] != null
                && serverData[basementMultiplierKey] != null && serverData[basementShuffleIdKey] != null
                && serverData[basementShuffleScenarioKey] != null && serverData[basementTransitionCompleteKey] != null) {
                // Numeric fields are compared through AsInt, AsLong or AsBool, and the shuffle
                // scenario as a string through Value.
                bool seed = localData[basementTowerSeedKey] != null && localData[basementTowerSeedKey].AsInt == serverData[basementTowerSeedKey].AsInt;
                bool round = localData[basementRoundKey] != null && localData[basementRoundKey].AsInt == serverData[basementRoundKey].AsInt;
                bool score = localData[basementScoreKey] != null && localData[basementScoreKey].AsLong == serverData[basementScoreKey].AsLong;
                bool multi = localData[basementMultiplierKey] != null && localData[basementMultiplierKey].AsInt == serverData[basementMultiplierKey].AsInt;
                bool shuffleId = localData[basementShuffleIdKey] != null && localData[basementShuffleIdKey].AsInt == serverData[basementShuffleIdKey].AsInt;
                bool shuffleScenario = localData[basementShuffleScenarioKey] != null && localData[basementShuffleScenarioKey].Value == serverData[basementShuffleScenarioKey].Value;
                bool transition = localData[basementTransitionCompleteKey] != null && localData[basementTransitionCompleteKey].AsBool == serverData[basementTransitionCompleteKey].AsBool;
                if(!seed || !round || !score || !multi || !shuffleId || !shuffleScenario || !transition) {
                    this.Log("ShouldResetLocalStats true - something is different");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies every synced field from the server document into localDocument, using defaults
        /// for missing ones, and then saves only to prefs. Example: local timestamp 1200 and server
        /// 1100 without an identity switch returns early and keeps local data; with
        /// fromIdentitySwitch the server copy overwrites it. A zero timestamp on either side turns
        /// the check off.
        /// </summary>
        public void UpdateLocalDataFromCilDocument(CILDocument newCilDocument, bool fromIdentitySwitch) {
            if(newCilDocument == null || newCilDocument.projectFields == null) {
                return;
            }
            // With no basement entry on the server, every field below falls back to its default,
            // which clears the local run.
            JSONNode basementData = newCilDocument.projectCustomDataFields[cilDocumentKey] == null ? JSON.Parse("{}") : newCilDocument.projectCustomDataFields[cilDocumentKey];
            
            int serverTimestamp = JSONHelper.HelperGetIntValue(basementData, basementTimestampKey, 0);
            if(timestamp != 0 && serverTimestamp != 0 && timestamp > serverTimestamp && !fromIdentitySwitch) { // fromIdentitySwitch to avoid saves only from home screen and not on tournament end
                return;
            }
            localDocument[basementTimestampKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementTimestampKey, 0);
            localDocument[basementEventSlugKey] = basementData[basementEventSlugKey];
            // A missing seed gets a fresh one, and a stored -1 is replaced by a fresh seed as
            // well.
            localDocument[basementTowerSeedKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementTowerSeedKey, GetNewTowerSeed());
            if(localDocument[basementTowerSeedKey].AsInt == -1) {
                localDocument[basementTowerSeedKey].AsInt = GetNewTowerSeed();
            }
            localDocument[basementShuffleIdKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementShuffleIdKey, -1);
            localDocument[basementShuffleScenarioKey] = JSONHelper.HelperGetValue(basementData, basementShuffleScenarioKey);
            localDocument[basementShuffleTypeKey] = JSONHelper.HelperGetValue(basementData, basementShuffleTypeKey);
            localDocument[basementRoundKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementRoundKey, 1);
            localDocument[basementBestFloorKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementBestFloorKey, 1);
            localDocument[basementScoreKey].AsLong = JSONHelper.HelperGetLongValue(basementData, basementScoreKey, 0);
            localDocument[basementMultiplierKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementMultiplierKey, 1);
            // The -1 default is the same marker that ResetHealthAfterLoss writes.
            localDocument[basementHealthPointsKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementHealthPointsKey, -1);
            localDocument[basementMaxHealthPointsKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementMaxHealthPointsKey, 0);
            localDocument[basementHealthPointsRegenerationKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementHealthPointsRegenerationKey, 0);
            localDocument[basementHealthPointsFromItemKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementHealthPointsFromItemKey, 0);
            localDocument[basementUpgradeTokenKey].AsBool = JSONHelper.HelperGetBoolValue(basementData, basementUpgradeTokenKey, false);
            localDocument[basementGeneratorPartsKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementGeneratorPartsKey, 0);
            localDocument[basementCheckpointKey].AsBool = JSONHelper.HelperGetBoolValue(basementData, basementCheckpointKey, false);
            localDocument[basementChargerUnlocked].AsBool = JSONHelper.HelperGetBoolValue(basementData, basementChargerUnlocked, false);
            localDocument[basementLastPowerPackegeValue].AsInt = JSONHelper.HelperGetIntValue(basementData, basementLastPowerPackegeValue, 0);
            // After this copy the event type, skin and upgrade style keys always exist, so the
            // lazy lookups in their getters only run on documents that never went through this
            // method.
            localDocument[basementEventType].AsInt = JSONHelper.HelperGetIntValue(basementData, basementEventType, 0);
            localDocument[basementTotalFloorsKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementTotalFloorsKey, 0);
            localDocument[basementTransitionCompleteKey].AsBool = JSONHelper.HelperGetBoolValue(basementData, basementTransitionCompleteKey, false);
            localDocument[basementScrapsKey].AsInt = JSONHelper.HelperGetIntValue(basementData, basementScrapsKey, 0);
            localDocument[basementScrapsPayedOutKey].AsBool = JSONHelper.HelperGetBoolValue(basementData, basementScrapsPayedOutKey, false);
            localDocument[basementEventSkin].AsInt = JSONHelper.HelperGetIntValue(basementData, basementEventSkin, (int)EventSkin.Basement);
            localDocument[basementEventUpgradeStyle].AsInt = JSONHelper.HelperGetIntValue(basementData, basementEventUpgradeStyle, (int)UpgradeStyle.GeneratorParts);
            
            // Only the prefs backup is triggered, not SendDataToCIL, so applying server data does
            // not send it straight back.
            saveBackupEvent.Trigger();
        }

        /// <summary>
        /// An override other than -1 wins; otherwise Unity's integer Random.Range gives a seed from
        /// 1 to 499999, because the upper bound is exclusive.
        /// </summary>
        public int GetNewTowerSeed() {
            int overridedTowerSeed = PlayerStorageTowerBase.OverrideTowerSeed();
            if(overridedTowerSeed != -1) {
                return overridedTowerSeed;
            }
            return UnityEngine.Random.Range(1, 500000);
        }

        /// <summary>
        /// If no transition manager instance exists yet, the null-conditional comparison is null ==
        /// true, which is false.
        /// </summary>
        public bool IsActive() {
            // This used to query the server every time but we don't want that behavior
            // The activity should start now not when it's over when a player is playing and colors a row at the last second
            // 3.7.0 changed to TransitionManager
            const bool earlyReturn = true;
            // Activity follows the local transition state only, not the server event window; the
            // module creates this storage before the transition manager, which is not active yet.
            return BasementTransitionManager.Instance?.IsTransitionToBasementComplete() == earlyReturn;
        }

        /// <summary>
        /// Also true while the active dashboard event is a basement event in its post-event phase,
        /// which lets eventSkin and ShouldSendAchievements still be read after the run window
        /// closes.
        /// </summary>
        public bool IsActiveOrInPost() {
            if(IsActive()) {
                return true;
            }
            if(dashboardEventsManager != null && dashboardEventsManager.GetActiveEvent() != null &&
                DashboardEventsBundles.IsBasementEvent(dashboardEventsManager.GetActiveEvent().functionalityBundle) &&
                dashboardEventsManager.GetActiveEventStatus() == DashboardEvent.Status.PostEvent) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns how many cards of a light type the current floor offers. Lamp appears only on
        /// floor 1 and Charger only on floor 2. Generator appears on every fourth floor while round
        /// / 4 stays within maxGeneratorParts, so with a cap of 3 floors 4, 8 and 12 give one and
        /// floor 16 gives none. Battery grows from 1 on floors 3 and 4 up to 6 from floor 18 on.
        /// Any other type throws.
        /// </summary>
        public int GetNumberOfTypesForRound(LightCard.LightType lightType) {
            int result = 0;

            switch(lightType) {
                case LightCard.LightType.Lamp:
                if(round == 1) {
                        result = 1;
                }
                break;
                case LightCard.LightType.Charger:
                if(round == 2) {
                        result = 1;
                }
                break;
                case LightCard.LightType.Generator:
                if(round > 0 && round % 4 == 0 && round / 4 <= maxGeneratorParts) {
                        result = 1;
                }
                break;
                case LightCard.LightType.Battery:
                    if(round == 3 || round == 4) {
                    result = 1;
                } else if(round >= 5 && round <= 8) {
                    result = 2;
                } else if(round >= 9 && round <= 10) {
                    result = 3;
                } else if(round >= 11 && round <= 13) {
                    result = 4;
                } else if(round >= 11 && round <= 13) {
                    result = 4;
                } else if(round >= 14 && round <= 17) {
                    result = 5;
                } else if(round >= 18) {
                    result = 6;
                }
                break;
                default:
                    throw new NotImplementedException();
            }

            return result;
        }

        /// <summary>
        /// Schedules the prefs write and publishes to CIL at once.
        /// </summary>
        public void SaveAndSync() {
            saveBackupEvent.Trigger();
            SendDataToCIL();
        }

        /// <summary>
        /// Publishes only after CIL has loaded data and before any Clear. The snapshot is read
        /// through the property getters, so eventType and eventUpgradeStyle throw unless the
        /// basement is active and eventSkin throws unless it is active or in post-event, and this
        /// method must only run in that state.
        /// </summary>
        private void SendDataToCIL() {
            if(cil != null && cil.HasData() && !cleared) {
                JSONClass data = new JSONClass();
                data[basementTimestampKey].AsInt = timestamp;
                data[basementEventSlugKey] = eventSlug;
                data[basementTowerSeedKey].AsInt = towerSeed;
                data[basementShuffleIdKey].AsInt = shuffleId;
                data[basementShuffleScenarioKey] = shuffleScenario;
                data[basementShuffleTypeKey] = shuffleType;
                data[basementRoundKey].AsInt = round;
                data[basementScoreKey].AsLong = score;
                data[basementMultiplierKey].AsInt = multiplier;
                data[basementBestFloorKey].AsInt = bestRound;
                data[basementTransitionCompleteKey].AsBool = transitionComplete;
                data[basementHealthPointsKey].AsInt = healthPoints;
                data[basementMaxHealthPointsKey].AsInt = maxHealthPointsTier;
                data[basementHealthPointsRegenerationKey].AsInt = healthPointRegenerationTier;
                data[basementHealthPointsFromItemKey].AsInt = healthPointsFromItemTier;
                data[basementUpgradeTokenKey].AsBool = upgradeToken;
                data[basementGeneratorPartsKey].AsInt = generatorParts;
                data[basementCheckpointKey].AsBool = passedCheckpoint;
                data[basementChargerUnlocked].AsBool = chargerUnlocked;
                data[basementLastPowerPackegeValue].AsInt = lastPurchasedPowerPackageValue;
                data[basementTotalFloorsKey].AsInt = totalRounds;
                data[basementScrapsKey].AsInt = scraps;
                data[basementScrapsPayedOutKey].AsBool = scrapsPayedOut;
                data[basementEventType].AsInt = (int)eventType;
                data[basementEventSkin].AsInt = (int)eventSkin;
                data[basementEventUpgradeStyle].AsInt = (int)eventUpgradeStyle;
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(cilDocumentKey, data.AsObject, false));
            }
        }

        /// <summary>
        /// A seed is generated and stamped the first time it is read from a document that lacks
        /// one, so the seed stays the same from then on until it is set again.
        /// </summary>
        public int towerSeed {
            get {
                if(localDocument[basementTowerSeedKey] == null) {
                    localDocument[basementTowerSeedKey].AsInt = GetNewTowerSeed();
                    UpdateTimestamp();
                }
                return localDocument[basementTowerSeedKey].AsInt;
            }
            set {
                localDocument[basementTowerSeedKey].AsInt = value;
                UpdateTimestamp();
            }
        }

        public int shuffleId {
            get {
                if(localDocument[basementShuffleIdKey] == null) {
                    localDocument[basementShuffleIdKey].AsInt = -1;
                    UpdateTimestamp();
                }
                return localDocument[basementShuffleIdKey].AsInt;
            }
            set {
                localDocument[basementShuffleIdKey].AsInt = value;
                UpdateTimestamp();
            }
        }
        
        public string shuffleScenario {
            get {
                if(localDocument[basementShuffleScenarioKey] == null) {
                    localDocument[basementShuffleScenarioKey] = string.Empty;
                    UpdateTimestamp();
                }
                return localDocument[basementShuffleScenarioKey];
            }
            set {
                localDocument[basementShuffleScenarioKey] = value;
                UpdateTimestamp();
            }
        }

        public string shuffleType {
            get {
                if(localDocument[basementShuffleTypeKey] == null) {
                    localDocument[basementShuffleTypeKey] = string.Empty;
                    UpdateTimestamp();
                }
                return localDocument[basementShuffleTypeKey];
            }
            set {
                localDocument[basementShuffleTypeKey] = value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// The stored floor is clamped to at least 1, while the best-floor comparison uses the raw
        /// value. Example: with bestRound 7, setting 9 also sets bestRound to 9, and that setter
        /// stamps the timestamp.
        /// </summary>
        public int round {
            get {
                if(localDocument[basementRoundKey] == null) {
                    localDocument[basementRoundKey].AsInt = 1;
                }
                return localDocument[basementRoundKey].AsInt;
            }
            set {
                localDocument[basementRoundKey].AsInt = Mathf.Max(1, value);
                if(value > bestRound) {/* This already updates the value for us, so we don't need to update the value ourselves, setting BestRound also updates the timestamp, so it's not a simple else*/ bestRound = value;} else {UpdateTimestamp();}
            }
        }
        /// <summary>
        /// Clamped to 0 or more, with no timestamp stamp and no sync, so it stays on this device
        /// only.
        /// </summary>
        public int roundStarted {
            get {
                if(localDocument[basementRoundStartedKey] == null) {
                    localDocument[basementRoundStartedKey].AsInt = 0;
                }
                return localDocument[basementRoundStartedKey].AsInt;
            }
            set {
                localDocument[basementRoundStartedKey].AsInt = Mathf.Max(0, value);
            }
        }
        /// <summary>
        /// Int32.MinValue as the unset value lets the first floor ever set count as a new best. The
        /// setter publishes NewBestFloorReached whenever the value changes and achievements are
        /// allowed; that check reads eventSkin, which throws outside an active or post-event
        /// basement.
        /// </summary>
        public int bestRound {
            get {
                if(localDocument[basementBestFloorKey] == null) {
                    localDocument[basementBestFloorKey].AsInt = Int32.MinValue;
                }
                return localDocument[basementBestFloorKey].AsInt;
            }
            set {
                int lastValue = localDocument[basementBestFloorKey].AsInt;
                localDocument[basementBestFloorKey].AsInt = value;
                if(value != lastValue && ShouldSendAchievements()) {
                    EventBus.Instance.Publish(new BasementChannel.NewBestFloorReached(value));
                }
                UpdateTimestamp();
            }
        }
        /// <summary>
        /// Only ever grows: with 12 stored, setting 10 keeps 12, though the timestamp is stamped
        /// either way; negative values are raised to 0.
        /// </summary>
        public int totalRounds {
            get {
                if(localDocument[basementTotalFloorsKey] == null) {
                    localDocument[basementTotalFloorsKey].AsInt = 0;
                }
                return localDocument[basementTotalFloorsKey].AsInt;
            }
            set {
                int newValue = Mathf.Max(0, value);
                int currentValue = localDocument[basementTotalFloorsKey].AsInt;
                if(newValue > currentValue) {
                    localDocument[basementTotalFloorsKey].AsInt = newValue;
                }
                UpdateTimestamp();
            }
        }
        public int multiplier {
            get {
                if(localDocument[basementMultiplierKey] == null) {
                    localDocument[basementMultiplierKey].AsInt = 1;
                }
                return localDocument[basementMultiplierKey].AsInt;
            }
            set {
                localDocument[basementMultiplierKey].AsInt = value;
                UpdateTimestamp();
            }
        }
        public long score {
            get {
                if(localDocument[basementScoreKey] == null) {
                    localDocument[basementScoreKey].AsLong = 0;
                }
                return localDocument[basementScoreKey].AsLong;
            }
            set {
                localDocument[basementScoreKey].AsLong = value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Base power plus one lamp upgrade per tier; for example a base of 10 and an upgrade of 5
        /// give 20 at tier 2.
        /// </summary>
        public int maxHealthPoints {
            get {
                return module.base_max_power + maxHealthPointsTier * module.lamp_upgrade;
            }
        }
        public int maxHealthPointsTier {
            get {
                if(localDocument[basementMaxHealthPointsKey] == null) {
                    localDocument[basementMaxHealthPointsKey].AsInt = 0;
                }
                return localDocument[basementMaxHealthPointsKey].AsInt;
            }
            set {
                localDocument[basementMaxHealthPointsKey].AsInt = value;
                UpdateTimestamp();
            }
        }
        /// <summary>
        /// -1 means power has not been set yet. The setter clamps to the range 0 to maxHealthPoints
        /// and publishes PowerValueUpdated with the old and new values only when they differ.
        /// Example: with a maximum of 20, setting 25 stores 20 and setting -3 stores 0.
        /// </summary>
        public int healthPoints {
            get {
                if(localDocument[basementHealthPointsKey] == null) {
                    localDocument[basementHealthPointsKey].AsInt = -1;
                }
                return localDocument[basementHealthPointsKey].AsInt;
            }
            set {
                int lastValue = localDocument[basementHealthPointsKey].AsInt;
                int newValue = Math.Max(0, Math.Min(value, maxHealthPoints));
                localDocument[basementHealthPointsKey].AsInt = newValue;

                if(lastValue != newValue) {
                    EventBus.Instance.Publish(new BasementChannel.PowerValueUpdated(lastValue, newValue));
                }
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Clamped to 0 or more; ScrapsValueUpdated fires only on a real change, but the timestamp
        /// is stamped on every set.
        /// </summary>
        public int scraps {
            get {
                if(localDocument[basementScrapsKey] == null) {
                    localDocument[basementScrapsKey].AsInt = 0;
                }
                return localDocument[basementScrapsKey].AsInt;
            }
            set {
                int lastValue = localDocument[basementScrapsKey].AsInt;
                int newValue = Mathf.Max(0, value);
                localDocument[basementScrapsKey].AsInt = newValue;

                if(lastValue != newValue) {
                    EventBus.Instance.Publish(new BasementChannel.ScrapsValueUpdated(lastValue, newValue));
                }
                UpdateTimestamp();
            }
        }

        public bool scrapsPayedOut {
            get {
                if(localDocument[basementScrapsPayedOutKey] == null) {
                    localDocument[basementScrapsPayedOutKey].AsBool = false;
                }
                return localDocument[basementScrapsPayedOutKey].AsBool;
            }
            set {
                localDocument[basementScrapsPayedOutKey].AsBool = value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Charger regeneration grows linearly with its tier, in the same way as maxHealthPoints.
        /// </summary>
        public int healthPointRegeneration {
            get {
                return module.base_charger_power_bonus + healthPointRegenerationTier * module.charger_upgrade;
            }
        }
        public int healthPointRegenerationTier {
            get {
                if(localDocument[basementHealthPointsRegenerationKey] == null) {
                    localDocument[basementHealthPointsRegenerationKey].AsInt = 0;
                }
                return localDocument[basementHealthPointsRegenerationKey].AsInt;
            }
            set {
                localDocument[basementHealthPointsRegenerationKey].AsInt = value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Battery power grows linearly with its tier, in the same way as maxHealthPoints.
        /// </summary>
        public int healthPointsFromItem {
            get {
                return module.base_battery_power_bonus + healthPointsFromItemTier * module.battery_upgrade;
            }
        }
        public int healthPointsFromItemTier {
            get {
                if(localDocument[basementHealthPointsFromItemKey] == null) {
                    localDocument[basementHealthPointsFromItemKey].AsInt = 0;
                }
                return localDocument[basementHealthPointsFromItemKey].AsInt;
            }
            set {
                localDocument[basementHealthPointsFromItemKey].AsInt = value;
                UpdateTimestamp();
            }
        }

        public bool upgradeToken {
            get {
                if(localDocument[basementUpgradeTokenKey] == null) {
                    localDocument[basementUpgradeTokenKey].AsBool = false;
                }
                return localDocument[basementUpgradeTokenKey].AsBool;
            }
            set {
                localDocument[basementUpgradeTokenKey].AsBool = value;
                UpdateTimestamp();
            }
        }
        public bool transitionComplete {
            get {
                if(localDocument[basementTransitionCompleteKey] == null) {
                    localDocument[basementTransitionCompleteKey].AsBool = false;
                }
                return localDocument[basementTransitionCompleteKey].AsBool;
            }
            set {
                localDocument[basementTransitionCompleteKey].AsBool = value;
                UpdateTimestamp();
            }
        }
        /// <summary>
        /// Clamped to the range 0 to maxGeneratorParts, so a count above the module cap is cut down
        /// to the cap.
        /// </summary>
        public int generatorParts {
            get {
                if(localDocument[basementGeneratorPartsKey] == null) {
                    localDocument[basementGeneratorPartsKey].AsInt = 0;
                }
                return localDocument[basementGeneratorPartsKey].AsInt;
            }
            set {
                localDocument[basementGeneratorPartsKey].AsInt = Mathf.Max(0, Math.Min(value, maxGeneratorParts));
                UpdateTimestamp();
            }
        }
        public int maxGeneratorParts {
            get {
                return module.max_generator_parts.AsInt;
            }
        }

        /// <summary>
        /// Setting true also marks the dashboard event complete, which needs a dashboard events
        /// manager with an active event.
        /// </summary>
        public bool passedCheckpoint {
            get {
                if(localDocument[basementCheckpointKey] == null) {
                    localDocument[basementCheckpointKey].AsBool = false;
                }
                return localDocument[basementCheckpointKey].AsBool;
            }
            set {
                localDocument[basementCheckpointKey].AsBool = value;
                if(value) {
                    SetDashboardEventComplete();
                }
                UpdateTimestamp();
            }
        }

        public bool chargerUnlocked {
            get {
                if(localDocument[basementChargerUnlocked] == null) {
                    localDocument[basementChargerUnlocked].AsBool = false;
                }

                return localDocument[basementChargerUnlocked].AsBool;
            }
            set {
                localDocument[basementChargerUnlocked].AsBool = value;
                UpdateTimestamp();
            }
        }

        public int lastPurchasedPowerPackageValue {
            get {
                if(localDocument[basementLastPowerPackegeValue] == null) {
                    localDocument[basementLastPowerPackegeValue].AsInt = 0;
                }

                return localDocument[basementLastPowerPackegeValue].AsInt;
            }
            set {
                localDocument[basementLastPowerPackegeValue].AsInt = value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Written only by UpdateTimestamp, by the server copy and by Clear, so reading it has no
        /// side effects.
        /// </summary>
        public int timestamp {
            get {
                return localDocument[basementTimestampKey].AsInt; // Not updated on purpose
            }
        }

        /// <summary>
        /// The setter does not stamp the timestamp, so changing the slug alone does not make the
        /// local copy look newer.
        /// </summary>
        public string eventSlug {
            get {
                if(localDocument[basementEventSlugKey] == null) {
                    localDocument[basementEventSlugKey] = string.Empty;
                }
                return localDocument[basementEventSlugKey];
            }
            set { // This should only be changed in an ApplyNewServerEvent
                localDocument[basementEventSlugKey] = value;
            }
        }

        /// <summary>
        /// Throws when the basement is inactive. When no type is stored, it is derived from the
        /// active event's bundle and cached without stamping the timestamp, which needs a dashboard
        /// events manager with an active basement event.
        /// </summary>
        public EventType eventType {
            get {
                if(!IsActive()) {
                    throw new UnityException("Always check if basement is active before checking type!");
                } else { 
                    if (localDocument[basementEventType] != null) {
                        return (EventType)(localDocument[basementEventType].AsInt);
                    } else {
                        string bundle = dashboardEventsManager.GetActiveEvent().functionalityBundle;
                        EventType type = GetEventType(bundle);
                        localDocument[basementEventType].AsInt = (int)type;
                        
                        return type;    
                    }
                }
            }
            set {
                localDocument[basementEventType].AsInt = (int)value;
                UpdateTimestamp();
            }
        }
        
        /// <summary>
        /// Same lazy lookup as eventType, but it also works during the post-event phase, so Clear
        /// and the achievement checks can read it then.
        /// </summary>
        public EventSkin eventSkin {
            get {
                if(!IsActiveOrInPost()) {
                    throw new UnityException("Always check if basement is active before checking skin!");
                } else { 
                    if (localDocument[basementEventSkin] != null) {
                        return (EventSkin)(localDocument[basementEventSkin].AsInt);
                    } else {
                        string bundle = dashboardEventsManager.GetActiveEvent().functionalityBundle;
                        EventSkin skin = GetEventSkin(bundle);
                        localDocument[basementEventSkin].AsInt = (int)skin;
                        return skin;    
                    }
                }
            }
            set {
                localDocument[basementEventSkin].AsInt = (int)value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Same lazy lookup as eventType and likewise limited to an active basement.
        /// </summary>
        public UpgradeStyle eventUpgradeStyle {
            get {
                if(!IsActive()) {
                    throw new UnityException("Always check if basement is active before checking upgrade style!");
                } else { 
                    if (localDocument[basementEventUpgradeStyle] != null) {
                        return (UpgradeStyle)(localDocument[basementEventUpgradeStyle].AsInt);
                    } else {
                        string bundle = dashboardEventsManager.GetActiveEvent().functionalityBundle;
                        UpgradeStyle skin = GetUpgradeStyle(bundle);
                        localDocument[basementEventUpgradeStyle].AsInt = (int)skin;
                        return skin;    
                    }
                }
            }
            set {
                localDocument[basementEventUpgradeStyle].AsInt = (int)value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// How much power the module says flipping a card costs on the current floor.
        /// </summary>
        public int powerLoss {
            get {
                return module.GetPowerLostWhenFlippingACard(round);
            }
        }
        public int floorDropWhenLosing {
            get {
                return module.floor_drop_when_losing.AsInt;
            }
        }
        public int scoreForScrap {
            get {
                return module.score_for_scrap.AsInt;
            }
        }
        public int generatorPartReward {
            get {
                return module.generator_part_reward;
            }
        }
        public CurrencyName generatorPartRewardCurrency {
            get {
                return module.GetGeneratorPartRewardCurrency();
            }
        }

        /// <summary>
        /// With a checkpoint passed, the player falls back a fixed number of floors but never below
        /// 1; for example a drop of 5 sends floor 23 to 18 and floor 3 to 1. Without a checkpoint
        /// the run restarts at floor 1.
        /// </summary>
        public int GetNewFloorAfterLoss() {
            if(passedCheckpoint) {
                return Mathf.Max(1, round - floorDropWhenLosing);
            }
            return 1;
        }
        /// <summary>
        /// With a checkpoint, keeps half of the larger of the tower storage's in-memory score and
        /// the stored score, so this needs towerStorage to have been announced. The stored score is
        /// halved by integer division, so 1001 becomes 500. Without a checkpoint the score is 0.
        /// </summary>
        public long GetScoreAfterLoss() {
            if(passedCheckpoint) {
                if(towerStorage.ScoreCurrentMemory != score && towerStorage.ScoreCurrentMemory > score) { // Score for when stopping mid-air
                    return Convert.ToInt64(towerStorage.ScoreCurrentMemory / 2);
                }
                return Convert.ToInt64(score / 2);
            }
            return 0;
        }
        /// <summary>
        /// Counts the generator floors (multiples of 4) strictly below newRound, capped at
        /// maxGeneratorParts. For example newRound 18 gives floor(17 / 4) = 4 and newRound 4 gives
        /// 0.
        /// </summary>
        public int GetGeneratorPartsAfterLoss(int newRound) {
            return Mathf.Clamp((int)Mathf.FloorToInt(((float)((newRound - 1)) / 4f)), 0, maxGeneratorParts);
        }
        /// <summary>
        /// Writes -1 directly, bypassing the setter, so there is no clamp to 0 and no
        /// PowerValueUpdated event.
        /// </summary>
        public void ResetHealthAfterLoss() {
            // When starting the attempt, round is 1, which means that the last pack (or the first one if never purchased) is applied, which is what we want
            if(localDocument != null) {
                localDocument[basementHealthPointsKey].AsInt = -1;
            }
        }

        /// <summary>
        /// For example 15 of 20 gives 75; the unset value -1 would give a negative percentage,
        /// which Max raises to 0.
        /// </summary>
        public float GetPowerPercentage() {
            return Mathf.Max(0, (healthPoints == 0) ? 0 : (100f * healthPoints) / maxHealthPoints); // Math.Max shouldn't be needed but oh well...
        }

        /// <summary>
        /// Wipes the run but keeps the best floor and the skin. The skin is read before the wipe,
        /// so this throws outside an active or post-event basement. It also needs cil to be set,
        /// and it removes the server copy only when one exists. Setting cleared first stops later
        /// SendDataToCIL calls from sending the emptied state back.
        /// </summary>
        public void Clear() {
            cleared = true;
            int bestRound = this.bestRound;
            EventSkin skin = eventSkin;
            localDocument = JSON.Parse("{}");
            localDocument[basementBestFloorKey].AsInt = bestRound;
            localDocument[basementEventSkin].AsInt = (int)skin;
            UpdateTimestamp();
            saveBackupEvent.Trigger();
            
            JSONNode currentServerData = cil.currentDocument.projectCustomDataFields[cilDocumentKey];
            if(currentServerData != null) {
                EventBus.Instance.Publish(new CilEventChannel.RemoveCustomData(cilDocumentKey, false));
            }
        }

        /// <summary>
        /// These floors match where GetNumberOfTypesForRound first offers each card: lamp 1,
        /// charger 2, battery 3, generator 4.
        /// </summary>
        public int GetFloorUnlockForItem(InventoryItem item) {
            switch(item) {
                case InventoryItem.Lamp:
                    return 1;
                case InventoryItem.Battery:
                    return 3;
                case InventoryItem.Generator:
                    return 4;
                case InventoryItem.Charger:
                    return 2;
                case InventoryItem.PowerLoss:
                    return 2;
                case InventoryItem.Checkpoint:
                    return 20;
            }
            throw new UnityException("Unknown inventory item " + item.ToString() + "!");
        }

        /// <summary>
        /// Only the three upgradable items have values; any other item throws.
        /// </summary>
        public int GetUpgradeValue(InventoryItem item) {
            switch(item) {
                case InventoryItem.Lamp:return module.lamp_upgrade;
                case InventoryItem.Charger:return module.charger_upgrade;
                case InventoryItem.Battery:return module.battery_upgrade;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the next floor at which GetNumberOfTypesForRound raises the battery count; for
        /// example floor 6 gives 9. From floor 18 on the count no longer rises, and the result
        /// stays 0.
        /// </summary>
        public int GetFloorForAditionalBattery() {
            int currentFloor = round;
            int floorForBattery = 0;
            if(currentFloor < 3) {
                floorForBattery = 3;
            }
            if(currentFloor >= 3 && currentFloor < 5) {
                floorForBattery = 5;
            }
            if(currentFloor >= 5 && currentFloor < 9) {
                floorForBattery = 9;
            }
            if(currentFloor >= 9 && currentFloor < 11) {
                floorForBattery = 11;
            }
            if(currentFloor >= 11 && currentFloor < 14) {
                floorForBattery = 14;
            }
            if(currentFloor >= 14 && currentFloor < 18) {
                floorForBattery = 18;
            }

            return floorForBattery;
        }

        public int GetScrapsForScore(long score) {
            return module.GetScrapsFromScore(score);
        }

        /// <summary>
        /// Order matters: round is set first, so generator parts and the multiplier follow the new
        /// floor, and the score is halved from the value stored before the reset. Example:
        /// checkpoint passed, floor 23 and a drop of 5 give floor 18, four generator parts if the
        /// cap allows, multiplier 18, full power and an unlocked charger.
        /// </summary>
        public void Reset() {
            towerSeed = GetNewTowerSeed();
            round = GetNewFloorAfterLoss();
            score = GetScoreAfterLoss();
            generatorParts = GetGeneratorPartsAfterLoss(round);
            ResetHealthAfterLoss();

            multiplier = round;
            upgradeToken = false;
            scrapsPayedOut = false;
            chargerUnlocked = false;
            lastPurchasedPowerPackageValue = 0;
            // If you lose and get taken to the last checkpoint, you don't go to the floor where you were but the one you unlocked + 1
            // We need to manually set the health based on the new floor in that case (or if you finish a floor that will also make power defined)
            if(round > 1) {
                healthPoints = maxHealthPoints;
                if(round > 2) {
                    chargerUnlocked = true;
                }
            }
            SaveAndSync();
        }

        /// <summary>
        /// Without a valid server time the stored timestamp is left unchanged, so edits made before
        /// the timestamp manager arrives do not make the local copy look newer than the server's.
        /// </summary>
        private void UpdateTimestamp() {
            if(timestampManager != null && timestampManager.HasValidTimestamp()) {
                localDocument[basementTimestampKey].AsInt = timestampManager.GetServerTimestamp();
            }
        }

        public bool HasValidUpgrade() {
            int nextFloor;
            InventoryItem item;
            return HasValidUpgrade(out nextFloor, out item);
        }

        /// <summary>
        /// Checks lamp, then charger, then battery; the first item whose cap is at or below the
        /// current floor is reported with nextFloorUpgrade set to the current floor. Otherwise it
        /// returns false with the lowest cap, ties going to lamp, then charger. Example: floor 5
        /// with caps 7, 6 and 9 gives false, floor 6 and Charger.
        /// </summary>
        public bool HasValidUpgrade(out int nextFloorUpgrade, out InventoryItem upgradableItem) {
            int lampCap = upgradeManager.GetFloorCap(InventoryItem.Lamp);
            if(round >= lampCap) {
                nextFloorUpgrade = round;
                upgradableItem = InventoryItem.Lamp;
                return true;
            }
            int chargerCap = upgradeManager.GetFloorCap(InventoryItem.Charger);
            if(round >= chargerCap) {
                nextFloorUpgrade = round;
                upgradableItem = InventoryItem.Charger;
                return true;
            }
            int batteryxCap = upgradeManager.GetFloorCap(InventoryItem.Battery);
            if(round >= batteryxCap) {
                nextFloorUpgrade = round;
                upgradableItem = InventoryItem.Battery;
                return true;
            }

            nextFloorUpgrade = Mathf.Min(lampCap, chargerCap, batteryxCap);
            if(nextFloorUpgrade == lampCap) {
                upgradableItem = InventoryItem.Lamp;
            } else if(nextFloorUpgrade == chargerCap) {
                upgradableItem = InventoryItem.Charger;
            } else {
                upgradableItem = InventoryItem.Battery;
            }
            return false;
        }

        /// <summary>
        /// True only on floor 4 when no generator was found this round, the lamp can no longer be
        /// upgraded and the charger still can.
        /// </summary>
        public bool IsSecondPowerShopScenarioOne() {
            if(round == 4) {
                if(!BasementPowerManager.Instance.HasFoundItemThisRound(InventoryItem.Generator) && !upgradeManager.CanUpgrade(InventoryItem.Lamp, round) && upgradeManager.CanUpgrade(InventoryItem.Charger, round)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only on floor 8 when no generator was found this round and only the battery can
        /// still be upgraded.
        /// </summary>
        public bool IsSecondPowerShopScenarioTwo() {
            if(round == 8) {
                if(!BasementPowerManager.Instance.HasFoundItemThisRound(InventoryItem.Generator) && !upgradeManager.CanUpgrade(InventoryItem.Lamp, round) && !upgradeManager.CanUpgrade(InventoryItem.Charger, round) && upgradeManager.CanUpgrade(InventoryItem.Battery, round)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Either floor scenario qualifies, and so does having no upgrade available at the current
        /// floor.
        /// </summary>
        public bool IsSecondPowerShopvalid() {
            bool isSecondPowerShozevenary = IsSecondPowerShopScenarioOne();
            bool isSecondPowerShop = IsSecondPowerShopScenarioTwo();
            bool playerJustMaxed_or_shouldNot = !HasValidUpgrade();
            return isSecondPowerShozevenary || isSecondPowerShop || playerJustMaxed_or_shouldNot;
        }

        public int GetScoreBonusForNoUpgrades(int roundNumber) {
            return module.GetScoreBonusForNoUpgrades(roundNumber);
        }

        /// <summary>
        /// Only the TrickOrTreat skin turns achievements off; like eventSkin itself, this throws
        /// outside an active or post-event basement.
        /// </summary>
        public bool ShouldSendAchievements() {
            if(eventSkin == EventSkin.Basement) {
                return true;
            } else if(eventSkin == EventSkin.TrickOrTreat) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Basement runs pay in scraps and TrickOrTreat runs in candy; any other skin throws.
        /// </summary>
        public CurrencyName currency {
            get {
                if(eventSkin == EventSkin.Basement) {
                    return CurrencyName.Scraps;
                } else if(eventSkin == EventSkin.TrickOrTreat) {
                    return CurrencyName.Candy;
                }
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The speed suffix of the twelve known bundle names picks the type; any other bundle
        /// throws.
        /// </summary>
        public static EventType GetEventType(string functionalityBundle) {
            switch(functionalityBundle) {
                case "basement_1_flash":
                case "basement_2_flash":
                case "trick_or_treat_flash":
                    return EventType.Flash;
                case "basement_1_quick":
                case "basement_2_quick":
                case "trick_or_treat_quick":
                    return EventType.Quick;
                case "basement_1_regular":
                case "basement_2_regular":
                case "trick_or_treat_regular":
                    return EventType.Regular;
                case "basement_1_slow":
                case "basement_2_slow":
                case "trick_or_treat_slow":
                    return EventType.Slow;
            }
            throw new NotImplementedException(functionalityBundle + " is not a Basement event!");
        }

        /// <summary>
        /// The trick-or-treat check runs before the generic basement check, so a bundle matching
        /// both gets the TrickOrTreat skin.
        /// </summary>
        public static EventSkin GetEventSkin(string functionalityBundle) {
            if(DashboardEventsBundles.IsTrickOrTreatEvent(functionalityBundle)) {
                return EventSkin.TrickOrTreat;
            } else if(DashboardEventsBundles.IsBasementEvent(functionalityBundle)) {
                return EventSkin.Basement;
            } else {
                throw new UnityException("Trying to get EventSkin for non-basement event!");
            }
        }
        /// <summary>
        /// The scraps check runs before the generic basement check, so a scraps basement bundle
        /// gets the Scraps style.
        /// </summary>
        public static UpgradeStyle GetUpgradeStyle(string functionalityBundle) {
            if(DashboardEventsBundles.IsBasementWithScrapsEvent(functionalityBundle)) {
                return UpgradeStyle.Scraps;
            } else if(DashboardEventsBundles.IsBasementEvent(functionalityBundle)) {
                return UpgradeStyle.GeneratorParts;
            } else {
                throw new UnityException("Trying to get UpgradeStyle for non-basement event!");
            }
        }
    
        /// <summary>
        /// Bypasses the setter, so no NewBestFloorReached event is published and the timestamp is
        /// not stamped.
        /// </summary>
        public void ResetBestRound() {
            localDocument[basementBestFloorKey].AsInt = Int32.MinValue;
        }

        /// <summary>
        /// Marks the active dashboard event complete only if this run belongs to it, judged by
        /// slug, and it is not already completed by the user; it needs a dashboard events manager
        /// with an active event.
        /// </summary>
        private void SetDashboardEventComplete() {
            DashboardEvent activeEvent = dashboardEventsManager.GetActiveEvent();

            // If user started a basement attempt from an older event (because the current at some point became the previous one) and is
            // still viewing the older event basement attempt, once the user completes it, it should be set as complete for the old event instead
            // of the current one.
            if(activeEvent.slug != eventSlug) {
                return;
            }

            if(!activeEvent.IsEventCompletedByUser()) {
                activeEvent.SetUserHasSeenComplete(true);
                activeEvent.SetEventComplete(true, true);
            }
        }
    }
}
