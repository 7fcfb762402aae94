/*
 * Checks whether any board other than the given player's board has already sent a given card to
 * its foundation, by asking each other board's score-bonus manager in turn.
 */
using System.Collections.Generic;

namespace Jalbelio.BoardV2.BonusManager
{
    public class BonusManagerBoardV2 : MultipleSolitaireBoardsComponent
    {
        public BonusManagerBoardV2(List<SolitaireBoardModel> boardModels) : base(boardModels) { }

        public bool HasOpponentScoredFirst(Card card, SolitaireBoardModel playerBoard)
        {
            foreach (var boardModel in boards)
            {
                // The object casts force a reference comparison, so only the player's own board
                // instance is skipped.
                if ((object)boardModel == (object)playerBoard) continue;
                // The first other board that reports the card ends the search with true.
                if (boardModel.managers.scoreBonusCards.WasCardSendToFoundation(card))
                    return true;
            }

            return false;
        }

        protected override void CustomRelease()
        {
        }
    }
}
