/*
 * Provides the pile-pair searches shared by the hint conditions. Each subclass implements
 * EvaluatePiles for one pair of piles. Its Evaluate walks the board's piles in a fixed order and
 * returns the first non-null Hint, or null when no pair yields one. The three searches are discard
 * to foundation then tableau to foundation, tableau to tableau, and discard to tableau; in every
 * call the discard pile or the first tableau is passed first, and the foundation or second tableau
 * is passed second.
 */
namespace Jalbelio.BoardV2.Hint
{
    /// <summary>
    /// Serves as a base for all possible hint conditions.
    /// </summary>
    public abstract class BaseHintCondition
    {
        /// <summary>
        /// Returns null when the pair offers no hint; every caller treats any non-null result as
        /// the answer and stops searching.
        /// </summary>
        protected abstract Hint EvaluatePiles(Pile firstPile, Pile secondPile, SolitaireBoardModel boardModel);
    }

    public abstract class FoundationHintCondition : BaseHintCondition, IHintCondition
    {
        public Hint Evaluate(SolitaireBoardModel boardModel)
        {
            // at first we look for a move from the discardPile to any foundation pile
            var pilesFoundation = boardModel.boardController.boardState.GetFoundations();
            foreach (Pile foundation in pilesFoundation)
            {
                // The discard pile is tried against every foundation before any tableau is tried,
                // so a discard-to-foundation hint always wins over a tableau-to-foundation one.
                var hint = EvaluatePiles(boardModel.boardController.boardState.GetDiscardPile(), foundation, boardModel);
                if (hint != null)
                {
                    return hint;
                }
            }

            // if no discard to foundation hint could be evaluated, look for hint from tableaus to foundation
            var pilesTableaus = boardModel.boardController.boardState.GetTableauPiles();
            // Tableaus form the outer loop, so all foundations are tried for the first tableau
            // before the second tableau is considered.
            foreach (Pile tableau in pilesTableaus)
            {
                foreach (Pile foundation in pilesFoundation)
                {
                    var hint = EvaluatePiles(tableau, foundation, boardModel);
                    if (hint != null)
                    {
                        return hint;
                    }
                }
            }

            return null;
        }
    }

    public abstract class TableauHintCondition : BaseHintCondition, IHintCondition
    {
        public Hint Evaluate(SolitaireBoardModel boardModel)
        {
            // iterate over tableaus and evaluate hints from one tableau to another
            var pilesTableaus = boardModel.boardController.boardState.GetTableauPiles();
            // Both directions of each pair are tried, giving n*(n-1) ordered pairs; for example 7
            // tableaus give 42 calls when no hint is found.
            foreach (Pile tableau in pilesTableaus)
            {
                foreach (Pile tableau2 in pilesTableaus)
                {
                    // Compares references, so the only pairs skipped are a pile paired with
                    // itself.
                    if (tableau != tableau2)
                    {
                        var hint = EvaluatePiles(tableau, tableau2, boardModel);
                        if (hint != null)
                        {
                            return hint;
                        }
                    }
                }
            }

            return null;
        }
    }

    public abstract class DiscardHintCondition : BaseHintCondition, IHintCondition
    {
        public Hint Evaluate(SolitaireBoardModel boardModel)
        {
            var pilesTableaus = boardModel.boardController.boardState.GetTableauPiles();
            foreach (Pile tableau in pilesTableaus)
            {
                var hint = EvaluatePiles(boardModel.boardController.boardState.GetDiscardPile(), tableau, boardModel);
                if (hint != null)
                {
                    return hint;
                }
            }

            return null;
        }
    }
}
