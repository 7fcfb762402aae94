/*
 * Drives a computer opponent on its own board: game events from the global event bus start, pause,
 * resume and stop a coroutine that repeatedly takes the hint manager's next hint and plays it
 * through the helper controller after randomized delays. The AI level is the board player's level
 * plus the user's temporary modifier and an optional score-driven modifier, and it picks the delay
 * ranges. Before each move the AI may spend a magic charge, with a chance taken from the
 * user-minus-AI score gap. When no hint is found, or magic/reshuffle hints come up too often, it
 * waits out a minimum time and marks its game data as stuck.
 */
namespace Jalbelio.BoardV2.Opponent
{
    using Jalbelio.Base;
    using Jalbelio.BoardV2.Hint;
    using Jalbelio.BoardV2.PlayerHelper;
    using Jalbelio.Events;
    using static Jalbelio.Events.DebugChannel;
    using Jalbelio.Solitaire.Championships;
    using AlraVex;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Logger = global::Logger;
    using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
    using Card = Jalbelio.BoardV2.Card;

    public class PlayerAutoControllerBoardV2 : SolitaireBoardComponent, IMoveCallbackListener
    {
        /// <summary>
        /// Hysteresis state for the score-driven level modifier: Debuffed applies debuffValue,
        /// Neutral applies 0 and Buffed applies buffValue; GameScoresUpdated only moves between
        /// Neutral and one of the other two.
        /// </summary>
        private enum DynamicLevelState
        {
            Debuffed,
            Neutral,
            Buffed,
        }

        /// <summary>
        /// Test switch read by TryToUseMagic: when true, the random roll is skipped and magic is
        /// used whenever the operation count, the remaining local charges and the magic manager
        /// allow it; being static, it affects every instance.
        /// </summary>
        public static bool testOverrideChangeRandomUseMagic = false;

        private PlayerHelperController playerHelperController;
        private PlayerAILevelHelper aiHelper;
        private PlayerAutoControllerBoardV2Options options;
        private PlayerAutoControllerBoardV2State state;
        /// <summary>
        /// Hint waiting to be played; it is null between moves, which tells the loop to fetch a new
        /// one.
        /// </summary>
        private Hint nextHintMove;
        /// <summary>
        /// Operation counts at which magic was used; stays null until the first use.
        /// </summary>
        private List<int> moveMagicUsage;

        private DynamicLevelState dynamicLevelState = DynamicLevelState.Neutral;

        /// <summary>
        /// Number of Magic/Reshuffle hints that ends play as stuck; with 4, the fourth such hint
        /// exits before any conversion.
        /// </summary>
        private int deckResetMaxCount = 4;
        /// <summary>
        /// Time.time when the play coroutine began; Exit measures elapsed time from here to honour
        /// min_stuck_seconds.
        /// </summary>
        private float timeStarted;
        private bool isGameStarted;
        /// <summary>
        /// Counts loop steps: one at start, one per hint lookup, one after each move and one in
        /// Exit; TryToUseMagic keys off its multiples.
        /// </summary>
        private int operationCount;
        private int magicUsed;
        private int deckResetTriggeredCount;
        /// <summary>
        /// Level offset set by GameScoresUpdated from the buff or debuff value; it is only added to
        /// the level when dynamic level is on.
        /// </summary>
        private int dynamicAiLevelModifier;
        /// <summary>
        /// Cached user board, filled lazily on the first score update; GetPlayerLevel uses its own
        /// local instead.
        /// </summary>
        private SolitaireBoardModel userBoard;

        public PlayerAutoControllerBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {
            aiHelper = new PlayerAILevelHelper();
            options = new PlayerAutoControllerBoardV2Options();
            playerHelperController = new PlayerHelperController(myBoard);

            // The level is computed while options.dynamicLevel is still false (it is read from the
            // module below), so no dynamic modifier is included and minMaxTimings stay fixed at
            // the starting level. The cast in GetPlayerLevel needs the running game to be a
            // GameCHA1BoardV2 with a user board already available.
            int playerLevel = GetPlayerLevel(true, true);
            options.minMaxTimings = aiHelper.GetMinMaxTimingsHintStrategy(playerLevel);
            options.magicChances = aiHelper.GetChancesForScoreDifferenceToUseMagic();
            options.localMagic = aiHelper.GetPlayerMagicCount();
            options.nrOfOperationsToUseMagic = aiHelper.GetOperationsCountToUseMagic();
            state = PlayerAutoControllerBoardV2State.Stopped;

            AutoOpponentMHModule opponentModule = BelriLin.GetMHModule<AutoOpponentMHModule>();
            options.dynamicLevel = opponentModule.dynamic_ai_level.AsBool;
            this.Log($"Dynamic level enabled = {options.dynamicLevel}");

            options.buffValue = opponentModule.ai_level_buff.AsInt;
            options.leadForApplyingBuff = opponentModule.lead_for_buff.AsInt;
            options.leadForRemovingBuff = opponentModule.lead_for_remove_buff.AsInt;
            options.debuffValue = opponentModule.ai_level_debuff.AsInt;
            options.leadForApplyingDebuff = opponentModule.lead_for_debuff.AsInt;
            options.leadForRemovingDebuff = opponentModule.lead_for_remove_debuff.AsInt;

            // Per-level [min, max] delay pairs; with dynamic level on, they replace minMaxTimings
            // for move delays, so a level change takes effect on the next delay.
            options.allLevelTimings = aiHelper.GetTimingsForAllLevels();

            AttachGameListeners();
        }

        private void AttachGameListeners()
        {
            // The score subscription is made only at game start and only with dynamic level on;
            // CustomRelease removes it under the same flag.
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, (e) =>
            {
                isGameStarted = true;
                if (options.dynamicLevel)
                {
                    myBoard.sharedManagers.scoresManager.OnScoreUpdated += GameScoresUpdated;
                }
                Start();
            });
            // Pause and resume are ignored before StartGame, so they cannot change the Stopped
            // state.
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, (e) => { if (isGameStarted) { Pause(); } });
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, (e) => { if (isGameStarted) { Resume(); } });
            // isGameStarted is cleared in the same call as Stop, before the coroutine resumes, and
            // Exit's withStuck reads that flag.
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, (e) => { Stop(); isGameStarted = false; });
        }

        public void AttachListeners(MovePayload movePayload)
        { }

        /// <summary>
        /// A play coroutine is started only from Stopped; a call while Playing or Paused does
        /// nothing.
        /// </summary>
        public void Start()
        {
            if (state == PlayerAutoControllerBoardV2State.Stopped)
            {
                state = PlayerAutoControllerBoardV2State.Playing;
                BelriLin.mono.StartCoroutine(StartPlaying());
            }
        }

        /// <summary>
        /// Only flags the state; the running coroutine sees it at the top of its next pass, after
        /// any delay it is waiting on, and then runs Exit.
        /// </summary>
        public void Stop()
        {
            if (state != PlayerAutoControllerBoardV2State.Stopped)
            {
                state = PlayerAutoControllerBoardV2State.Stopped;
            }
        }

        private void Pause()
        {
            if (state == PlayerAutoControllerBoardV2State.Playing)
            {
                state = PlayerAutoControllerBoardV2State.Paused;
            }
        }

        private void Resume()
        {
            if (state == PlayerAutoControllerBoardV2State.Paused)
            {
                state = PlayerAutoControllerBoardV2State.Playing;
            }
        }

        /// <summary>
        /// Each pass checks the state first, so a pause or stop issued during any delay takes
        /// effect before the next action. A pass without a pending hint only fetches one and waits;
        /// the following pass plays it, so every move comes after a random move delay and a state
        /// check.
        /// </summary>
        private IEnumerator StartPlaying()
        {
            timeStarted = Time.time;

            operationCount++;

            // The opening pause is drawn from the construction-time start range.
            yield return BelriLin.mono.StartCoroutine(Delay(UnityEngine.Random.Range(options.minMaxTimings["min_start"], options.minMaxTimings["max_start"])));
            while (true)
            {
                switch (state)
                {
                    case PlayerAutoControllerBoardV2State.Paused:
                        // While paused, the loop polls by sleeping one random move time and then
                        // checking the state again.
                        yield return BelriLin.mono.StartCoroutine(Delay(GetRandomMoveTime()));
                        continue;

                    case PlayerAutoControllerBoardV2State.Stopped:
                        // Reached after Stop, but Exit skips the fake-move delays because the
                        // state is already Stopped. Only a stop during the game (a narrow-loss
                        // purchase) marks the AI stuck; the game's own StopGame does not.
                        yield return BelriLin.mono.StartCoroutine(Exit(withStuck: isGameStarted));
                        yield break;

                    case PlayerAutoControllerBoardV2State.Playing:
                        break;

                    default:
                        throw new UnityException("PlayerAutoControllerBoardV2 : unknown state " + state.ToString());
                } // switch

                if (nextHintMove == null)
                {
                    operationCount++;

                    nextHintMove = myBoard.managers.hintManager.strategy.GetAvailableHint();
                    if (nextHintMove != null)
                    {
                        nextHintMove.releaseAfterProcessing = true;
                    }

                    yield return BelriLin.mono.StartCoroutine(Delay(GetRandomMoveTime()));
                    // A lookup that found no hint means no move is available, so play ends for
                    // this game with the AI marked stuck.
                    if (nextHintMove == null)
                    {
                        yield return BelriLin.mono.StartCoroutine(Exit(withStuck: true));
                        yield break;
                    }
                    continue;
                }

                // Magic may be spent before every move, but TryToUseMagic only acts when the
                // operation count is a multiple of nrOfOperationsToUseMagic.
                TryToUseMagic();
                switch (nextHintMove.type)
                {
                    case HintPowerUp.HintType.Magic:
                    case HintPowerUp.HintType.Reshuffle:
                        {
                            // Nothing in this class resets this counter, so the limit covers
                            // Magic/Reshuffle hints over the whole match, not only ones in a row.
                            deckResetTriggeredCount++;
                            if (deckResetTriggeredCount >= deckResetMaxCount)
                            {
                                yield return BelriLin.mono.StartCoroutine(Exit(withStuck: true));
                                yield break;
                            }

                            // Instead of playing the magic/reshuffle hint, the AI taps the draw
                            // pile or resets the deck; the original hint is released in both
                            // branches because it is never passed to DoMove.
                            var drawCardHint = ConvertMagicHintToDrawCardHint(nextHintMove);
                            if (drawCardHint != null)
                            {
                                nextHintMove.FinishedProcessing();
                                drawCardHint.releaseAfterProcessing = true;
                                playerHelperController.DoMove(drawCardHint, MovePayload.Source.PlayerInput);
                            }
                            else
                            {
                                nextHintMove.FinishedProcessing();
                            }
                            break;
                        }

                    case HintPowerUp.HintType.DrawCard:
                        playerHelperController.DoMove(nextHintMove, MovePayload.Source.PlayerInput);
                        break;

                    case HintPowerUp.HintType.CardMove:
                        playerHelperController.DoMove(nextHintMove, MovePayload.Source.PlayerInput);
                        break;

                    case HintPowerUp.HintType.ResetDeck:
                        // The reset goes through the helper as a player-input draw-deck reset
                        // rather than through the hint object.
                        playerHelperController.ResetDeck(MovePayload.Source.PlayerInput, MovePayload.Type.DrawDeckReset);
                        break;

                    default:
                        Logger.Error("AIHINT got hint type not implemented");
                        // Unknown hint types are released and skipped, and the loop goes on to the
                        // next hint.
                        nextHintMove.FinishedProcessing();
                        break;
                }

                // Waits one frame before clearing the hint; the next pass fetches a fresh one
                // after another move delay.
                yield return true;

                nextHintMove = null;

                operationCount++;
                yield return BelriLin.mono.StartCoroutine(Delay(GetRandomMoveTime()));
            }
        }

        /// <summary>
        /// When the state is not Stopped (the AI ran out of moves), Exit first waits
        /// extra_fake_operations move delays, then pads the wait until min_stuck_seconds have
        /// passed since timeStarted, so the stuck result never comes too fast. For example, with
        /// min_stuck_seconds 60 and 25 seconds elapsed, it waits another 35. The checks after each
        /// wait end the coroutine if the board or its game data went away meanwhile.
        /// </summary>
        private IEnumerator Exit(bool withStuck)
        {
            operationCount++;

            // Do some fake moves
            if (state != PlayerAutoControllerBoardV2State.Stopped)
            {
                yield return BelriLin.mono.StartCoroutine(Delay(GetRandomMoveTime() * options.minMaxTimings["extra_fake_operations"]));

                if (myBoard == null || myBoard.managers == null || myBoard.managers.playerGameData == null)
                {
                    yield break;
                }

                // Wait remaining time, if any prescribed extra stuck seconds
                var timeToWaitMinimum = Time.time - timeStarted;
                if (timeToWaitMinimum < options.minMaxTimings["min_stuck_seconds"])
                {
                    var waitFor = options.minMaxTimings["min_stuck_seconds"] - timeToWaitMinimum;
                    yield return BelriLin.mono.StartCoroutine(Delay(waitFor));

                    if (myBoard == null || myBoard.managers == null || myBoard.managers.playerGameData == null)
                    {
                        yield break;
                    }
                }
            }

            // IsStuck is set once; game data that is already stuck is left alone and not logged
            // again.
            if (withStuck && myBoard != null && myBoard.managers.playerGameData != null && !myBoard.managers.playerGameData.IsStuck)
            {
                myBoard.managers.playerGameData.IsStuck = true;
                this.Log($"{operationCount} -> AI is stuck!");
            }

            yield break;
        }

        private IEnumerator Delay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Without dynamic level, the range is the fixed one chosen at construction. With it, the
        /// current level (player level plus temporary and dynamic modifiers, clamped) picks a pair
        /// from allLevelTimings on every call, where index 0 is the minimum and 1 the maximum.
        /// </summary>
        private float GetRandomMoveTime()
        {
            float min, max;
            if (!options.dynamicLevel)
            {
                min = options.minMaxTimings["min_move"];
                max = options.minMaxTimings["max_move"];
            }
            else
            {
                var playerLevel = GetPlayerLevel(true, false);
                // A level without an entry falls back to the entry whose key equals the number of
                // entries, for example key 10 when ten levels are listed.
                if (!options.allLevelTimings.ContainsKey(playerLevel))
                {
                    Logger.Error($"AI level timings missing level, using max available!");
                    min = options.allLevelTimings[options.allLevelTimings.Count][0];
                    max = options.allLevelTimings[options.allLevelTimings.Count][1];
                }
                else
                {
                    min = options.allLevelTimings[playerLevel][0];
                    max = options.allLevelTimings[playerLevel][1];
                }
            }
            // Unity's float Random.Range includes both ends.
            float time = UnityEngine.Random.Range(min, max);
            return time;
        }

        /// <summary>
        /// Null until magic has been used at least once.
        /// </summary>
        public List<int> GetMoveMagicUsage()
        {
            return moveMagicUsage;
        }

        public int GetMagicUsed()
        {
            return magicUsed;
        }

        private void AddMagicUsedAtMove(int moveNumber)
        {
            if (moveMagicUsage == null)
            {
                moveMagicUsage = new List<int>();
            }
            moveMagicUsage.Add(moveNumber);
        }

        /// <summary>
        /// AILevel = player level + TemporaryModifier + dynamic modifier
        /// It's clamped to the helper's min and max level
        /// </summary>
        /// <param name="withTemporaryModifier">If it's enabled, the temporary effect will be included</param>
        /// <returns>AILevel = player level + TemporaryModifier + dynamic modifier</returns>
        private int GetPlayerLevel(bool withTemporaryModifier = true, bool debugLogs = false)
        {
            SolitaireBoardModel userBoard = ((GameCHA1BoardV2)GameKlondikeBase.Instance).GetUserBoard();
            int aiLevel = 0;
            string logString = string.Empty;
            // The base comes from this AI board's own player, while the temporary modifier is read
            // from the user's board.
            aiLevel = myBoard.player.GetLevel(false);
            logString = $"AI playerLevel: {aiLevel}";
            if (withTemporaryModifier)
            {
                if (debugLogs)
                {
                    logString += $" temporaryModifier: {userBoard.managers.playerGameData.TemporaryModifier}";
                }
                aiLevel += userBoard.managers.playerGameData.TemporaryModifier;
            }
            if (options.dynamicLevel)
            {
                if (debugLogs)
                {
                    logString += $" dynamicModifier: {dynamicAiLevelModifier}";
                }
                aiLevel += dynamicAiLevelModifier;
            }
            if (aiHelper != null)
            {
                // For example, player level 12, temporary modifier -2 and dynamic modifier 3 give
                // 13, which is then clamped to [minLevel, maxLevel].
                aiLevel = Math.Max(aiHelper.minLevel, Math.Min(aiLevel, aiHelper.maxLevel));
            }
            if (debugLogs)
            {
                logString = $"{logString} min: {aiHelper.minLevel} max: {aiHelper.maxLevel}";
                logString = $"{logString} final value: {aiLevel}";
                this.Log(logString);
                // The event carries the unclamped parts: the base level and both modifiers.
                EventBus.Instance.Publish(new AILevel(myBoard.player.GetLevel(false), userBoard.managers.playerGameData.TemporaryModifier, dynamicAiLevelModifier));
            }
            return aiLevel;
        }

        /// <summary>
        /// Turns a Magic/Reshuffle hint into a concrete draw action. With cards in the draw pile,
        /// it builds a pooled DrawCard hint that taps the top card onto the discard pile. With an
        /// empty draw pile but a non-empty discard pile, it returns a deck-reset hint, and with
        /// both empty it returns null. The magicHint argument is not read.
        /// </summary>
        private Hint ConvertMagicHintToDrawCardHint(Hint magicHint)
        {
            if (myBoard.boardController.boardState.GetDrawPile().cards.Count == 0)
            {
                if (myBoard.boardController.boardState.GetDiscardPile().cards.Count == 0)
                {
                    return null;
                }
                return Hint.DeckResetHint();
            }

            var resetHint = MovePayload.ObjectPool.Get<Hint>();

            resetHint.type = HintPowerUp.HintType.DrawCard;
            resetHint.cards = new List<Card> { myBoard.boardController.boardState.GetDrawPile().GetLastCard() };
            resetHint.source = myBoard.boardController.boardState.GetDrawPile();
            resetHint.destination = myBoard.boardController.boardState.GetDiscardPile();
            resetHint.moveCardType = MovePayload.Type.CardTap;
            resetHint.moveCardSource = MovePayload.Source.PlayerInput;

            return resetHint;
        }

        /// <summary>
        /// With no local magic left, it returns a new MagicUsage without setting CanUse or
        /// Probability. Otherwise the chance comes from the user's score minus the AI's, so a
        /// positive gap means the user leads.
        /// </summary>
        private MagicUsage GetPlayerMagicUsage(bool ignoreChances = false)
        {
            MagicUsage magicUsage = new MagicUsage();
            if (options.localMagic == 0)
            {
                return magicUsage;
            }

            var players = ((GameCHA1BoardV2)GameKlondikeBase.Instance).GetUserBoard();
            long playerScore = players.managers.playerScoreCHA1.GetScore();
            long aiScore = myBoard.managers.playerScoreCHA1.GetScore();

            long scoreDiff = playerScore - aiScore;

            int chanceForScoreDiff = GetChanceForScoreDifference(scoreDiff);
            if (ignoreChances)
            {
                this.Log("AI ignoring chance random - use magic - set to true forced.");
            }

            // Integer Random.Range(0, 100) yields 0 to 99, and the <= test lets chance 30 pass on
            // 31 of those values; a chance of 0 is excluded outright, and ignoreChances bypasses
            // both.
            magicUsage.CanUse = ignoreChances || (UnityEngine.Random.Range(0, 100) <= chanceForScoreDiff && chanceForScoreDiff != 0);
            magicUsage.Probability = chanceForScoreDiff;

            return magicUsage;
        }

        /// <summary>
        /// Scans every inclusive interval [low, high]; when several contain the gap, the last in
        /// dictionary enumeration order wins, and no match gives 0. For example, a gap of 150 with
        /// an interval [100, 200] mapped to 40 yields 40.
        /// </summary>
        protected int GetChanceForScoreDifference(long scoreDiff)
        {
            int scoreChance = 0;
            foreach (var interval in options.magicChances.Keys)
            {
                if (scoreDiff >= interval[0] && scoreDiff <= interval[1])
                {
                    scoreChance = options.magicChances[interval];
                }
            }

            return scoreChance;
        }

        /// <summary>
        /// Gets player magic usage.
        /// Checks if there is enough magic in the board.
        /// Calls the AI For usage.
        /// If it returns true, then procceed on using the magic.
        /// </summary>
        /// <returns>True if the AI will use the magic.</returns>
        private bool TryToUseMagic()
        {
            // nrOfOperationsToUseMagic must be nonzero. The check runs only before a move, when
            // the count is 2, 4, 6 and so on (one lookup increment and one post-move increment per
            // move), so with 5, magic is considered at 10, 20 and 30.
            if (operationCount % options.nrOfOperationsToUseMagic == 0)
            {
                MagicUsage magicUsage = GetPlayerMagicUsage(testOverrideChangeRandomUseMagic);
                Jalbelio.BoardV2.Magic.MagicManagerBoardV2 magicManager = myBoard.managers.magicManager;

                this.Log($"{operationCount} -> AI" + " TryToUseMagic" + " canUse: " + magicUsage.CanUse + " probability: " + magicUsage.Probability);

                // Magic needs a passing roll, a magic manager and its CanUseMagic; on use, a local
                // charge is spent and the current operation count is recorded.
                if (magicUsage.CanUse && magicManager != null && magicManager.CanUseMagic())
                {
                    myBoard.ProcessMovePayload(MovePayload.Magic());
                    magicUsed++;
                    options.localMagic--;
                    AddMagicUsedAtMove(operationCount);

                    EventBus.Instance.Publish(new BoardChannel.MagicAtChanceActionEvent(magicUsage.Probability));

                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes under the same dynamicLevel flag used when subscribing; removing a C# event
        /// handler that was never added does nothing.
        /// </summary>
        protected override void CustomRelease()
        {
            if (options.dynamicLevel)
            {
                myBoard.sharedManagers.scoresManager.OnScoreUpdated -= GameScoresUpdated;
            }

            if (playerHelperController != null)
            {
                playerHelperController.Release();
                playerHelperController = null;
            }

            if (myBoard != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }

            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// Moves the dynamic level state one step per score update, with separate thresholds to
        /// enter and leave each state so the modifier does not flip on small swings. For example,
        /// with leadForApplyingDebuff 500 and leadForRemovingDebuff 200, a difference of 600
        /// debuffs, 300 keeps the debuff and 150 returns to Neutral. Debuffed and Buffed never
        /// switch directly into each other.
        /// </summary>
        private void GameScoresUpdated()
        {
            if (userBoard == null)
            {
                userBoard = GameKlondikeBase.Instance.GetUserBoard();
            }

            int scoreDifference = myBoard.sharedManagers.scoresManager.GetScoreDifference(myBoard, userBoard);

            DynamicLevelState newState = dynamicLevelState;
            if (dynamicLevelState == DynamicLevelState.Debuffed && scoreDifference <= options.leadForRemovingDebuff)
            {
                newState = DynamicLevelState.Neutral;
            }
            else if (dynamicLevelState == DynamicLevelState.Neutral && scoreDifference >= options.leadForApplyingDebuff)
            {
                newState = DynamicLevelState.Debuffed;
            }
            else if (dynamicLevelState == DynamicLevelState.Neutral && scoreDifference <= -options.leadForApplyingBuff)
            {
                newState = DynamicLevelState.Buffed;
            }
            else if (dynamicLevelState == DynamicLevelState.Buffed && scoreDifference >= options.leadForRemovingBuff)
            {
                newState = DynamicLevelState.Neutral;
            }

            // The modifier changes and the AILevel event is sent only when the state changes; the
            // next GetRandomMoveTime call picks up the new level.
            if (newState != dynamicLevelState)
            {
                dynamicLevelState = newState;
                switch (dynamicLevelState)
                {
                    case DynamicLevelState.Debuffed:
                        dynamicAiLevelModifier = options.debuffValue;
                        break;
                    case DynamicLevelState.Neutral:
                        dynamicAiLevelModifier = 0;
                        break;
                    case DynamicLevelState.Buffed:
                        dynamicAiLevelModifier = options.buffValue;
                        break;
                }
                this.Log($"Dynamic ai level={dynamicAiLevelModifier} score diff={scoreDifference}");
                SolitaireBoardModel user = ((GameCHA1BoardV2)GameKlondikeBase.Instance).GetUserBoard();
                int playerLevel = myBoard.player.GetLevel(false);
                EventBus.Instance.Publish(new AILevel(playerLevel, user.managers.playerGameData.TemporaryModifier, dynamicAiLevelModifier));
            }
        }
    }
}
