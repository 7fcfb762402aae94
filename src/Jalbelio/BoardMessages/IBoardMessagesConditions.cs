/*
 * Contract that picks board messages. Init takes a list of board models. Four Check methods return
 * a ShowMessage: three take a board event, and one looks at the score. GetMessagesForCondition
 * returns message strings for a condition id, and Clear takes no arguments.
 */
using System.Collections.Generic;
using AlraVex;

namespace Jalbelio.BoardMessages
{
    public interface IBoardMessagesConditions
    {
        void Init(List<SolitaireBoardModel> allBoards);
        BoardMessagesChannel.ShowMessage CheckCardsMovedFromPileToPile(BoardChannel.MoveCardsFromPileToPileWithAnimation e);

        BoardMessagesChannel.ShowMessage CheckCardsReachedDestination(
            BoardChannel.AfterCardsReachedDestination e);

        BoardMessagesChannel.ShowMessage CheckCardsReachedDestinationWithDelay(
            BoardChannel.AfterCardsReachedDestination e);

        BoardMessagesChannel.ShowMessage CheckScore();

        List<string> GetMessagesForCondition(int conditionId);

        void Clear();
    }
}
