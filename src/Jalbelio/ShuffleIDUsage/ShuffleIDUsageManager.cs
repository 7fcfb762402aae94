/*
 * Tracks each game round: which shuffle was dealt, which modifiers were active, and how many magic
 * moves the user and the AI helper used. It reports a start event and a result-label event to a
 * server. The constructor loads any saved round from player prefs and subscribes to game lifecycle
 * events: StartGame creates or resumes the round and sends the start, the card and move callbacks
 * count user magic, and BeforeStopGame finishes the round, sends the label and clears storage.
 * Identity-switch flag resets and the first game after an update suppress reporting. Successful
 * replies are checked for two starts or two finishes in a row.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.BoardV2;
using System;
using System.Linq;
using Jalbelio.CIL;
using AlraVex;
using SimpleJSON;

namespace Jalbelio.ShuffleIDUsage {
    public class ShuffleIDUsageManager : Jalbelio.Base.BelriLin, IMoveCallbackListener
    {
        private const string SERVER_RESPONSE_INSERT_ERROR = "no previous event";

        [System.Serializable]
        protected class RoundData
        {
            [System.NonSerialized] public static int currentVersion = 4;

            /// <summary>
            /// Goes into the request URL path as v1. It is separate from currentVersion, which only
            /// guards local storage.
            /// </summary>
            public static int GetApiVersion()
            {
                return 1;
            }

            /// <summary>
            /// Stays -1 unless the constructor or deserialization sets it, and -1 never matches
            /// currentVersion.
            /// </summary>
            public int version = -1;
            public int shuffleId;
            public int aiHelperMagicUsed;
            public int userMagicUsed;
            public IEndGameResult gameResult; //Not serialized on purpose
            public List<int> aiHelperMoveMagicUsage;
            public List<ShuffleModifiers> shuffleModifiers;

            public RoundData(int shuffleId, int version)
            {
                this.shuffleId = shuffleId;
                this.version = version;
            }

            /// <summary>
            /// Buckets the user's magic count. Wins keep the exact count from 0 to 5 and collapse 6
            /// or more into 6p; losses keep only 0 and collapse 1 or more into 1p. Example:
            /// WonPoints with 3 magic gives win_points_3_magic, and Lost4K with 2 gives
            /// lose_4k_1p_magic. If gameResult was never set, it logs and returns an empty string.
            /// </summary>
            public string GetEndResultLabel()
            {
                string label = string.Empty;
                if (gameResult == null)
                {
                    Logger.Error("Game result not set yet!");
                    return label = string.Empty;
                }

                if (gameResult.IsAnyWin())
                {
                    if (userMagicUsed < 6)
                    {
                        if (gameResult.GetResult() == ResultType.Won4K)
                        {
                            label = "win_" + userMagicUsed + "_magic";
                        }
                        else if (gameResult.GetResult() == ResultType.WonPoints)
                        {
                            label = "win_points_" + userMagicUsed + "_magic";
                        }
                        else
                        {
                            // Any win type other than Won4K and WonPoints gets the same label as
                            // Won4K.
                            label = "win_" + userMagicUsed + "_magic";
                        }
                    }
                    else
                    {
                        if (gameResult.GetResult() == ResultType.Won4K)
                        {
                            label = "win_6p_magic";
                        }
                        else if (gameResult.GetResult() == ResultType.WonPoints)
                        {
                            label = "win_points_6p_magic";
                        }
                        else
                        {
                            label = "win_6p_magic";
                        }
                    }
                }
                else
                {
                    // userMagicUsed below 1 means zero here, so these labels always read 0.
                    if (userMagicUsed < 1)
                    {
                        if (gameResult.GetResult() == ResultType.LosePower)
                        {
                            label = "lose_event_" + userMagicUsed + "_magic";
                        }
                        else if (gameResult.GetResult() == ResultType.Lost4K)
                        {
                            label = "lose_4k_" + userMagicUsed + "_magic";
                        }
                        else
                        {
                            label = "lose_" + userMagicUsed + "_magic";
                        }
                    }
                    else
                    {
                        if (gameResult.GetResult() == ResultType.LosePower)
                        {
                            label = "lose_event_1p_magic";
                        }
                        else if (gameResult.GetResult() == ResultType.Lost4K)
                        {
                            label = "lose_4k_1p_magic";
                        }
                        else
                        {
                            label = "lose_1p_magic";
                        }
                    }
                }
                return label;
            }

            /// <summary>
            /// Returns the JSON form for logging, or an empty string if serialization throws.
            /// </summary>
            public override string ToString()
            {
                try
                {
                    return JsonUtility.ToJson(this).ToString();
                }
                catch (System.Exception e)
                {
                    Logger.Error(e.Message);
                    return string.Empty;
                }
            }
        }

        private const string roundDataPPKey = "shuffleIDUsage_roundData";
        private const string firstGameAfterUpdatePPKey = "shuffleIDUsage_firstRun";
        private const string lastServerResponseEventParameterPPKey = "shuffleIDUsage_lastServerResponse";
        /// <summary>
        /// Passed to WebRequest.Options for both sends, together with retries for
        /// retryRequestOnFail.
        /// </summary>
        private const int requestTimout = 30000;
        private const int retries = 5;

        /// <summary>
        /// Built once in the constructor and reused for every request; start and finish share the
        /// same error handler.
        /// </summary>
        private WebRequest.WebRequestCallback dataStartCallbacks;
        private WebRequest.WebRequestCallback dataFinishCallbacks;

        private IEventBus boardBus;
        private RoundData currentRoundData;
        private BaseTournamentManager tournamentManager;
        private Player localPlayer;
        private bool gameStarted;
        /// <summary>
        /// Remembers the kind of the last successful reply: an empty string after a start, "event"
        /// after a finish, or null if none was ever recorded. It is persisted, so the check spans
        /// app restarts.
        /// </summary>
        private string lastServerResponseEventParameter;

        /// <summary>
        /// Set by an identity-switch device flag reset and consumed by the next BeforeStopGame,
        /// which then skips reporting.
        /// </summary>
        private bool resetDeviceFlagsInProgress;
        /// <summary>
        /// Set when that reset rewrote this user's data. Until the next BeforeStopGame clears it,
        /// AtValidMove does not count magic.
        /// </summary>
        private bool dataChangedAfterDeviceFlagsReset;
        /// <summary>
        /// Mirrors a pref that defaults to true. It becomes false, and is persisted, at the first
        /// new round start or game finish.
        /// </summary>
        private bool isFirstGameAfterUpdate = true;

        /// <summary>
        /// Order matters: callbacks must exist before any request, and saved state is loaded before
        /// listeners can touch it. The provider event is published last so consumers receive a
        /// ready instance.
        /// </summary>
        public ShuffleIDUsageManager() {
            dataStartCallbacks = new WebRequest.WebRequestCallback(SendDataStartRequestSuccess, RequestError);
            dataFinishCallbacks = new WebRequest.WebRequestCallback(SendDataFinishRequestSuccess, RequestError);

            LoadFromStorage();
            AddListeners();

            EventBus.Instance.Publish(new ProviderRequestAsync<ShuffleIDUsageManager>(this));
        }

        /// <summary>
        /// Any load or parse error leaves currentRoundData null instead of throwing.
        /// </summary>
        private void LoadFromStorage() {
            currentRoundData = null;
            try
            {
                var storedData = MHPlayerPrefs.GetPref(roundDataPPKey, (string)string.Empty);
                if (!string.IsNullOrEmpty(storedData))
                {
                    currentRoundData = JsonUtility.FromJson<RoundData>(storedData);
                }
            }
            catch (System.Exception e)
            {
                Log("Could not load round data from storage. Error : " + e.Message);
            }

            // Discards and deletes a stored round written under another version, e.g. a saved
            // version 3 when currentVersion is 4.
            if (currentRoundData != null && currentRoundData.version != RoundData.currentVersion) {
                currentRoundData = null;
                MHPlayerPrefs.DeletePref(roundDataPPKey);
            }

            isFirstGameAfterUpdate = MHPlayerPrefs.GetPref(firstGameAfterUpdatePPKey, true);
            // Null here, unlike an empty string, means no reply has ever been recorded;
            // SendDataFinishRequestSuccess treats that as an error case.
            if(MHPlayerPrefs.HasKey(lastServerResponseEventParameterPPKey)) {
                lastServerResponseEventParameter = MHPlayerPrefs.GetPref(lastServerResponseEventParameterPPKey, (string)null);
            } else {
                lastServerResponseEventParameter = null;
            }
        }

        /// <summary>
        /// Writes the current round as JSON. With no round nothing is written, so any previously
        /// saved value stays in prefs.
        /// </summary>
        private void SaveToStorage() {
            if (currentRoundData == null)
            {
                return;
            }

            try
            {
                string storedData = JsonUtility.ToJson(currentRoundData);
                MHPlayerPrefs.SetPref(roundDataPPKey, storedData);
            }
            catch (System.Exception e)
            {
                Log("Could not save round data from storage. Error : " + e.Message);
            }
        }

        private void AddListeners() {
            // tournamentManager is set only by this event, and AtStartGame needs it to be set
            // before a game starts.
            EventBus.Instance.AddListener<ProviderRequestAsync<BaseTournamentManager>>(
                this,
                (ProviderRequestAsync<BaseTournamentManager> e) =>
                {
                    tournamentManager = e.instance;
                });

            // Saving only while a game runs means a round survives the app being killed mid-game,
            // and LoadFromStorage reads it back for a continued round.
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(
                this, (ApplicationChannel.ApplicationPaused e) =>
                {
                    if(gameStarted) {
                        SaveToStorage();
                    }
                 });

            EventBus.Instance.AddListener<BoardV2Channel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGameGame);
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);

            //Reset Device flags
            EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(
                this, (CilEventChannel.ResetDeviceFlags e) =>
                {
                    // Only resets caused by an identity switch mark a reset in progress; other
                    // resets are ignored here.
                    if(e.isFromIdentitySwitch) {
                        resetDeviceFlagsInProgress = true;
                    }
                });

            //Callback from identity switch when this-user persistance are rewritten
            EventBus.Instance.AddListener<CilEventChannel.FinishedResettingDeviceFlags>(
                this, (CilEventChannel.FinishedResettingDeviceFlags e) =>
                {
                    // Writing an empty string rather than deleting the pref also makes the next
                    // LoadFromStorage find no round.
                    if(e.dataChanged) {
                        currentRoundData = null;
                        MHPlayerPrefs.SetPref(roundDataPPKey, string.Empty);
                        dataChangedAfterDeviceFlagsReset = true;
                    }
                });
        }

        /// <summary>
        /// Registers this manager only on the local user's board model, so other players' boards
        /// get no reference to it.
        /// </summary>
        private void AtBoardReadyAfterInitPlayer(BoardV2Channel.BoardReadyAfterInitPlayer e)
        {
            if (e.boardModel.isLocalUser)
            {
                e.boardModel.managers.shuffleIDUsageManager = this;
            }
        }

        /// <summary>
        /// Handles both new and continued rounds. A continued round sends no start event, and a
        /// round rebuilt here starts with zero user magic.
        /// </summary>
        private void AtStartGame(GameChannel.StartGame e)
        {
            gameStarted = true;
            foreach (Player player in e.players) {
                if(player.isLocalPlayer) {
                    localPlayer = player;
                    break;
                }
            }

            boardBus = e.boardBus;
            if(boardBus != null) {
                boardBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
            }

            // Falls back to the practice game model when no tournament is current, which requires
            // the manager to be a TournamentManager.
            ITournament tournamentData = tournamentManager.GetCurrentTournamentModel();

            if(tournamentData == null) {
                TournamentManager tmo = tournamentManager as TournamentManager;
                if(tmo != null && tmo.GetPracticeGameModel() != null) { // For practice mode
                    tournamentData = tmo.GetPracticeGameModel();
                }
            }
            
            int shuffleId = tournamentData.GetCurrentShuffle().GetValue();
            bool isContinue = tournamentData.CurrentRoundIsContinue();

            int aiHelperMagicUsed = 0;
            var aiHelperMoveMagicUsage = new List<int>();
            // AI helper figures first come from the player's auto controller; when a game and its
            // board's playerHelper exist, those values replace them.
            if (localPlayer.managers.playerAutoController != null)
            {
                aiHelperMagicUsed = localPlayer.managers.playerAutoController.GetMagicUsed();
                aiHelperMoveMagicUsage = localPlayer.managers.playerAutoController.GetMoveMagicUsage();
            }

            if(e.game != null)
            {
                Jalbelio.BoardV2.SolitaireBoardModel model = e.game.GetUserBoard();
                if(model.managers.playerHelper != null) {
                    aiHelperMagicUsed = model.managers.playerHelper.GetMagicUsed();
                    aiHelperMoveMagicUsage = model.managers.playerHelper.GetMoveMagicUsage();
                }
            }

            // The scenario letter is pushed into the current shuffle and published on the debug
            // channel before any round bookkeeping.
            string scenario = ParseMagicMovesIntoScenario(aiHelperMoveMagicUsage);
            tournamentData.GetCurrentShuffle().UpdateScenario(scenario);
            EventBus.Instance.Publish<DebugChannel.ShuffleModelData>(new DebugChannel.ShuffleModelData()
            {
                value = tournamentData.GetCurrentShuffle()
            });

            // A new round clears the first-game-after-update flag here, so this round is counted
            // and reported with a start event.
            if (!isContinue) {
                if(isFirstGameAfterUpdate) {
                    isFirstGameAfterUpdate = false;
                    MHPlayerPrefs.SetPref(firstGameAfterUpdatePPKey, false);
                }

                currentRoundData = new RoundData(shuffleId, RoundData.currentVersion);
                currentRoundData.aiHelperMagicUsed = aiHelperMagicUsed;
                currentRoundData.aiHelperMoveMagicUsage = aiHelperMoveMagicUsage;
                currentRoundData.shuffleModifiers = e.game.GetModifiers();
                SendDataStart(currentRoundData);
            }
            else {
                // A continued round with nothing stored is skipped only while the first-game flag
                // is still set. Otherwise it falls through and a fresh round is built below.
                if(currentRoundData == null) {
                    if(isFirstGameAfterUpdate) {
                        //We update the app, elogged in, started this as the first game after the update
                        //abandoned it , restarted the app and elog back in
                        //since current round data is null ( we don't store it when first game after update)
                        //we dont send info to the server
                        return;
                    }
                } else if(currentRoundData.shuffleId != shuffleId) {
                    // A shuffle id mismatch is only logged; the stored round is kept and its
                    // modifiers are compared next.
                    Logger.Error("ShuffleIDUsageManager : Shuffle id mismatch!");
                }

                if(currentRoundData != null) {
                    //Now verify modifiers
                    //In case we do something before another game or something
                    //if we don't have the same modifiers
                    //we handle this by starting a new round data

                    List<ShuffleModifiers> modifiers = e.game.GetModifiers();
                    // Both lists null counts as a match. One null list, a different count, or a
                    // modifier missing from the stored list discards the round. Comparison is by
                    // count and membership, so order is ignored.
                    if(modifiers == null && currentRoundData.shuffleModifiers == null) ;
                    else if (modifiers == null && currentRoundData.shuffleModifiers != null
                            || modifiers != null && currentRoundData.shuffleModifiers == null)
                    {
                        Logger.Error("ShuffleIDUsageManager : modifiers mismatch!");
                        currentRoundData = null;
                    }
                    else if (modifiers.Count != currentRoundData.shuffleModifiers.Count)
                    {
                        Logger.Error("ShuffleIDUsageManager : modifiers mismatch!");
                        currentRoundData = null;
                    }
                    else
                    {
                        //Contents comparison
                        foreach (ShuffleModifiers modifier in modifiers)
                        {
                            if (!currentRoundData.shuffleModifiers.Contains(modifier))
                            {
                                Logger.Error("ShuffleIDUsageManager : modifiers mismatch!");
                                currentRoundData = null;
                                break;
                            }
                        }
                    }
                }

                // Rebuilds a round locally for a continue whose data was missing or discarded; no
                // start event is sent for it.
                if (currentRoundData == null)
                {
                    currentRoundData = new RoundData(shuffleId, RoundData.currentVersion);
                    currentRoundData.aiHelperMagicUsed = aiHelperMagicUsed;
                    currentRoundData.aiHelperMoveMagicUsage = aiHelperMoveMagicUsage;
                    currentRoundData.shuffleModifiers = e.game.GetModifiers();
                }
            }
        }

        /// <summary>
        /// The board listener is removed before the flag checks, so magic counting on the board bus
        /// stops even when reporting is skipped.
        /// </summary>
        private void AtBeforeStopGameGame(GameChannel.BeforeStopGame e)
        {
            if (boardBus != null)
            {
                boardBus.RemoveListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
            }

            // When both reset flags are set, only this one is cleared on this stop, and
            // dataChangedAfterDeviceFlagsReset waits for the next BeforeStopGame.
            if (resetDeviceFlagsInProgress) 
            {
                resetDeviceFlagsInProgress = false;
                return;
            }

            if (dataChangedAfterDeviceFlagsReset) 
            {
                dataChangedAfterDeviceFlagsReset = false;
                return;
            }

            GameFinished(e.gameResult);
        }

        private void AtStopGame(GameChannel.StopGame e)
        {
            //Only track abandons in the before stop game event but only to intercept if 
            //an abandon is due to a device identity being swtiched
        }

        /// <summary>
        /// The first game after an update only clears its flag and returns, leaving any stored
        /// round in prefs. Otherwise a finish is sent only for a non-null result. Once a round
        /// exists, it and its pref are cleared whether or not anything was sent.
        /// </summary>
        private void GameFinished(IEndGameResult gameResult)
        {
            gameStarted = false;
            if(isFirstGameAfterUpdate) {
                isFirstGameAfterUpdate = false;
                MHPlayerPrefs.SetPref(firstGameAfterUpdatePPKey, false);
                return;
            }

            if (currentRoundData == null)
            {
                Logger.Error("ShuffleIDUsageManager : Current round data not initialized when game finished!");
                return;
            }

            if(gameResult != null) {
                currentRoundData.gameResult = gameResult;
                SendDataFinish(currentRoundData);
            }

            currentRoundData = null;
            MHPlayerPrefs.DeletePref(roundDataPPKey);
        }

        /// <summary>
        /// Counts a user magic move when cards arrive from a MAGIC or FREE_MAGIC move on the board
        /// bus. AtValidMove increments the same counter from the move payload side.
        /// </summary>
        private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            if (gameStarted && !isFirstGameAfterUpdate &&
                (e.moveCardSource == BoardChannel.MoveCardSource.MAGIC
                || e.moveCardSource == BoardChannel.MoveCardSource.FREE_MAGIC))
            {
                if (currentRoundData == null)
                {
                    Logger.Error("ShuffleIDUsageManager : Current round data is not initialized! Not tracking magic usage!");
                    return;
                }
                else
                {
                    currentRoundData.userMagicUsed++;
                }
            }
        }

        /// <summary>
        /// Counts values from 50 to 99 as oneHeartMoves and 100 or more as twoInjuryMoves, ignoring
        /// values under 50. Example: [60, 120] gives 1 and 1, so D. [60, 70] gives 2 and 0, which
        /// matches no case and falls back to A, as null and empty lists do.
        /// </summary>
        private string ParseMagicMovesIntoScenario(List<int> moveMagicUsage) {
            if(moveMagicUsage == null || moveMagicUsage.Count == 0) {
                return "A";
            }

            int oneHeartMoves = 0;
            int twoInjuryMoves = 0;
            foreach (int m in moveMagicUsage)
            {
                if (m >= 50 && m < 100)
                {
                    oneHeartMoves++;
                }

                if (m >= 100)
                {
                    twoInjuryMoves++;
                }
            }

            if (oneHeartMoves == 1 && twoInjuryMoves == 0)
            {
                return "B";
            }
            if (oneHeartMoves == 0 && twoInjuryMoves == 1)
            {
                return "C";
            }
            if (oneHeartMoves == 1 && twoInjuryMoves == 1)
            {
                return "D";
            }
            if (oneHeartMoves == 0 && twoInjuryMoves == 2)
            {
                return "E";
            }
            if (oneHeartMoves == 1 && twoInjuryMoves == 2)
            {
                return "F";
            }
            return "A";
        }

        /// <summary>
        /// Returns A when there is no round, the same as for an empty usage list.
        /// </summary>
        public string GetCurrentAiHelperScenario()
        {
            if (currentRoundData != null)
            {
                return ParseMagicMovesIntoScenario(currentRoundData.aiHelperMoveMagicUsage);
            }
            return ParseMagicMovesIntoScenario(null);
        }

        /// <summary>
        /// Sends the start event as a WebSocket request with retries; the success callback only
        /// records the reply kind.
        /// </summary>
        private void SendDataStart(RoundData roundData)
        {
            WebRequest.Options o = new WebRequest.Options(requestTimout);
            o.retryRequestOnFail = true;
            o.maxRetries = retries;
            o.requestType = WebRequest.RequestType.WebSocket;

            // Start uses the same base parameters as finish and differs only in the event value.
            var parameters = GetBaseParams(roundData);
            parameters["event"] = "start";

            WebRequest request = new WebRequest();
            string url = GetBaseUrl() + "/Update";
            request.Execute(url, parameters, dataStartCallbacks, o);

            Logger.Info("ShuffleIDUsage sending: " + url + " " + roundData.ToString());
        }

        private void SendDataFinish(RoundData roundData)
        {
            WebRequest.Options o = new WebRequest.Options(requestTimout);
            o.retryRequestOnFail = true;
            o.maxRetries = retries;
            o.requestType = WebRequest.RequestType.WebSocket;

            var parameters = GetBaseParams(roundData);
            // The finish event value is the result label, e.g. win_2_magic, rather than a fixed
            // word.
            string label = roundData.GetEndResultLabel();
            parameters["event"] = label;

            WebRequest request = new WebRequest();
            string url = GetBaseUrl() + "/Update";
            request.Execute(url, parameters, dataFinishCallbacks, o);

            Logger.Info("ShuffleIDUsage sending: " + url + " " + roundData.ToString() + " label=" + label);
        }

        /// <summary>
        /// Produces shuffleId as a string and modifiers as a JSON object string. Example: [Magnet,
        /// CantMoveCardsFromFoundation] gives keys magnet true and foundation false; AIHelper adds
        /// a scenario letter from the helper's move usage. A null or empty list yields "{}". An
        /// unlisted modifier throws NotSupportedException out of the send.
        /// </summary>
        private Dictionary<string, string> GetBaseParams(RoundData roundData)
        {
            var parameters = new Dictionary<string, string>();
            parameters["shuffleId"] = roundData.shuffleId + "";

            if (roundData.shuffleModifiers == null || roundData.shuffleModifiers.Count == 0)
            {
                parameters["modifiers"] = "{}";
            }
            else
            {
                var json = JSON.Parse("{}");
                foreach (ShuffleModifiers shuffleModifier in roundData.shuffleModifiers)
                {

                    switch (shuffleModifier)
                    {
                        case ShuffleModifiers.AIHelper:
                            json.Add("scenario", ParseMagicMovesIntoScenario(roundData.aiHelperMoveMagicUsage));
                            break;
                        case ShuffleModifiers.Puzzle_v1:
                            json.Add("puzzle_v1", new JSONData(true));
                            break;
                        case ShuffleModifiers.Basement:
                            json.Add("basement_event", new JSONData(true));
                            break;
                        case ShuffleModifiers.CantMoveCardsFromFoundation:
                            json.Add("foundation", new JSONData(false));
                            break;
                        case ShuffleModifiers.Magnet:
                            json.Add("magnet", new JSONData(true));
                            break;
                        case ShuffleModifiers.FoundationUndoEnabled:
                            json.Add("foundation_undo", new JSONData(true));
                            break;
                        default:
                            throw new System.NotSupportedException("Unknown shuffle modifier: " + shuffleModifier);
                    }
                    // Reassigned on each pass, so after the loop it holds every key added.
                    parameters["modifiers"] = json.ToString();
                }
            }
            return parameters;
        }

        /// <summary>
        /// An empty last reply means the previous success was also a start with no finish between,
        /// so a tracking error flagged true is published. The start is then recorded and persisted.
        /// </summary>
        private void SendDataStartRequestSuccess(WebRequest.Result result)
        {
            if (lastServerResponseEventParameter != null
                && lastServerResponseEventParameter == string.Empty) {
                EventBus.Instance.Publish(new ShuffleIDUsageChannel.ShuffleIDUsageTrackingError(true));
            }

            lastServerResponseEventParameter = string.Empty;
            MHPlayerPrefs.SetPref(lastServerResponseEventParameterPPKey, lastServerResponseEventParameter);
        }

        /// <summary>
        /// A finish with no recorded reply, or right after another finish, publishes a tracking
        /// error flagged false. The finish is then recorded and persisted.
        /// </summary>
        private void SendDataFinishRequestSuccess(WebRequest.Result result)
        {
            if (lastServerResponseEventParameter == null
                || lastServerResponseEventParameter == "event")
            {
                EventBus.Instance.Publish(new ShuffleIDUsageChannel.ShuffleIDUsageTrackingError(false));
            }

            lastServerResponseEventParameter = "event";
            MHPlayerPrefs.SetPref(lastServerResponseEventParameterPPKey, lastServerResponseEventParameter);
        }

        private void RequestError(WebRequest.Result result)
        {
        }

        /// <summary>
        /// Joins the configured API base with the API version, ending in /shuffleUsage/v1; both
        /// sends append /Update.
        /// </summary>
        private string GetBaseUrl()
        {
            return ConfigManager.ConfigUrls.Mhapi_base + "/shuffleUsage/v" + RoundData.GetApiVersion();
        }

        /// <summary>
        /// Called once per move payload; each subscription lives as long as that payload's
        /// validCallback.
        /// </summary>
        public void AttachListeners(MovePayload movePayload)
        {
            movePayload.validCallback += AtValidMove;
        }

        /// <summary>
        /// Counts a magic move only during a started game, outside the first game after an update,
        /// and while no identity-switch data change is pending.
        /// </summary>
        private void AtValidMove(MovePayload movePayload)
        {
            if (gameStarted && !dataChangedAfterDeviceFlagsReset && !isFirstGameAfterUpdate && movePayload.IsMagicMove())
            {
                if (currentRoundData == null)
                {
                    Logger.Error("ShuffleIDUsageManager : Current round data is not initialized! Not tracking magic usage!");
                    return;
                }
                else
                {
                    currentRoundData.userMagicUsed++;
                }
            }
        }
    }
}
