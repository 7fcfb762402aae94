/*
 * Plays a solitaire board automatically by repeatedly asking the hint strategy for a move and
 * applying it through a PlayerHelperController. Run alternates two steps, fetching a hint and then
 * executing it, and each step counts as one operation. The loop ends when maxOperationCount is
 * passed, no hint is available, or a move can't be made. Magic use follows either a fixed scenario
 * schedule from shuffleModel or per-operation chances reduced by player level, rolled on a seeded
 * MHRandom when a seed is given; each use is counted and its operation number recorded. Afterwards
 * Run may try extra magic, reset the deck and make puzzle moves.
 */
using UnityEngine;
using Jalbelio.Framework.MHRandom;
using System.Collections.Generic;
using AlraVex;
using Jalbelio.BoardV2.Hint;

namespace Jalbelio.BoardV2.PlayerHelper
{
    public class PlayerHelper : SolitaireBoardComponent
    {
        /// <summary>
        /// Static switch shared by every instance: when true, the probability checks always succeed
        /// and never consult the chance tables.
        /// </summary>
        public static bool testOverrideChangeRandomUseMagic = false;

        PlayerAutoHintStrategyOptions options;
        HintStrategy hintStrategy;

        PlayerHelperController playerHelperController;

        int operationCount;
        int deckResetTriggeredCount;

        int magicUsed;
        /// <summary>
        /// Holds the operation count at each magic use, in order. GetMoveMagicUsage returns this
        /// same list, not a copy.
        /// </summary>
        List<int> moveMagicUsage;

        public PlayerHelper(SolitaireBoardModel boardModel, PlayerAutoHintStrategyOptions options)
            : base(boardModel)
        {
            // The hint manager and its strategy must exist before construction, because the
            // strategy is captured once here.
            if (boardModel.managers.hintManager == null || boardModel.managers.hintManager.strategy == null)
                throw new UnityException("PlayerHelper initialized before hint strategy," + 
                    " move init after hint!");
            
            hintStrategy = boardModel.managers.hintManager.strategy;

            playerHelperController = new PlayerHelperController(myBoard);

            this.options = options;

            this.moveMagicUsage = new List<int>();
            this.magicUsed = 0;
        }

        protected override void CustomRelease()
        {
            playerHelperController.Release();
            playerHelperController = null;
        }

        public void Start()
        {
            Run();
        }

        void Run()
        {
            this.Log("Starting with player level : " + options.playerLevel);

            MHRandom helperRandom = null;

            // A seed of 0 means no seeded generator, so the rolls fall back to UnityEngine.Random.
            if (options.useMagic && options.randomSeed != 0)
            {
                helperRandom = new MHRandom(options.randomSeed);
            }

            Hint.Hint queuedHint = null;

            // Every early exit forces operationCount to max + 1, so this condition is the only
            // loop exit.
            while (operationCount <= options.maxOperationCount)
            {
                // A non-empty scenario takes priority and doesn't check options.useMagic.
                // magicOperationsCount must be non-zero because it is a divisor. Example: scenario
                // B with magicOperationsCount 10 uses magic at operations 50, 60, 70, 80 and 90.
                if (options.shuffleModel != null && !string.IsNullOrEmpty(options.shuffleModel.GetScenario()))
                {
                    if (CanUseMagic(options.shuffleModel.GetScenario(), operationCount))
                    {
                        if (operationCount % options.magicOperationsCount == 0)
                        {
                            this.Log("PlayerHelper use magic at: " + operationCount + " scenario: " + options.shuffleModel.GetScenario());
                            playerHelperController.UseMagic();
                            magicUsed++;
                            moveMagicUsage.Add(operationCount);
                        }
                    }

                }
                else if (options.useMagic && operationCount != 0
                    && (operationCount % options.magicOperationsCount 
                        == 0))
                {
                    // Unless the test override is on, aiLevelMagicChances needs a key for every
                    // multiple up to the maximum, because a missing key throws. Example: a step of
                    // 10 and a maximum of 40 need keys 10, 20, 30 and 40.
                    if (GetPlayerMagicUsage(operationCount, testOverrideChangeRandomUseMagic, helperRandom).CanUse)
                    {
                        this.Log("PlayerHelper use magic at: " + operationCount);
                        playerHelperController.UseMagic();
                        magicUsed++;
                        moveMagicUsage.Add(operationCount);
                    }
                }

                if (queuedHint == null)
                {
                    operationCount++;
                    queuedHint = hintStrategy.GetAvailableHint();

                    if (queuedHint == null)
                    {
                        // With no hint available, the run ends after this iteration.
                        operationCount = options.maxOperationCount + 1;
                    }
                    else
                    {
                        queuedHint.releaseAfterProcessing = true;
                    }
                }
                else
                {
                    operationCount++;
                    // DoNextHintMove returning false ends the run; the hint is cleared in either
                    // case so the next iteration fetches a new one.
                    if (!DoNextHintMove(queuedHint))
                    {
                        operationCount = options.maxOperationCount + 1;

                    }
                    queuedHint = null;
                }
            }

            // If the loop stopped right after a fetch, that hint was never executed, so it is
            // finished here.
            if (queuedHint != null)
            {
                queuedHint.FinishedProcessing();
            }

            // Extra attempts all happen at the final operationCount. Example: max 100, extra 3,
            // scenario E, ending at 101: 101 ≤ 103, so all three attempts use magic.
            if (options.useMagic && options.extraMagicOperationCount != 0)
            {
                for (int i = 1; i <= options.extraMagicOperationCount; i++)
                {
                    if (options.shuffleModel != null && !string.IsNullOrEmpty(options.shuffleModel.GetScenario()))
                    {
                        if (CanUseExtraMagic(options.shuffleModel.GetScenario(), operationCount))
                        {
                            this.Log("PlayerHelper use extra magic at: " + operationCount + " scenario: " + options.shuffleModel.GetScenario());
                            playerHelperController.UseMagic();
                            magicUsed++;
                            moveMagicUsage.Add(operationCount);
                        }

                    }
                    else if (GetPlayerExtraMagicUsage(i, testOverrideChangeRandomUseMagic, helperRandom).CanUse)
                    {
                        this.Log("PlayerHelper use extra magic at: " + operationCount);
                        playerHelperController.UseMagic();
                        magicUsed++;
                        moveMagicUsage.Add(operationCount);
                    }
                }

            }

            // Hook order: before-reset actions, then the optional deck reset, then after-reset
            // actions.
            DoExtraActionsBefreDeckReset();

            if (options.resetDeckAtEnd)
            {
                playerHelperController.ResetDeck();
            }

            DoExtraActionsAfterDeckReset();
        }

        /// <summary>
        /// Returns false only when a magic or reshuffle hint can't be converted or the deck-reset
        /// limit is reached. Unknown types are logged and finished but still return true.
        /// </summary>
        bool DoNextHintMove(Hint.Hint nextHintMove)
        {
            switch (nextHintMove.type)
            {
                case HintPowerUp.HintType.Magic:
                case HintPowerUp.HintType.Reshuffle:
                    // Magic and reshuffle hints are never played as magic; they become a draw or a
                    // deck reset.
                    Hint.Hint drawCardHint = ConvertMagicHintToDrawCardHint(nextHintMove);

                    if (drawCardHint != null)
                    {
                        nextHintMove.FinishedProcessing();
                        // The converted hint is finished by the controller's DoMove, which also
                        // finishes every hint passed to it.
                        drawCardHint.releaseAfterProcessing = true;
                        playerHelperController.DoMove(drawCardHint);
                    }
                    else
                    {
                        this.Log("Ai exiting because magic hint and draw and discard are empty!");
                        nextHintMove.FinishedProcessing();
                        return false;
                    }

                    break;
                case HintPowerUp.HintType.DrawCard:
                    playerHelperController.DoMove(nextHintMove);
                    break;
                case HintPowerUp.HintType.CardMove:
                    playerHelperController.DoMove(nextHintMove);
                    break;
                case HintPowerUp.HintType.ResetDeck:
                    // Only hint-driven resets count toward the limit. A reset that comes from
                    // converting a magic hint, or the reset at the end of Run, doesn't count. With
                    // a limit of 2, the third reset hint ends the run.
                    if (deckResetTriggeredCount >= options.deckResetMaxCount)
                    {
                        this.Log("Ai exiting because we reached deck reset limit");
                        nextHintMove.FinishedProcessing();
                        return false;
                    }
                    else
                    {
                        deckResetTriggeredCount++;
                        playerHelperController.DoMove(nextHintMove);
                    }
                    break;
                default: // Invalid
                    Logger.Error("AIHINT got hint type not implemented");
                    nextHintMove.FinishedProcessing();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Schedule by scenario: A never, B for operations 50–99, C and E from 100 on, D and F from
        /// 50 on, and any other value never.
        /// </summary>
        bool CanUseMagic(string scenario, int opCount)
        {
            switch (scenario)
            {
                case "A":
                    return false;
                case "B":
                    if (opCount >= 50 && opCount < 100)
                        return true;
                    else
                        return false;
                case "C":
                    if (opCount >= 100)
                        return true;
                    else
                        return false;
                case "D":
                    if (opCount >= 50 || opCount >= 100)
                        return true;
                    else
                        return false;
                case "E":
                    if (opCount >= 100)
                        return true;
                    else
                        return false;
                case "F":
                    if (opCount >= 50 || opCount >= 100)
                        return true;
                    else
                        return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only scenarios E and F allow extra magic, and only while opCount ≤ maxOperationCount +
        /// extraMagicOperationCount.
        /// </summary>
        bool CanUseExtraMagic(string scenario, int opCount)
        {
            switch (scenario)
            {
                case "A":
                    return false;
                case "B":
                    return false;
                case "C":
                    return false;
                case "D":
                    return false;
                case "E":
                case "F":
                    if (opCount <= options.maxOperationCount + options.extraMagicOperationCount)
                        return true;
                    else
                        return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Probability is the table chance minus fixedAiLevel (when it isn't −1) or minus
        /// playerLevel × levelModifier, floored at 0, and the roll comes from Range(0, 100).
        /// Example: chance 40, level 3, modifier 5 gives 25, so a roll of 25 succeeds and 26 fails.
        /// A probability of 0 never succeeds, even on a roll of 0.
        /// </summary>
        MagicUsage GetPlayerMagicUsage(int moveCount, bool ignoreChances = false, MHRandom random = null)
        {
            MagicUsage usage = new MagicUsage();
            if (ignoreChances)
            {
                usage.CanUse = true;
                usage.Probability = 100;
            }
            else
            {
                if (options.aiLevelMagicChances.ContainsKey(moveCount))
                {
                    if (options.fixedAiLevel != -1)
                        usage.Probability = options.aiLevelMagicChances[moveCount] - options.fixedAiLevel;
                    else
                        usage.Probability = options.aiLevelMagicChances[moveCount] - options.playerLevel * options.levelModifier;
                    usage.Probability = Mathf.Max(0, usage.Probability);
                }
                else
                {
                    throw new UnityException("Magic chance not implemented from " + moveCount + "th move!");
                }

                int randomUseMagic = 0;

                if (random != null)
                    randomUseMagic = random.Range(0, 100);
                else
                    randomUseMagic = UnityEngine.Random.Range(0, 100);

                usage.CanUse = (randomUseMagic <= usage.Probability && usage.Probability != 0);
                if (usage.CanUse)
                {
                    this.Log(operationCount + " -> AI Action is UseMagic, probability = " + randomUseMagic + " <= " + usage.Probability);
                }
                else
                {
                    this.Log(operationCount + " -> AI UseMagic failed, probability = " + randomUseMagic + " > " + usage.Probability);
                }
            }

            return usage;
        }

        /// <summary>
        /// Same rule as GetPlayerMagicUsage, but the chance comes from a list indexed by attempt
        /// number minus one; an index outside the list throws.
        /// </summary>
        MagicUsage GetPlayerExtraMagicUsage(int extraMagicMoveCount, bool ignoreChances = false, MHRandom random = null)
        {
            MagicUsage usage = new MagicUsage();
            if (ignoreChances)
            {
                usage.CanUse = true;
                usage.Probability = 100;
            }
            else
            {
                int arrayIndex = extraMagicMoveCount - 1;
                if (arrayIndex >= 0 && arrayIndex < options.extraMagicAiLevelChances.Count)
                {
                    if (options.fixedAiLevel != -1)
                        usage.Probability = options.extraMagicAiLevelChances[arrayIndex] - options.fixedAiLevel;
                    else
                        usage.Probability = options.extraMagicAiLevelChances[arrayIndex] - options.playerLevel * options.levelModifier;
                    usage.Probability = Mathf.Max(0, usage.Probability);
                }
                else
                {
                    throw new UnityException("Magic chance not implemented for " + extraMagicMoveCount + "th extra magic move!");
                }

                int randomUseExtraMagic = 0;

                if (random != null)
                    randomUseExtraMagic = random.Range(0, 100);
                else
                    randomUseExtraMagic = UnityEngine.Random.Range(0, 100);

                usage.CanUse = (randomUseExtraMagic <= usage.Probability && usage.Probability != 0);
                if (usage.CanUse)
                {
                    this.Log(operationCount + " -> AI Action is UseExtraMagic " + extraMagicMoveCount + ", probability = " + randomUseExtraMagic + " <= " + usage.Probability);
                }
                else
                {
                    this.Log(operationCount + " -> AI UseExtraMagic " + extraMagicMoveCount + " failed, probability = " + randomUseExtraMagic + " > " + usage.Probability);
                }
            }

            return usage;
        }

        protected virtual void DoExtraActionsBefreDeckReset()
        {
        }

        /// <summary>
        /// Puzzle moves happen only when doExtraMoves is set, after any deck reset.
        /// </summary>
        protected virtual void DoExtraActionsAfterDeckReset()
        {
            if (options.doExtraMoves)
                DoPuzzleMoves_V1();
        }

        public int GetMagicUsed()
        {
            return magicUsed;
        }

        public List<int> GetMoveMagicUsage()
        {
            return moveMagicUsage;
        }

        /// <summary>
        /// If the draw and discard piles are both empty, returns null. If only the draw pile is
        /// empty, returns a deck-reset hint. Otherwise returns a pooled DrawCard hint that moves
        /// the draw pile's last card to the discard pile.
        /// </summary>
        Hint.Hint ConvertMagicHintToDrawCardHint(Hint.Hint magicHint)
        {
            if (myBoard.boardController.boardState.GetDrawPile().cards.Count == 0)
            {
                if (myBoard.boardController.boardState.GetDiscardPile().cards.Count == 0)
                {
                    return null;
                }
                else
                {
                    return Hint.Hint.DeckResetHint();
                }
            }

            Hint.Hint playerHelperHint = MovePayload.ObjectPool.Get<Hint.Hint>();

            playerHelperHint.type = HintPowerUp.HintType.DrawCard;
            playerHelperHint.cards = new List<Card>() { myBoard.boardController.boardState.GetDrawPile().GetLastCard() };

            playerHelperHint.source = myBoard.boardController.boardState.GetDrawPile();
            playerHelperHint.destination = myBoard.boardController.boardState.GetDiscardPile();

            playerHelperHint.moveCardType = MovePayload.Type.CardTap;
            playerHelperHint.moveCardSource = MovePayload.Source.Hint;

            return playerHelperHint;
        }

        /// <summary>
        /// First, among tableau piles with at least two face-up cards, takes the last face-up card
        /// with the lowest value (ties keep the earlier pile) and puts it face down at index 0 of
        /// the draw pile. Then it takes the highest top card among non-empty foundations and puts
        /// it into the middle of the draw pile.
        /// </summary>
        void DoPuzzleMoves_V1()
        {
            //get lowest card
            Pile lowCardPile = null;
            Card lowCard = null;

            foreach (Pile p in myBoard.boardController.boardState.GetTableauPiles())
            {
                var upCards = p.GetCards(Card.Face.Up);
                if (upCards == null || upCards.Count < 2)
                    continue;

                Card lastCard = upCards[upCards.Count - 1];
                if (lowCard == null || lastCard.AsPlayingCard.value < lowCard.AsPlayingCard.value)
                {
                    lowCard = lastCard;
                    lowCardPile = p;
                }
            }

            if (lowCard != null)
            {
                playerHelperController.DoPuzzleMove(lowCard, lowCardPile, myBoard.boardController.boardState.GetDrawPile(), 0);
            }

            Card highCard = null;
            foreach (Pile p in myBoard.boardController.boardState.GetFoundations())
            {
                if (p.Count == 0)
                    continue;

                Card pileHighCard = p.GetLastCard();
                if (highCard == null || pileHighCard.AsPlayingCard.value > highCard.AsPlayingCard.value)
                {
                    highCard = pileHighCard;
                    // lowCardPile is reused to hold the foundation the high card comes from.
                    lowCardPile = p;
                }
            }

            if (highCard != null)
            {
                // Count is taken after the first puzzle move, and integer division already floors
                // it; for example, 7 cards gives index 3.
                int destinationIndex = Mathf.FloorToInt(myBoard.boardController.boardState.GetDrawPile().Count / 2);
                playerHelperController.DoPuzzleMove(highCard, lowCardPile, myBoard.boardController.boardState.GetDrawPile(), destinationIndex);
            }
        }
    }
}
