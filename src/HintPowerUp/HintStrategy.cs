/*
 * Chooses the hint to show on a solitaire board. getAvailableHint first tries card moves through
 * the condition arrays in priority order: foundation, then tableau to tableau, then discard to
 * tableau. If none applies, it falls back to an early magic hint, then a draw hint, then a deck
 * reset, then a last magic hint, and finally null. Each Check method pairs source and target piles
 * for one condition and stops at the first hit. A board-bus listener tracks whether magic is
 * enabled, which gates both magic hints.
 */
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using MagicPowerUp;

namespace HintPowerUp
{
    public class HintStrategy : BelriLin
    {
        protected SolitaireBoardModel boardModel;

        // The order in the arrays decides the move priority
        protected ICondition[] foundationMoves;
        protected ICondition[] pileMoves;
        protected ICondition[] discardMoves;

        /// <summary>
        /// Starts true and is updated by MagicStateEvent; any state other than Enabled turns magic
        /// hints off.
        /// </summary>
        protected bool magicStateEnabled = true;

        public HintStrategy(SolitaireBoardModel boardModel)
        {
            this.boardModel = boardModel;

            #region BoardState.HINT
            foundationMoves = new ICondition[] {
                new HintCondition.CardsToFoundation(boardModel),
            };

            pileMoves = new ICondition[] {
                new HintCondition.UnlockCardOrEmptySpace(boardModel),
                new HintCondition.MoveKingFromPile(boardModel)
            };

            discardMoves = new ICondition[] {
                new HintCondition.MoveKingFromDiscard(boardModel),
                new HintCondition.MoveCardFromDiscard(boardModel)
            };
            #endregion

            magicStateEnabled = true;

            boardModel.myBus.AddListener<BoardChannel.MagicStateEvent>(this, AtMagicStateEvent);
        }

        private void AtMagicStateEvent(BoardChannel.MagicStateEvent e)
        {
            magicStateEnabled = (e.state == MagicState.Enabled);
        }

        virtual public Hint getAvailableHint()
        {
            Hint hint = getAvailableCardMove();
            if (hint != null)
            {
                return hint;
            }

            // Magic comes before drawing once more than one flip has happened since the last
            // foundation move. Example: 2 flips with magic enabled gives a magic hint even with
            // cards left to draw.
            if (boardModel.boardState.numFlipsSinceLastFoundationMove > 1 && magicStateEnabled)
            {
                return Hint.GetMagicHint();
            }

            int discardCount = boardModel.pileDiscard.GetCardsCount();
            int drawCount = boardModel.pileDraw.GetCardsCount();

            // Example: draw 0 and discard 3 gives a reset hint. Draw 0 and discard 1 falls through
            // to the magic check below.
            if (drawCount >= 1)
            {
                return Hint.GetDrawHint(boardModel.pileDraw.GetLastCard(), boardModel.pileDraw, boardModel.pileDiscard);
            }
            else if (discardCount >= 2)
            {
                return Hint.GetDeckResetHint(boardModel.pileDraw);
            }

            // This is the last resort when the stock is used up: magic, if enabled, is the only
            // hint left.
            if (drawCount == 0 && discardCount <= 1 && magicStateEnabled)
            {
                return Hint.GetMagicHint();
            }

            Log("getAvailableHint return NULL"
                + " discard:" + discardCount + " draw:" + drawCount
                + " magic state: " + magicStateEnabled.ToString()
                + " isLocalPlayer: " + boardModel.player.isLocalPlayer);

		    return null;
        }

        /// <summary>
        /// Returns the first hit in priority order, or null when no condition matches any pile
        /// pair.
        /// </summary>
        public Hint getAvailableCardMove()
        {
            Hint hint = null;

            foreach (var condition in foundationMoves)
            {
				hint = CheckFoundation(condition);
                if (hint != null)
				{
					return hint;
				}
            }

            foreach (var condition in pileMoves)
            {
                hint = CheckPile(condition);
                if (hint != null)
                {
                    return hint;
                }
            }

            foreach (var condition in discardMoves)
            {
                hint = CheckDiscard(condition);
                if (hint != null)
                {
                    return hint;
                }
            }

            return hint;
        }

        protected Hint CheckFoundation(ICondition hintCondition)
        {
            // The top of the discard pile is tried against every foundation before any tableau
            // pile is tried.
            foreach (CardPileModel foundationPile in boardModel.pileFoundations.Values)
            {
                Hint hint = hintCondition.Evaluate(boardModel.pileDiscard, foundationPile);
				if (hint != null)
				{
					return hint;
				}
            }

            foreach (CardPileModel tableauPile in boardModel.pilesTableau)
            {
                foreach (CardPileModel foundationPile in boardModel.pileFoundations.Values)
                {
                    Hint hint = hintCondition.Evaluate(tableauPile, foundationPile);
                    if (hint != null)
                    {
                        return hint;
                    }
                }
            }

            return null;
        }

        protected Hint CheckPile(ICondition hintCondition)
        {
            foreach (CardPileModel firstPile in boardModel.pilesTableau)
            {
                foreach (CardPileModel secondPile in boardModel.pilesTableau)
                {
                    // A pile is never paired with itself. Every source pile is tried against every
                    // other pile, in list order.
                    if (firstPile != secondPile)
                    {
                        Hint hint = hintCondition.Evaluate(firstPile, secondPile);
                        if (hint != null)
                        {
                            return hint;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The discard pile is always the source, and each tableau pile is a target in list order.
        /// </summary>
        protected Hint CheckDiscard(ICondition hintCondition)
        {
            foreach (CardPileModel piles in boardModel.pilesTableau)
            {
                Hint hint = hintCondition.Evaluate(boardModel.pileDiscard, piles);
                if (hint != null)
                {
                    return hint;
                }
            }

            return null;
        }
    }
}
