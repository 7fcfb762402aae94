using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public partial class EndGameManagerBoardV2
    {
        /// <summary>
        /// A one-board game ends with the result of that board's player; a forfeit result asked
        /// for by the finishing event is kept.
        /// </summary>
        protected virtual void AtFinishedGame(BoardChannel.UserFinishedGame e)
        {
            EndGameResultBoardV2 result = new EndGameResultBoardV2(new List<AlraVex.Player> { e.user });
            if (e.customResultType == ResultType.Forfeit)
            {
                result.SetResultForfeit();
            }
            GameFinished(result);
        }
    }
}
