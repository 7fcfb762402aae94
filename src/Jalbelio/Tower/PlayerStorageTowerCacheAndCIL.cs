/*
 * Keeps the tower player's progress in one JSON document, backs it up to PlayerPrefs and pushes a
 * merged copy into the CIL document's "custom_data" field. Each property reads and writes its own
 * key in localDocument, and every setter ends in SaveAndSync, which starts the PlayerPrefs backup
 * and then SendDataToCIL. SendDataToCIL does nothing until the CILManager has been received over
 * the event bus. When the device flags are reset, ShouldResetLocalStats compares the local and
 * server tower fields, and a difference makes UpdateLocalDataFromCilDocument overwrite local data
 * with the server copy. CheckAndUpgradeVersion runs after each load to migrate documents whose
 * version is missing (-1).
 */
using System;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.Tower
{
    /**
   * Saves data in a local "document" - same structure as a CIL document  
   * 
   * Handles merges of local data with cil data.
   */
    public class PlayerStorageTowerCacheAndCIL : PlayerStorageTowerBase
    {
        /// <summary>
        /// Version written by CheckAndUpgradeVersion after migration, and the default for
        /// "tower_storage_version" when a CIL document lacks it; matching it means no upgrade runs.
        /// </summary>
        public const int currentStorageVersion = 1;

        /// <summary>
        /// The stored shuffle type while no shuffle is stored: a value of no ShuffleType.
        /// </summary>
        private const ShuffleModel.ShuffleType NoShuffleType = (ShuffleModel.ShuffleType)(-1);

        /// <summary>
        /// Stays null until the provider event delivers the manager; SendDataToCIL returns early
        /// while it is null, so saves before that reach only PlayerPrefs.
        /// </summary>
        protected CILManager cil;
        /// <summary>
        /// Holds all persisted tower keys; it is replaced wholesale by LoadFromLocalCache and
        /// filled key by key by UpdateLocalDataFromCilDocument.
        /// </summary>
        protected JSONNode localDocument = JSON.Parse("{}");

        /// <summary>
        /// Writes the serialized localDocument to PlayerPrefs; SaveAndSync triggers it instead of
        /// writing PlayerPrefs on every property set.
        /// </summary>
        private ThrottleCallback saveBackupEvent;

        /// <summary>
        /// Name of the field inside CILDocument.projectFields that holds this class's tower data,
        /// both when reading server data and when building the outgoing copy.
        /// </summary>
        public const string cilDocumentKey = "custom_data";

        /// <summary>
        /// The order here matters: the backup callback must exist before LoadFromLocalCache,
        /// because loading sets ScoreCurrentMemory, whose setter calls SaveAndSync and triggers
        /// this callback.
        /// </summary>
        public PlayerStorageTowerCacheAndCIL()
        {
            saveBackupEvent = new DebounceCallback(() =>
            {
                // Same PlayerPrefs key that LoadFromLocalCache checks and parses; both must change
                // together or saved progress is lost on the next start.
                PlayerPrefs.SetString("temp_key_stor", localDocument.ToString());
            }, "SaveAndSync");
            saveBackupEvent.throttleTime = 0.2f;

            // True only when the PlayerPrefs key already existed, which CheckAndUpgradeVersion
            // reads as "not a new user".
            bool hasLocalData = LoadFromLocalCache();

            // Runs on the loaded cache; a device with no backup skips the multiplier migration but
            // still gets version 1 stamped.
            CheckAndUpgradeVersion(!hasLocalData);

           
            // Until this fires, SendDataToCIL returns early.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) => {
                cil = ev.instance;
            });
            // Offers this instance to anyone requesting a PlayerStorageTowerBase provider.
            EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(
                new StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>(this));

            EventBus.Instance.AddListener<CilEventChannel.NewIdentity>(this, AtNewIdentity);
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, AtResetFlags);
            EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, AtDocumentUpdate);
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, AtRankUpdate);

            // Multiplier currency grants are added to ScoreMultiplier; the setter floors the
            // result at 1, so with 3 stored and a quantity of -5 the stored value becomes 1, and
            // the event carries old 3 and new 1.
            EventBus.Instance.AddListener<Currencies.CurrenciesChannel.UpdateCurrencyByName>(this, (e) => {
                if (e.currency == Currencies.CurrencyName.Multiplier)
                {
                    int oldValue = ScoreMultiplier;
                    ScoreMultiplier += e.quantity;
                    EventBus.Instance.Publish(new TowerChannel.MultiplierUpdated(oldValue, ScoreMultiplier, true));
                }
            });
        }

        /// <summary>
        /// A non -1 result from OverrideTowerSeed wins; -1 means there is no override, and the base
        /// seed generator is used.
        /// </summary>
        public override int GetNewTowerSeed()
        {
            int overrideSeed = OverrideTowerSeed();
            if (overrideSeed != (-1))
            {
                return overrideSeed;
            }

            return base.GetNewTowerSeed();
        }

        #region properties

        /// <summary>
        /// Kept only in memory and never written to localDocument; LoadFromLocalCache sets it from
        /// the cached "score".
        /// </summary>
        private long _scoreCurrentMemory = 0;
        public override long ScoreCurrentMemory
        {
            get { return _scoreCurrentMemory; }
            set
            {
                // Negative scores are clamped to 0. When the result beats ScoreAllTimeHigh, that
                // setter performs the save, so only one branch calls SaveAndSync.
                _scoreCurrentMemory = Math.Max(0L, value);

                // verifica se é HighScore e salva automaticamente se for
                if (_scoreCurrentMemory > ScoreAllTimeHigh)
                    ScoreAllTimeHigh = value;
                else
                    SaveAndSync();
            }
        }

        public override long ScoreCurrentCache
        {
            get
            {
                // SimpleJSON returns a placeholder that equals null for a missing key; assigning
                // to it adds the key, so the getter stores the default 0 without saving.
                if (localDocument["score"] == null)
                {
                    localDocument["score"].AsLong = 0L;
                    return 0L;
                }
                return localDocument["score"].AsLong;
            }
            set {
                // Negative values are clamped to 0 before storing.
                localDocument["score"].AsLong = Math.Max(0L, value);
                SaveAndSync();
            }
        }

        public override long ScoreAllTimeHigh
        {
            get
            {
                if (localDocument["score_high"] == null)
                {
                    localDocument["score_high"].AsLong = 0L;
                    return 0L;

                }
                return localDocument["score_high"].AsLong;
            }
            set {
                // The event is published before the write, so it receives the new value and the
                // still-stored previous value.
                EventBus.Instance.Publish (new PlayerPropertiesChannel.NewScoreAllTimeHigh (value, localDocument ["score_high"].AsLong)); 
                localDocument["score_high"].AsLong = value;
                SaveAndSync();
            }
        }

        public override long ScoreLifetimeSumCache
        {
            get
            {
                if (localDocument["score_sum"] == null)
                {
                    localDocument["score_sum"].AsLong = 0L;
                    return 0L;
                }
                return localDocument["score_sum"].AsLong;
            }
            set {
                localDocument["score_sum"].AsLong = value;
                SaveAndSync();
            }
        }

        public override long ScoreThisRound { get; set; }

        /// <summary>
        /// The setter only accepts true: setting false leaves the stored value unchanged, so
        /// through this property the flag can be raised but not cleared.
        /// </summary>
        public override bool HallOfFameTournament
        {
            get
            {
                if (localDocument["hall_of_fame"] == null)
                {
                    localDocument["hall_of_fame"].AsBool = false;
                    return false;
                }
                return localDocument["hall_of_fame"].AsBool;
            }
            set
            {
                if (value)
                {
                    localDocument["hall_of_fame"].AsBool = value;
                    SaveAndSync();
                }
            }
        }

        public override bool RateUsSeenByClient
        {
            get { 
                if (localDocument["rate_us_seen"] == null)
                {
                    localDocument["rate_us_seen"].AsBool = false;
                    return false;
                }
                return localDocument["rate_us_seen"].AsBool;
            }
            set {
                localDocument["rate_us_seen"].AsBool = value;
                SaveAndSync();
            }
        }

        public override int RoundCurrent
        {
            get
            {
                if (localDocument["round"] == null)
                {
                    // Missing rounds default to 1, and the getter also floors any stored value
                    // below 1 to 1, while the setter stores the value unclamped.
                    localDocument["round"].AsInt = 1;
                    return 1;
                }
                return Mathf.Max(1, localDocument["round"].AsInt);
            }
            set {
                localDocument["round"].AsInt = value;

                // verifica se é HighFloor e salva automaticamente se for
                if (value > RoundAllTimeHigh)
                    RoundAllTimeHigh = value;
                else
                    SaveAndSync();
            }
        }

        public override int RoundAllTimeHigh
        {
            get
            {
                if (localDocument["round_high"] == null)
                {
                    localDocument["round_high"].AsInt = 1;
                    return 1;
                }
                return localDocument["round_high"].AsInt;
            }
            set {
                // Publishes new and previous high before the previous value is overwritten.
                EventBus.Instance.Publish (new PlayerPropertiesChannel.NewRoundAllTimeHigh (value, localDocument ["round_high"].AsInt));                
                localDocument["round_high"].AsInt = value;
                SaveAndSync();
            }
        }

        public override int RoundStarted
        {
            get
            {
                if (localDocument["round_started"] == null)
                    localDocument["round_started"].AsInt = 0;
                
                return localDocument["round_started"].AsInt;
            }
            set {
                // Negative values are stored as 0.
                localDocument["round_started"].AsInt = Mathf.Max(0, value);
                SaveAndSync();
            }
        }

        public override int TotalRoundsPlayed
        {
            get
            {
                if (localDocument["total_rounds_played"] == null)
                    localDocument["total_rounds_played"].AsInt = 0;
                return localDocument["total_rounds_played"].AsInt;
            }
            set
            {
                // Only increases are accepted: with 10 stored, setting 8 is ignored and setting 12
                // stores and saves. The same rule holds for the other lifetime totals below.
                if (value != localDocument["total_rounds_played"].AsInt && value > localDocument["total_rounds_played"].AsInt)
                {
                    localDocument["total_rounds_played"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TowerSeed
        {
            get
            {
                // A missing seed is generated and saved at once. SaveAndSync reads TowerSeed again
                // from SendDataToCIL, but the key is set by then, so that read returns without
                // generating another seed.
                if (localDocument["tower_seed"] == null)
                {
                    this.Log("Generating new tower seed (not found)");
                    localDocument["tower_seed"].AsInt = GetNewTowerSeed();

                    SaveAndSync();
                }
                return localDocument["tower_seed"].AsInt;
            }
            set {
                localDocument["tower_seed"].AsInt = value;
                SaveAndSync();
            }
        }

        public override int ShuffleID
        {
            get
            {
                // -1 is stored as "no shuffle" when the key is missing.
                if (localDocument["shuffle_id"] == null)
                    localDocument["shuffle_id"].AsInt = -1;
                return localDocument["shuffle_id"].AsInt;
            }
            set
            {
                localDocument["shuffle_id"].AsInt = value;
                SaveAndSync();
            }
        }

        public override ShuffleModel.ShuffleType ShuffleType
        {
            get
            {
                // Missing type defaults to NoShuffleType, which is -1 cast to the enum.
                if (localDocument["shuffle_id_type"] == null)
                    localDocument["shuffle_id_type"].AsInt = (int)NoShuffleType;

                return (ShuffleModel.ShuffleType)localDocument["shuffle_id_type"].AsInt;
            }
            set
            {
                localDocument["shuffle_id_type"].AsInt = (int)value;
                SaveAndSync();
            }
        }

        /// <summary>
        /// Lower ranks are better, so the missing-value default int.MaxValue is beaten by any real
        /// rank.
        /// </summary>
        public override int RankAllTimeHigh
        {
            get {
                if (localDocument["rank_high"] == null) {
                    localDocument ["rank_high"].AsInt = int.MaxValue;
                    return int.MaxValue;
                }
                return localDocument["rank_high"].AsInt;
            }
            set
            {
                // Publishes new and previous rank before the stored value is overwritten.
                EventBus.Instance.Publish(new PlayerPropertiesChannel.NewRankAllTimeHigh(value, localDocument["rank_high"].AsInt));
                localDocument["rank_high"].AsInt = value;
                SaveAndSync();
            }
        }

        public override int ScoreMultiplier
        {
            get
            {
                if (localDocument["score_multiplier"] == null)
                {
                    localDocument["score_multiplier"].AsInt = 1;
                    return 1;
                }
                return localDocument["score_multiplier"].AsInt;
            }
            set {
                // Values below 1 are stored as 1, so the multiplier never drops to 0.
                localDocument["score_multiplier"].AsInt = Mathf.Max(1, value);
                SaveAndSync();
            }
        }

        public override int MaxScoreMultiplier
        {
            get
            {
                if (localDocument["max_score_multiplier"] == null)
                    localDocument["max_score_multiplier"].AsInt = 0;
                return localDocument["max_score_multiplier"].AsInt;
            }
            set
            {
                if (value != localDocument["max_score_multiplier"].AsInt && value > localDocument["max_score_multiplier"].AsInt)
                {
                    localDocument["max_score_multiplier"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TotalFloors
        {
            get
            {
                if (localDocument["total_floors"] == null)
                    localDocument["total_floors"].AsInt = 0;
                return localDocument["total_floors"].AsInt;
            }
            set
            {
                if (value != localDocument["total_floors"].AsInt && value > localDocument["total_floors"].AsInt)
                {
                    localDocument["total_floors"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TotalMagicUsed
        {
            get
            {
                if (localDocument["total_magic_used"] == null)
                    localDocument["total_magic_used"].AsInt = 0;
                return localDocument["total_magic_used"].AsInt;
            }
            set
            {
                if (value != localDocument["total_magic_used"].AsInt && value > localDocument["total_magic_used"].AsInt)
                {
                    localDocument["total_magic_used"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TotalReshuffleUsed
        {
            get
            {
                if (localDocument["total_reshuffle_used"] == null)
                    localDocument["total_reshuffle_used"].AsInt = 0;
                return localDocument["total_reshuffle_used"].AsInt;
            }
            set
            {
                if (value != localDocument["total_reshuffle_used"].AsInt && value > localDocument["total_reshuffle_used"].AsInt)
                {
                    localDocument["total_reshuffle_used"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TotalUndoUsed
        {
            get
            {
                if (localDocument["total_undo_used"] == null)
                    localDocument["total_undo_used"].AsInt = 0;
                return localDocument["total_undo_used"].AsInt;
            }
            set
            {
                if (value != localDocument["total_undo_used"].AsInt && value > localDocument["total_undo_used"].AsInt)
                {
                    localDocument["total_undo_used"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TotalGaveUp
        {
            get
            {
                if (localDocument["total_gave_up"] == null)
                    localDocument["total_gave_up"].AsInt = 0;
                return localDocument["total_gave_up"].AsInt;
            }
            set
            {
                if (value != localDocument["total_gave_up"].AsInt && value > localDocument["total_gave_up"].AsInt)
                {
                    localDocument["total_gave_up"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TotalUnlockedItems
        {
            get
            {
                if (localDocument["total_unlocked_items"] == null)
                    localDocument["total_unlocked_items"].AsInt = 0;
                return localDocument["total_unlocked_items"].AsInt;
            }
            set
            {
                if (value != localDocument["total_unlocked_items"].AsInt && value > localDocument["total_unlocked_items"].AsInt)
                {
                    localDocument["total_unlocked_items"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int TowerStorageVersion
        {
            get
            {
                if (localDocument["tower_storage_version"] == null)
                    localDocument["tower_storage_version"].AsInt = -1;
                return localDocument["tower_storage_version"].AsInt;
            }
            set
            {
                // Like the totals, only increases are stored, so the -1 default can be raised to 1
                // but not lowered; unlike them, no save is triggered here, and the new value goes
                // out with the next SaveAndSync.
                if (value != localDocument["tower_storage_version"].AsInt && value > localDocument["tower_storage_version"].AsInt)
                    localDocument["tower_storage_version"].AsInt = value;
            }
        }

        public override int CurrentWinStreak
        {
            get
            {
                if (localDocument["current_win_streak"] == null)
                    localDocument["current_win_streak"].AsInt = 0;
                return localDocument["current_win_streak"].AsInt;
            }
            set {
                // The current streak is stored as given; a value above BestWinStreak raises the
                // best (which saves), otherwise the current value is saved. With best 4, setting 5
                // updates both, setting 3 only saves.
                localDocument["current_win_streak"].AsInt = value;
                
                if (value > BestWinStreak)
                    BestWinStreak = value;
                else
                    SaveAndSync();
            }
        }

        public override int BestWinStreak
        {
            get
            {
                if (localDocument["best_win_streak"] == null)
                    localDocument["best_win_streak"].AsInt = 0;
                return localDocument["best_win_streak"].AsInt;
            }
            set
            {
                if (value != localDocument["best_win_streak"].AsInt && value > localDocument["best_win_streak"].AsInt)
                {
                    localDocument["best_win_streak"].AsInt = value;
                    SaveAndSync();
                }
            }
        }

        public override int CurrentLoseStreak
        {
            get
            {
                if (localDocument["current_lose_streak"] == null)
                    localDocument["current_lose_streak"].AsInt = 0;
                return localDocument["current_lose_streak"].AsInt;
            }
            set
            {
                // Same pattern as the win streak, with BestLoseStreak tracking the highest current
                // losing streak.
                localDocument["current_lose_streak"].AsInt = value;

                if (value > BestLoseStreak)
                    BestLoseStreak = value;
                else
                    SaveAndSync();
            }
        }

        public override int BestLoseStreak
        {
            get
            {
                if (localDocument["best_lose_streak"] == null)
                    localDocument["best_lose_streak"].AsInt = 0;
                return localDocument["best_lose_streak"].AsInt;
            }
            set
            {
                if (value != localDocument["best_lose_streak"].AsInt && value > localDocument["best_lose_streak"].AsInt)
                {
                    localDocument["best_lose_streak"].AsInt = value;
                    SaveAndSync();
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns whether a backup existed even when parsing fails. On an exception the document
        /// falls back to an empty object, so every getter then supplies its default.
        /// </summary>
        protected bool LoadFromLocalCache()
        {
            bool hasLocalData = PlayerPrefs.HasKey("temp_key_stor");
            try
            {
                localDocument = JSON.Parse(PlayerPrefs.GetString("temp_key_stor", "{}"));
                // Loads the cached score into the in-memory score; going through the setter may
                // also raise ScoreAllTimeHigh and triggers a save.
                ScoreCurrentMemory = ScoreCurrentCache;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                localDocument = JSON.Parse("{}");
            }

            return hasLocalData;
        }

        /// <summary>
        /// The PlayerPrefs backup comes first, then the CIL copy; the CIL step is skipped silently
        /// while no CIL data is available.
        /// </summary>
        protected void SaveAndSync()
        {
			saveBackupEvent.Trigger ();
            SendDataToCIL();
        }

        protected void CheckAndUpgradeVersion(bool isNewUser)
        {
            // -1 is what the getter writes when "tower_storage_version" is missing, so a document
            // with no version is treated as needing migration.
            if (TowerStorageVersion == -1)
            {
                UpdateToVersion1(isNewUser);
                TowerStorageVersion = 1;
            }
        }

        protected void UpdateToVersion1(bool isNewUser)
        {
            if (!isNewUser)
            {
                // Existing users have their multiplier recalculated from the current round and old
                // multiplier by the score module; new users keep the default of 1.
                TowerScoreMHModule scoreModule = BelriLin.GetMHModule<TowerScoreMHModule>();
                int oldMultiplier = ScoreMultiplier;
                ScoreMultiplier = scoreModule.GetRelativeMultiplier(RoundCurrent, ScoreMultiplier);

                this.Log("Found old score multiplier before reset" + oldMultiplier + " , upgraded to " + ScoreMultiplier);
            }
        }

        protected void AtDocumentUpdate(CilEventChannel.DocumentUpdate ev)
        {
        }

        private void AtResetFlags(CilEventChannel.ResetDeviceFlags e)
        {
            // Collects whether either the tower data or the basement data was replaced, so
            // listeners of FinishedResettingDeviceFlags know whether to refresh.
            bool needsResetSobreInt = false;
            if (ShouldResetLocalStats(e.oldCilDocument, e.newCilDocument))
            {
                UpdateLocalDataFromCilDocument(e.newCilDocument);
                needsResetSobreInt = true;
            }
            else
            {
                needsResetSobreInt = false;
            }

            // Verifica se o player storage do basement precisa resetar a interface
            Basement.BasementMHModule basementMHModule = BelriLin.GetMHModule<Basement.BasementMHModule>();

            // só entra se tiver o MODULO DE basement ATIVADO   
            if (basementMHModule != null && basementMHModule.enabled.AsBool)
            {
                // The basement storage is only consulted when its module exists and is enabled,
                // and it decides its own reset with the same old and new documents.
                if (Basement.BasementPlayerStorage.Instance != null && Basement.BasementPlayerStorage.Instance.ShouldResetLocalStats(e.oldCilDocument, e.newCilDocument))
                {
                    needsResetSobreInt = true;
                    Basement.BasementPlayerStorage.Instance.UpdateLocalDataFromCilDocument(e.newCilDocument, e.isFromIdentitySwitch);
                }
            }
            EventBus.Instance.Publish(new CilEventChannel.FinishedResettingDeviceFlags(needsResetSobreInt, e.newCilDocument));
        }

        private void UpdateLocalDataFromCilDocument(Jalbelio.CIL.CILDocument newCilDocument)
        {
            // With no document or no project fields, the local data is left untouched.
            if (newCilDocument == null || newCilDocument.projectFields == null)
                return;

            Logger.Info("PlayerStorageTowerCacheAndCIL: UpdateLocalDataFromCilDocument");

            // A missing "custom_data" field is treated as an empty object, so every key below
            // takes its default value.
            JSONNode newCilDocWithDefaults = newCilDocument.projectFields[cilDocumentKey] == null ? JSON.Parse("{}") : newCilDocument.projectFields[cilDocumentKey];

            // Every key is overwritten from the server copy or its default; the writes go straight
            // to localDocument without calling SaveAndSync.
            localDocument["tower_storage_version"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "tower_storage_version", currentStorageVersion);
            localDocument["score_high"].AsLong = JSONHelper.HelperGetLongValue(newCilDocWithDefaults, "score_high", 0L);
            localDocument["score_sum"].AsLong = JSONHelper.HelperGetLongValue(newCilDocWithDefaults, "score_sum", 0L);
            localDocument["round_high"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "round_high", 1);
            localDocument["rank_high"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "rank_high", int.MaxValue);
            localDocument["hall_of_fame"].AsBool = JSONHelper.HelperGetBoolValue(newCilDocWithDefaults, "hall_of_fame", false);
            localDocument["max_score_multiplier"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "max_score_multiplier", 0);
            localDocument["total_floors"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_floors", 0);
            localDocument["total_magic_used"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_magic_used", 0);
            localDocument["total_rounds_played"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_rounds_played", 0);
            localDocument["total_undo_used"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_undo_used", 0);
            localDocument["total_gave_up"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_gave_up", 0);
            localDocument["total_unlocked_items"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_unlocked_items", 0);
            localDocument["shuffle_id"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "shuffle_id", -1);
            localDocument["shuffle_id_type"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "shuffle_id_type", (int)NoShuffleType);
            localDocument["rate_us_seen"].AsBool = JSONHelper.HelperGetBoolValue(newCilDocWithDefaults, "rate_us_seen", false);
            // GetNewTowerSeed is evaluated as the default argument even when the server has a
            // seed; a stored -1 is also replaced with a fresh seed.
            localDocument["tower_seed"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "tower_seed", GetNewTowerSeed());
            if (localDocument ["tower_seed"].AsInt == -1) {
                localDocument["tower_seed"].AsInt = GetNewTowerSeed();
            }
            localDocument["round"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "round", 1);
            localDocument["score"].AsLong = JSONHelper.HelperGetLongValue(newCilDocWithDefaults, "score", 0L);
            localDocument["score_multiplier"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "score_multiplier", 1);
            localDocument["current_win_streak"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "current_win_streak", 0);
            localDocument["current_lose_streak"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "current_lose_streak", 0);
            localDocument["best_win_streak"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "best_win_streak", 0);
            localDocument["best_lose_streak"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "best_lose_streak", 0);
            localDocument["total_reshuffle_used"].AsInt = JSONHelper.HelperGetIntValue(newCilDocWithDefaults, "total_reshuffle_used", 0);

            // Migration runs again on the replaced data; since the version default here is
            // currentStorageVersion, it only does so when the server stored -1.
            CheckAndUpgradeVersion(newCilDocument.isNewUser);
        }

        private void SendDataToCIL()
        {
            // Without a manager or loaded CIL data there is nothing to merge into.
            if (cil == null || cil.HasData() == false) {
                return;
            }

            // The server's "custom_data" is deep-copied so that the original stays available below
            // for comparison, and keys this class does not write carry over from the copy.
            JSONClass cilDocWithDefault = cil.currentDocument.projectFields[cilDocumentKey] == null
                ? JSON.Parse("{}").AsObject : cil.currentDocument.projectFields[cilDocumentKey].AsObject;
            JSONNode newDocWithData = JSONHelper.DeepCopy(cilDocWithDefault);

            // Reading through the properties instead of localDocument supplies defaults for
            // missing keys, and those defaults are also written into localDocument.
            newDocWithData["tower_seed"].AsInt = TowerSeed;
            newDocWithData["shuffle_id"].AsInt = ShuffleID;
            newDocWithData["shuffle_id_type"].AsInt = (int)ShuffleType;
            newDocWithData["round"].AsInt = RoundCurrent;
            newDocWithData["score_multiplier"].AsInt = ScoreMultiplier;
            newDocWithData["current_win_streak"].AsInt = CurrentWinStreak;
            newDocWithData["current_lose_streak"].AsInt = CurrentLoseStreak;
            newDocWithData["score"].AsLong = ScoreCurrentCache;
            newDocWithData["tower_storage_version"].AsInt = TowerStorageVersion;
            newDocWithData["score_high"].AsLong = ScoreAllTimeHigh;
            newDocWithData["score_sum"].AsLong = ScoreLifetimeSumCache;
            newDocWithData["round_high"].AsInt = RoundAllTimeHigh;
            newDocWithData["rank_high"].AsInt = RankAllTimeHigh;
            newDocWithData["hall_of_fame"].AsBool = HallOfFameTournament;
            newDocWithData["max_score_multiplier"].AsInt = MaxScoreMultiplier;
            newDocWithData["total_floors"].AsInt = TotalFloors;
            newDocWithData["total_magic_used"].AsInt = TotalMagicUsed;
            newDocWithData["total_rounds_played"].AsInt = TotalRoundsPlayed;
            newDocWithData["total_undo_used"].AsInt = TotalUndoUsed;
            newDocWithData["total_gave_up"].AsInt = TotalGaveUp;
            newDocWithData["total_unlocked_items"].AsInt = TotalUnlockedItems;
            newDocWithData["best_win_streak"].AsInt = BestWinStreak;
            newDocWithData["best_lose_streak"].AsInt = BestLoseStreak;
            newDocWithData["rate_us_seen"].AsBool = RateUsSeenByClient;
            newDocWithData["total_reshuffle_used"].AsInt = TotalReshuffleUsed;

            PlayerPropertiesChannel.TowerServerDataUpdated ev =
                new PlayerPropertiesChannel.TowerServerDataUpdated(cilDocumentKey, newDocWithData);

            // Each flag compares the server copy with the merged copy for one key, so the event
            // tells listeners which values changed.
            ev.newBestRank = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData,"rank_high");
            ev.newBestFloor = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "round_high");
            ev.newBestScore = JSONHelper.CheckNewLongValue(cilDocWithDefault, newDocWithData, "score_high");
            ev.newMaxScoreMultiplier = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "max_score_multiplier");
            ev.newTotalFloors = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_floors");
            ev.newTotalMagicUsed = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_magic_used");
            ev.newTotalRoundsPlayed = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_rounds_played");
            ev.newTotalUndoUsed = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_undo_used");
            ev.newTotalGaveUp = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_gave_up");
            ev.newTotalUnlockedItems = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_unlocked_items");
            ev.newShuffleId = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "shuffle_id");
            ev.currentWinStreak = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "current_win_streak");
            ev.bestWinStreak = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "best_win_streak");
            ev.currentLoseStreak = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "current_lose_streak");
            ev.bestLoseStreak = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "best_lose_streak");
            ev.newTotalReshuffleUsed = JSONHelper.CheckNewIntValue(cilDocWithDefault, newDocWithData, "total_reshuffle_used");

            // se espelho do localStorage (que combina o CIL com alterações locais) diferente
            bool storageMirrorIsDifferent = ev.HasChanged() ||

                newDocWithData["tower_seed"].AsInt != cilDocWithDefault["tower_seed"].AsInt ||
                newDocWithData["round"].AsInt != cilDocWithDefault["round"].AsInt ||
                newDocWithData["score_multiplier"].AsInt != cilDocWithDefault["score_multiplier"].AsInt ||
                newDocWithData["score"].AsLong != cilDocWithDefault["score"].AsLong;

            if (storageMirrorIsDifferent)
            {
                EventBus.Instance.Publish(ev);
            }

        }

        public override bool ShouldResetLocalStats(CILDocument localDocument, CILDocument serverDocument)
        {
            // A missing local document always forces a reset.
            if (localDocument == null)
            {
                this.Log("ShouldResetLocalStats true - no local data");
                return true;
            }

            if (localDocument != null)
            {
                // A failed or missing document, or one with no "custom_data", is treated as an
                // empty object.
                JSONNode localTowerDoc = localDocument == null || localDocument.success == false || localDocument.projectFields[cilDocumentKey] == null
                    ? JSON.Parse("{}") : localDocument.projectFields[cilDocumentKey];

                JSONNode serverTowerDoc = serverDocument == null || serverDocument.success == false || serverDocument.projectFields[cilDocumentKey] == null
                    ? JSON.Parse("{}") : serverDocument.projectFields[cilDocumentKey];

                // A reset is only considered when the server holds all five run keys; if any is
                // missing, the local run is kept.
                if (serverTowerDoc["tower_seed"] != null
                && serverTowerDoc["round"] != null
                && serverTowerDoc["score"] != null
                && serverTowerDoc["score_multiplier"] != null
                && serverTowerDoc["shuffle_id"] != null)
                {

                    // A key missing locally counts as different. For example, server round 5 and
                    // local round 4 give true; all five equal gives false.
                    bool seedIsEqual = localTowerDoc["tower_seed"] != null && localTowerDoc["tower_seed"].AsInt == serverTowerDoc["tower_seed"].AsInt;
                    bool roundIsEqual = localTowerDoc["round"] != null && localTowerDoc["round"].AsInt == serverTowerDoc["round"].AsInt;
                    bool scoreIsEqual = localTowerDoc["score"] != null && localTowerDoc["score"].AsLong == serverTowerDoc["score"].AsLong;
                    bool scoreMultIsEqual = localTowerDoc["score_multiplier"] != null && localTowerDoc["score_multiplier"].AsInt == serverTowerDoc["score_multiplier"].AsInt;
                    bool shuffleIDisEqual = localTowerDoc["shuffle_id"] != null && localTowerDoc["shuffle_id"].AsInt == serverTowerDoc["shuffle_id"].AsInt;
                    if (!seedIsEqual || !roundIsEqual || !scoreIsEqual || !scoreMultIsEqual || !shuffleIDisEqual)
                    {
                        this.Log("ShouldResetLocalStats true - something is different");
                        return true;
                    }
                }
            }

            this.Log("ShouldResetLocalStats false - nothing is changed");
            return false;
        }

        protected void AtNewIdentity(CilEventChannel.NewIdentity ev)
        {
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call fails to compile.
        /// </summary>
        [Obsolete("Do not use this method, merges with cil chose one or the other, do not compare values!", true)]
        private int MergeIntValuesFromServer(JSONNode cilDoc, JSONNode localDoc, string key, bool fromServer)
        {
            // A missing or zero server value falls back to the local value, or to
            // GetDefaultIntMergeValue when the local value is missing or zero too.
            if (cilDoc == null || cilDoc[key] == null || cilDoc[key].AsInt == 0)
            {
                if (localDoc[key] == null || localDoc[key] == 0)
                {
                    this.Log("Generating new " + key + " (local or remote not found)");
                    return GetDefaultIntMergeValue(key);
                }
                else
                    return localDoc[key].AsInt;
            }
            else
            {
                if (localDoc[key] == null)
                {
                    this.Log("Using " + key + " from CIL (local not found). New value = " + cilDoc[key].AsInt);
                    return cilDoc[key].AsInt;
                }
                else if (cilDoc[key].AsInt != localDoc[key].AsInt)
                {
                    // When both are present and differ, fromServer picks the server value,
                    // otherwise the local one.
                    if (fromServer)
                    {
                        this.Log("Using " + key + " from CIL (overwrite local). New value = " + cilDoc[key].AsInt);
                        return cilDoc[key].AsInt;
                    }
                    else
                    {

                        this.Log("Using " + key + " from local (overwrite remote). New value = " + localDoc[key].AsInt);
                        return localDoc[key].AsInt;
                    }
                }
                else // cilDoc[key].AsInt == localDoc[key].AsInt
                    return localDoc[key].AsInt;
            }
        }

        /// <summary>
        /// Supplies defaults only for the run keys; any other key throws a UnityException.
        /// </summary>
        public int GetDefaultIntMergeValue(string documentKey)
        {
            switch (documentKey)
            {
                case "tower_seed":
                    return GetNewTowerSeed();
                case "round":
                case "score_multiplier":
                    return 1;
                case "score":
                case "current_win_streak":
                case "current_lose_streak":
                    return 0;
                default:
                    throw new UnityException("Unknown default value for " + documentKey + "!");
            }
        }

        protected void AtRankUpdate(LeaderboardChannel.RankUpdate ev)
        {
            // Only tower leaderboard updates that have ranks and include the user are used.
            if (!LeaderboardTypes.IsTOWType(ev.type) || !ev.latest.HasRanks() || !ev.latest.UserIsInLeaderboard())
                return;


            var userRank = ev.latest.GetUserRow(ev.latest.serverRanks);
            // A smaller rank number is a better placing: with 50 stored, rank 30 is saved and rank
            // 70 is ignored.
            bool isHighestRank = userRank.rank < RankAllTimeHigh;
            if (isHighestRank)
                RankAllTimeHigh = userRank.rank;
        }
    }
}
