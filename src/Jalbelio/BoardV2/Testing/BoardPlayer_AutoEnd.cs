using Jalbelio.Base;
using Jalbelio.BoardV2.Opponent;

namespace Jalbelio.BoardV2.Testing
{
    /// <summary>
    /// Debug helper placed in the scene: plays the user's board on its own with the automatic
    /// controller the opponents use, until it is stopped.
    /// </summary>
    public class BoardPlayer_AutoEnd : LanmeLia
    {
        private PlayerAutoControllerBoardV2 controller;
        private SolitaireBoardModel controlledBoard;

        public void Play()
        {
            SolitaireBoardModel board = GameKlondikeBase.Instance != null ? GameKlondikeBase.Instance.GetUserBoard() : null;
            if (board == null)
            {
                return;
            }

            if (controller == null || controlledBoard != board)
            {
                controller = new PlayerAutoControllerBoardV2(board);
                controlledBoard = board;
            }
            controller.Start();
        }

        public void Stop()
        {
            if (controller != null)
            {
                controller.Stop();
            }
        }
    }
}
