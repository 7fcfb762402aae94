/*
 * Drives an automatic opponent in real time with a Unity coroutine that repeatedly asks a
 * HintStrategy for a move and performs it through an IPlayerAutoController. Every action follows
 * one handshake: clear isDoneWithCurrentCallback, call the controller with WaitCallback, then poll
 * once per frame until the flag is set. Random delays drawn from the minMaxTimings entries space
 * out the moves. Magic may be tried when the operation count is a multiple of
 * nrOfOperationsToUseMagic, with a chance that depends on the score gap to the user player.
 * Running out of hints ends the routine through Exit, which reports the player as stuck. Stop,
 * Pause and Resume only change state, which the coroutine reads at the top of each loop pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HintPowerUp;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex {
    public class PlayerAutoControllerHintStrategy : BaseHintStrategy, IPlayerAutoControllerStrategy {
        protected PlayerAutoControllerStrategyState state;

        private Dictionary<string, float> minMaxTimings;


        private UserManager userManager;

        /// <summary>
        /// Set by WaitCallback and polled by WaitForCallbackCoroutine. Each action clears it just
        /// before calling the controller.
        /// </summary>
        private bool isDoneWithCurrentCallback;

        /// <summary>
        /// Generation token: Start increments it, and each coroutine keeps the value it started
        /// with and leaves its loop once the two differ.
        /// </summary>
        private int routineRun;

        private Action WaitCallback;

        /// <summary>
        /// Throws UnityException unless minMaxTimings holds all six keys read later: min_move,
        /// max_move, extra_fake_operations, min_stuck_seconds, min_start and max_start. The
        /// UserManager arrives through an event listener and is dereferenced in
        /// GetPlayerMagicUsage, so it must have been delivered before the first magic check.
        /// </summary>
        public PlayerAutoControllerHintStrategy(IPlayerAutoController playerAutoController, Dictionary<string, float> minMaxTimings, HintStrategy hintStrategy, int magicCount, Dictionary<int[], int> chancesForMagic, int operationsCount) {
            this.playerAutoController = playerAutoController;
            this.minMaxTimings = minMaxTimings;
            this.hintStrategy = hintStrategy;
            this.localMagic = magicCount;

            this.magicChances = chancesForMagic;
            this.nrOfOperationsToUseMagic = operationsCount;

            if (!minMaxTimings.ContainsKey("min_move") || !minMaxTimings.ContainsKey("max_move") || !minMaxTimings.ContainsKey("extra_fake_operations") || !minMaxTimings.ContainsKey("min_stuck_seconds") || !minMaxTimings.ContainsKey("min_start") || !minMaxTimings.ContainsKey("max_start")) {
                throw new UnityException("minMaxTimings must contain min and max value for random hint");
            }

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev => {
                userManager = ev.instance;
            });
            this.state = PlayerAutoControllerStrategyState.Stopped;

            this.WaitCallback = () => {
                this.isDoneWithCurrentCallback = true;
            };

        }

        /// <summary>
        /// Only a Stopped strategy starts a new coroutine. Bumping routineRun makes any older
        /// coroutine still alive return at its next loop check instead of acting alongside the new
        /// one.
        /// </summary>
        public void Start() {
            if (this.state == PlayerAutoControllerStrategyState.Stopped) {
                this.state = PlayerAutoControllerStrategyState.Playing;
                this.routineRun++;
                BelriLin.mono.StartCoroutine(StartRoutine());
            } else {
                this.Log("PlayerAutoControllerHintStrategy Start but current state is " + this.state);
            }
        }

        /// <summary>
        /// Does not end the coroutine directly. The running loop sees Stopped on its next pass and
        /// goes through Exit, which skips its padding delays in this state.
        /// </summary>
        public void Stop() {
            if (this.state != PlayerAutoControllerStrategyState.Stopped) {
                this.state = PlayerAutoControllerStrategyState.Stopped;
            } else {
                this.Log("PlayerAutoControllerHintStrategy Stop but current state is " + this.state);
            }
        }

        /// <summary>
        /// Pausing keeps the coroutine alive; it sleeps one random move time per pass until the
        /// state changes.
        /// </summary>
        public void Pause() {
            if (this.state == PlayerAutoControllerStrategyState.Playing) {
                this.state = PlayerAutoControllerStrategyState.Paused;
            } else {
                this.Log("PlayerAutoControllerHintStrategy Pause but current state is " + this.state);
            }

        }

        public void Resume() {
            if (this.state == PlayerAutoControllerStrategyState.Paused) {
                this.state = PlayerAutoControllerStrategyState.Playing;
            } else {
                this.Log("PlayerAutoControllerHintStrategy Resume but current state is " + this.state);
            }
        }


        /// <summary>
        /// If the callback already ran synchronously, the loop body never executes and this
        /// finishes at once. Otherwise it yields one frame per check.
        /// </summary>
        IEnumerator WaitForCallbackCoroutine() {
            while(!this.isDoneWithCurrentCallback) {
                this.Log("Waiting callback");
                yield return true;
            }
            
            yield break;
        }

        /// <summary>
        /// Counts one operation and waits a random start delay, then loops. Each hint takes two
        /// passes. The first pass fetches it, counts an operation and waits a move time. The next
        /// pass may try magic, then performs the hint, clears it, counts another operation and
        /// waits again. A null hint right after fetching means no move is available, and the
        /// routine exits as stuck.
        /// </summary>
        IEnumerator StartRoutine() {
            int run = this.routineRun;
            this.timeStarted = Time.time;
            this.operationCount++;
            yield return BelriLin.mono.StartCoroutine(Delay(UnityEngine.Random.Range(this.minMaxTimings["min_start"], this.minMaxTimings["max_start"])));
            while (true) {
                if (run != this.routineRun) {
                    yield break;
                }
                if (this.state == PlayerAutoControllerStrategyState.Paused) {
                    yield return BelriLin.mono.StartCoroutine(Delay(this.GetRandomMoveTime()));
                } else if (this.state == PlayerAutoControllerStrategyState.Stopped) {
                    yield return BelriLin.mono.StartCoroutine(Exit(true));
                    yield break;
                } else if (this.state == PlayerAutoControllerStrategyState.Playing) {
                    if (this.nextHintMove == null) {
                        this.operationCount++;
                        
                        this.nextHintMove = this.hintStrategy.getAvailableHint();

                        yield return BelriLin.mono.StartCoroutine(Delay(this.GetRandomMoveTime()));

                        if (this.nextHintMove == null) {
                            yield return BelriLin.mono.StartCoroutine(Exit(true));
                            yield break;
                        }
                    } else {
                        // Integer modulo by zero throws DivideByZeroException, so
                        // nrOfOperationsToUseMagic must be nonzero. Magic is attempted only on
                        // passes that already hold a hint.
                        if (this.operationCount % this.nrOfOperationsToUseMagic == 0) {
                            var mc = this.GetPlayerMagicUsage(BaseHintStrategy.testOverrideChangeRandomUseMagic);
                            if (mc.CanUse) {
                                this.Log("AI is using magic ");
                                // A local charge is spent as soon as use is decided, before the
                                // board reports whether it worked. A failed attempt therefore
                                // still uses up the charge.
                                this.localMagic--;

                                this.isDoneWithCurrentCallback = false;
                                // The routine waits here until the board's magic handler finishes,
                                // since UseMagicAtChance invokes this callback only from AtFinish.
                                this.playerAutoController.UseMagicAtChance(mc.Probability, complete => {
                                    if (complete) {
                                        this.playerAutoController.AddMagicUsedAtMove(this.operationCount);
                                    }
                                    if (this.WaitCallback != null) {
                                        this.WaitCallback();
                                    }
                                });
                                yield return BelriLin.mono.StartCoroutine(WaitForCallbackCoroutine());
                            }
                            else {
                                this.Log("AI will not use magic!");
                            }
                        }
                        
                        switch (this.nextHintMove.GetHintType()) {
                            case HintType.Magic:
                                // Magic hints count toward deckResetMaxCount. Reaching it exits as
                                // stuck; otherwise a card is drawn.
                                this.deckResetTriggeredCount++;
                                if (this.deckResetTriggeredCount >= this.deckResetMaxCount) {
                                    yield return BelriLin.mono.StartCoroutine(Exit(true));
                                    yield break;
                                }
                                
                                this.isDoneWithCurrentCallback = false;
                                this.playerAutoController.DrawCard(WaitCallback);
                                yield return BelriLin.mono.StartCoroutine(WaitForCallbackCoroutine());
                                break;
                            case HintType.DrawCard:
                                this.isDoneWithCurrentCallback = false;
                                this.playerAutoController.DrawCard(WaitCallback);
                                yield return BelriLin.mono.StartCoroutine(WaitForCallbackCoroutine());

                                break;
                            case HintType.CardMove:
                                var cards = new List<Card>();
                                cards.Add(this.nextHintMove.GetCard());

                                this.isDoneWithCurrentCallback = false;

                                this.playerAutoController.MoveCards(cards, this.nextHintMove.GetSource(), this.nextHintMove.GetDestination(), WaitCallback);
                                yield return BelriLin.mono.StartCoroutine(WaitForCallbackCoroutine());
                                break;
                            case HintType.ResetDeck:
                                this.isDoneWithCurrentCallback = false;
                                this.playerAutoController.ResetDeck(false, WaitCallback);
                                yield return BelriLin.mono.StartCoroutine(WaitForCallbackCoroutine());
                                break;

                            default:
                                Logger.Error("AIHINT got hint type not implemented");
                                break;
                        }

                        // Clearing the hint makes the next pass fetch a new one.
                        this.nextHintMove = null;
                        this.operationCount++;

                        yield return BelriLin.mono.StartCoroutine(Delay(this.GetRandomMoveTime()));
                    }
                } else {
                    // Reached only if state holds a value other than the three handled above; the
                    // exception ends the coroutine.
                    throw new UnityException("PlayerAutoControllerHintStrategy : unknown state " + this.state);
                }
            }
        }

        IEnumerator Delay(float seconds) {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// While still running, waits a move time scaled by extra_fake_operations, then pads until
        /// min_stuck_seconds have passed since timeStarted. For example, with min_stuck_seconds at
        /// 20 and 12 seconds elapsed, it waits 8 more. A Stopped strategy skips both waits. It then
        /// logs a summary and reports withStuck through SetStuck, waiting for its callback.
        /// </summary>
        IEnumerator Exit(bool withStuck) {
            this.operationCount++;
            if (this.state != PlayerAutoControllerStrategyState.Stopped) {
                yield return BelriLin.mono.StartCoroutine(Delay(this.GetRandomMoveTime() * this.minMaxTimings["extra_fake_operations"]));
                float timeToWaitMinimum = Time.time - this.timeStarted;
                if (timeToWaitMinimum < this.minMaxTimings["min_stuck_seconds"]) {
                    yield return BelriLin.mono.StartCoroutine(Delay(this.minMaxTimings["min_stuck_seconds"] - timeToWaitMinimum));
                }
            }

            this.Log("AIHINT", "Exit with stuck", withStuck.ToString(), ((Time.time - this.timeStarted).ToString() + " seconds "), (this.operationCount) + " operations", (this.playerAutoController.GetCardsSentToFoundation()) + " cardsSentToFoundation");


            this.isDoneWithCurrentCallback = false;
            this.playerAutoController.SetStuck(withStuck, WaitCallback);
            yield return BelriLin.mono.StartCoroutine(WaitForCallbackCoroutine());

            yield break;
        }


        private float GetRandomMoveTime() {
            return UnityEngine.Random.Range(this.minMaxTimings["min_move"], this.minMaxTimings["max_move"]);
        }

        /// <summary>
        /// With no local charges left, the fresh MagicUsage is returned unchanged. The score
        /// difference is the user player's score minus this player's score. Random.Range(0, 100)
        /// with ints yields 0 to 99, and use requires coin &lt;= chance with chance nonzero. A
        /// chance of 30 allows coins 0 to 30, which is 31 of 100 values, and a chance of 99 or more
        /// always passes. The override flag forces CanUse but keeps the computed probability.
        /// </summary>
        private MagicUsage GetPlayerMagicUsage(bool ignoreChances = false) {
            var magicUsage = new MagicUsage();
            if (this.localMagic == 0) {
                return magicUsage;
            }
            var userPlayer = this.userManager.userPlayer;
            var scoreDiff = userPlayer.gameData.GetPlayerScore() - this.playerAutoController.GetPlayer().gameData.GetPlayerScore();

            var chanceToUse = this.GetChanceForScoreDifference(scoreDiff);
            if (ignoreChances) {
                this.Log("Ignoring Chance random - use magic - set to true forced.");
            }
            magicUsage.CanUse = ignoreChances || (UnityEngine.Random.Range(0, 100) <= chanceToUse && chanceToUse != 0);
            magicUsage.Probability = chanceToUse;

            return magicUsage;
        }

        /// <summary>
        /// Tests each key's first two entries against scoreDiff with IntIsInRange. When several
        /// ranges match, the one enumerated last wins, and no match yields 0.
        /// </summary>
        protected int GetChanceForScoreDifference(long scoreDiff) {
            int chance = 0;
            foreach (var key in this.magicChances.Keys) {
                if (this.IntIsInRange(scoreDiff, key[0], key[1])) {
                    chance = this.magicChances[key];
                }
            }
            return chance;
        }


    }
}
