/*
 * Hint strategy for the Tower mode. It replaces the base conditions and priority order, and
 * registers only one of the two facedown-after-reset conditions. When MenuBarTowerStyle reports
 * noReshuffleButton, the magic condition is used; otherwise, or when there is no MenuBarTowerStyle
 * instance, the power-up condition is used. The unregistered one stays in the priority list and
 * yields null through the ContainsKey check. The base magic types are neither listed nor
 * registered, so GetAvailableMagicHint only ever evaluates the registered facedown condition.
 */
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Hint;

namespace Jalbelio.Tower.Hint
{
    public class HintStrategyTower : HintStrategy
    {
        /// <summary>
        /// The facedown-after-reset checks sit between DiscardMove and DrawCard, so they are tried
        /// before any draw or deck-reset hint.
        /// </summary>
        private HintConditionType[] hintPriorities = new HintConditionType[] //Note: in HintStrategy is defined some MAGIC cards condition. If in future this should become a thing again, add them here too.
        {
            HintConditionType.FoundationMove,
            HintConditionType.PileMove,
            HintConditionType.DiscardMove,
            HintConditionType.PowerUpAndFacedownCardsAfterDeckreset,
            HintConditionType.MagicAndFacedownCardsAfterDeckreset,
            HintConditionType.DrawCard,
            HintConditionType.DrawDeckReset,
        };

        public HintStrategyTower(SolitaireBoardModel boardModel) : base(boardModel)
        {
            // Replaces the dictionary built by the base constructor, which already ran, so the
            // base magic conditions are not available in this mode.
            hintConditions = new System.Collections.Generic.Dictionary<HintConditionType, System.Collections.Generic.List<IHintCondition>>() {
                { HintConditionType.FoundationMove, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.CardsToFoundation() } },
                { HintConditionType.PileMove, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.UnlockCardOrEmptySpace(), new HintCondition.MoveKingFromPile() } },
                { HintConditionType.DiscardMove, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.MoveKingFromDiscard(), new HintCondition.MoveCardFromDiscard() } },
                { HintConditionType.DrawCard, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.DrawCard() } },
                { HintConditionType.DrawDeckReset, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.DeckReset() } },
            };

            if (MenuBarTowerStyle.Instance != null && MenuBarTowerStyle.Instance.noReshuffleButton)
            {
                hintConditions.Add(HintConditionType.MagicAndFacedownCardsAfterDeckreset, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.HasMagicAndFacedownCardsAfterDeckreset() });
            }
            else
            {
                hintConditions.Add(HintConditionType.PowerUpAndFacedownCardsAfterDeckreset, new System.Collections.Generic.List<IHintCondition>() { new HintCondition.HasPowerupAndFacedownCardsAfterDeckreset() });
            }
        }

        /// <summary>
        /// Needed because the base field is private. Without this override the base order would be
        /// used, and it does not contain the two facedown types.
        /// </summary>
        protected override HintConditionType[] GetHintPriorities()
        {
            return hintPriorities;
        }


    }
}
