/*
 * Picks one hint for the board by running groups of hint conditions in a fixed priority order.
 * Each HintConditionType maps to a list of IHintCondition. GetHintPriorities supplies the order of
 * the types, and the first non-null hint from the first type that yields one is returned.
 * GetAvailableMagicHint limits the search to the power-up types, and GetAvailableHintWihtoutMagic
 * skips them. Subclasses can swap the dictionary in their constructor and override
 * GetHintPriorities. No lookup may run after CustomRelease has nulled the dictionary.
 */
namespace Jalbelio.BoardV2.Hint
{
    /// <summary>
    /// Looks for an available hint by evaluating the hint conditions in order of priority.
    /// </summary>
    public class HintStrategy : SolitaireBoardComponent
    {
        /// <summary>
        /// PowerUpAndFacedownCardsAfterDeckreset and MagicAndFacedownCardsAfterDeckreset are not
        /// registered here. They are used by HintStrategyTower.
        /// </summary>
        protected enum HintConditionType
        {
            FoundationMove = 0,
            PileMove = 1,
            DiscardMove = 2,
            MagicAfterDeckDrawReset = 3,
            DrawCard = 4,
            DrawDeckReset = 5,
            MagicWhenDrawEmpty = 6,
            PowerUpAndFacedownCardsAfterDeckreset = 7,
            MagicAndFacedownCardsAfterDeckreset = 8,
        }

        /// <summary>
        /// Within each list, conditions run in insertion order; for PileMove,
        /// UnlockCardOrEmptySpace is asked before MoveKingFromPile.
        /// </summary>
        protected System.Collections.Generic.Dictionary<HintConditionType, System.Collections.Generic.List<IHintCondition>> hintConditions;

        /// <summary>
        /// Array order is the search order; a type listed here but missing from hintConditions just
        /// yields null.
        /// </summary>
        private HintConditionType[] hintPriorities = new HintConditionType[]
        {
            HintConditionType.FoundationMove,
            HintConditionType.PileMove,
            HintConditionType.DiscardMove,
            HintConditionType.MagicAfterDeckDrawReset,
            HintConditionType.DrawCard,
            HintConditionType.DrawDeckReset,
            HintConditionType.MagicWhenDrawEmpty
        };

        public HintStrategy(SolitaireBoardModel boardModel) : base(boardModel)
        {
            hintConditions = new System.Collections.Generic.Dictionary<HintConditionType, System.Collections.Generic.List<IHintCondition>>() {
                { HintConditionType.FoundationMove, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.CardsToFoundation() } },
                { HintConditionType.PileMove, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.UnlockCardOrEmptySpace(), new HintCondition.MoveKingFromPile() } },
                { HintConditionType.DiscardMove, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.MoveKingFromDiscard(), new HintCondition.MoveCardFromDiscard() } },
                { HintConditionType.MagicAfterDeckDrawReset, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.MagicAfterDeckReset() } },
                { HintConditionType.DrawCard, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.DrawCard() } },
                { HintConditionType.DrawDeckReset, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.DeckReset() } },
                { HintConditionType.MagicWhenDrawEmpty, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.MagicWhenDrawIsEmpty() } },
            };
        }

        protected override void CustomRelease()
        {
            // After this the dictionary is null, so any later GetAvailable* call would throw a
            // NullReferenceException in EvaluateConditionType.
            hintConditions.Clear();
            hintConditions = null;
        }

        /// <summary>
        /// Every GetAvailable* method reads its order from here, so an override changes all three
        /// searches at once.
        /// </summary>
        protected virtual HintConditionType[] GetHintPriorities()
        {
            return hintPriorities;
        }

        public Hint GetAvailableHint()
        {
            foreach (HintConditionType conditionType in GetHintPriorities())
            {
                var hint = EvaluateConditionType(conditionType);
                if (hint != null)
                {
                    return hint;
                }
            }

            return null;
        }

        /// <summary>
        /// With the base priorities only MagicAfterDeckDrawReset and then MagicWhenDrawEmpty are
        /// evaluated.
        /// </summary>
        public Hint GetAvailableMagicHint()
        {
            foreach (HintConditionType conditionType in GetHintPriorities())
            {
                if (!IsPowerUpHintConditionType(conditionType))
                {
                    continue;
                }

                var hint = EvaluateConditionType(conditionType);
                if (hint != null)
                {
                    return hint;
                }
            }

            return null;
        }

        /// <summary>
        /// With the base priorities this evaluates FoundationMove, PileMove, DiscardMove, DrawCard
        /// and DrawDeckReset, in that order.
        /// </summary>
        public Hint GetAvailableHintWihtoutMagic()
        {
            foreach (HintConditionType conditionType in GetHintPriorities())
            {
                if (IsPowerUpHintConditionType(conditionType))
                {
                    continue;
                }

                var hint = EvaluateConditionType(conditionType);
                if (hint != null)
                {
                    return hint;
                }
            }

            return null;
        }

        // returns the first hint found by the conditions registered for the given type
        private Hint EvaluateConditionType(HintConditionType conditionType)
        {
            // Types with no registered list, such as a type left out by a subclass, count as "no
            // hint" rather than throwing.
            if (!hintConditions.ContainsKey(conditionType))
            {
                return null;
            }

            foreach (IHintCondition condition in hintConditions[conditionType])
            {
                var hint = condition.Evaluate(myBoard);
                if (hint != null)
                {
                    return hint;
                }
            }

            return null;
        }

        /// <summary>
        /// Defines which types count as magic or power-up for the two filtered searches; all four
        /// must be listed here for the filter to treat them alike.
        /// </summary>
        private bool IsPowerUpHintConditionType(HintConditionType conditionType)
        {
            return conditionType == HintConditionType.MagicAfterDeckDrawReset
                || conditionType == HintConditionType.MagicWhenDrawEmpty
                || conditionType == HintConditionType.PowerUpAndFacedownCardsAfterDeckreset
                || conditionType == HintConditionType.MagicAndFacedownCardsAfterDeckreset;
        }
    }
}
