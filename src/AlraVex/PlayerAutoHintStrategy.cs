/*
 * Plays an automatic opponent's whole turn synchronously, with no delays, when Start is called.
 * Run alternates between fetching a hint and performing it through the IPlayerAutoController until
 * the maxOperationCount budget is spent or no move remains. Along the way it tries magic at fixed
 * operation intervals, with chances taken from per-operation tables and lowered by AI level. After
 * the loop it may try a series of extra magic uses, then calls two overridable hooks around an
 * optional forced deck reset. Magic rolls use an MHRandom built from the options' seed when that
 * seed is nonzero.
 */
using HintPowerUp;
using Jalbelio.Framework.MHRandom;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVex {
    public class PlayerAutoHintStrategy : BaseHintStrategy, IPlayerAutoControllerStrategy {
        private bool useMagic;
        private int maxOperationCount;

        /// <summary>
        /// Maps the operation number at which magic is tried to a base percentage chance. Every
        /// multiple of nrOfOperationsToUseMagic that Run reaches needs an entry, or
        /// GetPlayerMagicUsage throws.
        /// </summary>
        private Dictionary<int, int> aiLevelMagicChance;

        private int extraMagicOperationCount;
        /// <summary>
        /// Base chances for the extra magic attempts after the loop, with attempt 1 at position 0.
        /// It needs at least extraMagicOperationCount entries.
        /// </summary>
        private List<int> extraMagicAiLevelChances;
        private bool resetDeckAtEnd;

        /// <summary>
        /// A zero seed means no seeded generator is created.
        /// </summary>
        private int randomSeed;
        /// <summary>
        /// -1 means no fixed level. Any other value is subtracted directly in place of playerLevel
        /// times levelModifier.
        /// </summary>
        private int fixedAiLevel = -1;

        public PlayerAutoHintStrategy(IPlayerAutoController playerAutoController, HintStrategy hintStrategy, PlayerAutoHintStrategyOptions options) {
            this.playerAutoController = playerAutoController;
            this.hintStrategy = hintStrategy;
            this.localMagic = options.magicCount;
            this.aiLevelMagicChance = options.aiLevelMagicChances;
            this.nrOfOperationsToUseMagic = options.magicOperationsCount;
            this.maxOperationCount = options.maxOperationCount;
            this.fixedAiLevel = options.fixedAiLevel;
            this.extraMagicOperationCount = options.extraMagicOperationCount;
            this.extraMagicAiLevelChances = options.extraMagicAiLevelChances;
            this.useMagic = options.useMagic;
            this.resetDeckAtEnd = options.resetDeckAtEnd;
            this.randomSeed = options.randomSeed;

            this.playerLevel = options.playerLevel;
            this.levelModifier = options.levelModifier;
        }

        /// <summary>
        /// Runs to completion before returning, so the controller receives every move within this
        /// call.
        /// </summary>
        public void Start() {
            this.Run(this.maxOperationCount);
        }

        /// <summary>
        /// Run finishes inside Start, so there is never a running strategy to stop, pause or
        /// resume; these three methods only log.
        /// </summary>
        public void Stop() {
            this.Log("Stub method : Strategy cannot be stopped!");
        }

        public void Pause() {
            this.Log("Stub method : Strategy cannot be paused!");
        }

        public void Resume() {
            this.Log("Stub method : Strategy cannot be resumed!");
        }

        /// <summary>
        /// Each hint costs two operations, one to fetch it and one to perform it, and the loop
        /// continues while operationCount is at most moveCount. Magic is checked at the top of a
        /// pass when useMagic is on and operationCount is a nonzero multiple of
        /// nrOfOperationsToUseMagic. Magic completion callbacks record operationCount as read when
        /// the callback runs.
        /// </summary>
        protected void Run(int moveCount) {
            MHRandom random = null;
            // Without magic or with a zero seed, random stays null and the rolls use
            // UnityEngine.Random.
            if (this.useMagic && this.randomSeed != 0) { 
                random = new MHRandom(this.randomSeed);
                this.Log("Init random with seed " + this.randomSeed);
            }
            this.timeStarted = Time.time;
            while (this.operationCount <= moveCount) {
                if (this.useMagic && this.operationCount != 0 && this.operationCount % this.nrOfOperationsToUseMagic == 0) {
                    var mc = this.GetPlayerMagicUsage(this.operationCount, BaseHintStrategy.testOverrideChangeRandomUseMagic, random);
                    if (mc.CanUse) {
                        this.localMagic--;
                        this.playerAutoController.UseMagicAtChance(mc.Probability, complete => {
                            if (complete) {
                                this.playerAutoController.AddMagicUsedAtMove(this.operationCount);
                            }
                        });
                    }
                }

                if (this.nextHintMove == null) {
                    this.operationCount++;
                    this.nextHintMove = this.hintStrategy.getAvailableHint();
                    if (this.nextHintMove == null) {
                        // STUCK force exit the operation loop, so we can do the magic and extra magic before resetting
                        this.operationCount = moveCount + 1;
                    }
                } else {
                    
                    this.operationCount++;

                    if (!this.DoNextHintMove()) {
                        // STUCK force exit the operation loop, so we can do the magic and extra magic before resetting
                        this.operationCount = moveCount + 1;
                    }
                    
                    this.nextHintMove = null;
                }
            }

            // Extra attempts are numbered from 1. Each successful roll spends a local charge
            // regardless of how the board reports the outcome.
            if (this.useMagic && this.extraMagicOperationCount != 0) {
                for (int i = 1; i <= this.extraMagicOperationCount; i++) {
                    var mc = this.GetPlayerExtraMagicUsage(i, BaseHintStrategy.testOverrideChangeRandomUseMagic, random);
                    if (mc.CanUse) {
                        this.localMagic--;
                        this.playerAutoController.UseMagicAtChance(mc.Probability, complete => {
                            if (complete) {
                                this.playerAutoController.AddMagicUsedAtMove(this.operationCount);
                            }
                        });
                    }
                }
            }


            // Subclasses see this order: extra magic, the before hook, an optional reset with
            // forceReset true, then the after hook.
            this.DoExtraActionsBefreDeckReset();

            if (this.resetDeckAtEnd) {
                this.playerAutoController.ResetDeck(forceReset: true);
            }

            this.DoExtraActionsAfterDeckReset();
        }

        /// <summary>
        /// Returns false only when a Magic hint brings deckResetTriggeredCount up to
        /// deckResetMaxCount, which Run treats as stuck. Every other type returns true, including
        /// unknown ones that are only logged. No callbacks are passed, since nothing here waits on
        /// them.
        /// </summary>
        private bool DoNextHintMove() {
            switch (this.nextHintMove.GetHintType()) {
                case HintType.Magic:
                    this.deckResetTriggeredCount++;
                    if (this.deckResetTriggeredCount >= this.deckResetMaxCount) {
                        return false;
                    }
                    
                    this.playerAutoController.DrawCard();
                    break;
                case HintType.DrawCard:
                    this.playerAutoController.DrawCard();
                    break;
                case HintType.CardMove:
                    var cards = new List<Card>();
                    cards.Add(this.nextHintMove.GetCard());
                    this.playerAutoController.MoveCards(cards, this.nextHintMove.GetSource(), this.nextHintMove.GetDestination());
                    break;
                case HintType.ResetDeck:
                    this.playerAutoController.ResetDeck();
                    break;
                default:
                    Logger.Error("AIHINT got hint type not implemented");
                    break;
            }
            return true;
        }

        /// <summary>
        /// A forced use sets CanUse with probability 100. Otherwise the chance is the table value
        /// minus fixedAiLevel, or minus playerLevel times levelModifier, floored at 0. For example,
        /// 50 with level 3 and modifier 5 gives 35. With UnityEngine.Random.Range(0, 100) the coin
        /// is 0 to 99, and use needs coin &lt;= chance with chance nonzero, so 35 succeeds on 36 of
        /// 100 values.
        /// </summary>
        private MagicUsage GetPlayerMagicUsage(int moveCount, bool ignoreChances = false, MHRandom random = null) {
            var magicUsage = new MagicUsage();

            if (ignoreChances) {
                magicUsage.CanUse = true;
                magicUsage.Probability = 100;
                this.Log(this.operationCount + " -> AI Action is UseMagic FORCED!");
            } else {
                if (this.aiLevelMagicChance.ContainsKey(moveCount)) {
                    if (this.fixedAiLevel != -1)
                        magicUsage.Probability = this.aiLevelMagicChance[moveCount] - this.fixedAiLevel;
                    else
                        magicUsage.Probability = this.aiLevelMagicChance[moveCount] - this.playerLevel * this.levelModifier;
                    
                    magicUsage.Probability = Mathf.Max(0, magicUsage.Probability);
                } else {
                    throw new UnityEngine.UnityException("Magic chance not implemented from " + moveCount + "th move!");
                }

                int coin = 0;
                if (random != null) {
                    coin = random.Range(0, 100);
                }
                else {
                    coin = UnityEngine.Random.Range(0, 100);
                }

                magicUsage.CanUse = coin <= magicUsage.Probability && magicUsage.Probability != 0;
                
                if (magicUsage.CanUse) {
                    this.Log(this.operationCount + " -> AI Action is UseMagic, probability = " + coin + " <= " + magicUsage.Probability);
                } else {
                    this.Log(this.operationCount + " -> AI UseMagic failed, probability = " + coin + " > " + magicUsage.Probability);
                }
            }

            return magicUsage;
        }

        /// <summary>
        /// Applies the same rule as GetPlayerMagicUsage, but the base chance comes from
        /// extraMagicAiLevelChances at position extraMagicMoveCount minus 1. Numbers outside 1 to
        /// the list length throw.
        /// </summary>
        private MagicUsage GetPlayerExtraMagicUsage(int extraMagicMoveCount, bool ignoreChances = false, MHRandom random = null) {
            var magicUsage = new MagicUsage();

            if (ignoreChances) {
                magicUsage.CanUse = true;
                magicUsage.Probability = 100;
                this.Log(this.operationCount + " -> AI Action is UseSecondMagic FORCED!");
            } else {
                int index = extraMagicMoveCount - 1;
                if (index >= 0 && index < this.extraMagicAiLevelChances.Count) {
                    if (this.fixedAiLevel != -1)
                        magicUsage.Probability = this.extraMagicAiLevelChances[index] - this.fixedAiLevel;
                    else
                        magicUsage.Probability = this.extraMagicAiLevelChances[index] - this.playerLevel * this.levelModifier;
                    
                    magicUsage.Probability = Mathf.Max(0, magicUsage.Probability);
                } else {
                    throw new UnityEngine.UnityException("Magic chance not implemented for " + extraMagicMoveCount + "th extra magic move!");
                }
                
                int coin = 0;
                if (random != null) {
                    coin = random.Range(0, 100);
                }
                else {
                    coin = UnityEngine.Random.Range(0, 100);
                }
                
                magicUsage.CanUse = coin <= magicUsage.Probability && magicUsage.Probability != 0;

                if (magicUsage.CanUse) {
                    this.Log(this.operationCount + " -> AI Action is UseExtraMagic " + extraMagicMoveCount + ", probability = " + coin + " <= " + magicUsage.Probability);
                } else {
                    this.Log(this.operationCount + " -> AI UseExtraMagic " + extraMagicMoveCount + " failed, probability = " + coin + " > " + magicUsage.Probability);
                }
            }

            return magicUsage;
        }

        /// <summary>
        /// Empty hooks for subclasses, run after the extra magic and on either side of the optional
        /// deck reset.
        /// </summary>
        protected virtual void DoExtraActionsBefreDeckReset() { }

        protected virtual void DoExtraActionsAfterDeckReset() { }
    }
}
