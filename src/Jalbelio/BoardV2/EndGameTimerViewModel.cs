/*
 * Shows a board's end-game countdown. Init hides the timer container, the start event of either
 * timer reveals it, and each timerUpdate from the board's EndGameTimer rewrites the text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Sound;
using Jalbelio.Events;

namespace Jalbelio.BoardV2
{
    public class EndGameTimerViewModel : SolitaireBoardGOComponent, IPoolRelease
    {
        public GameObject timerContainer;
        public Text endGameTimerText;
        public Text endGameTimerUnitText;

        public EndGameTimerViewModel()
        {

        }

        public override void Init(SolitaireBoardModel boardModel)
        {
            myBoard = boardModel;
            SetUIEnabled(false);

            AddListeners();
        }

        private void AddListeners()
        {
            myBoard.myBus.AddListener<BoardChannel.StartEndGameTimer>(this, AtEndGameTimerStart);
            myBoard.myBus.AddListener<BoardChannel.StartNarrowLossTimer>(this, AtNarrowLossTimerStart);

            // The board's EndGameTimer must exist before Init; otherwise no updates reach the text
            // and only an error is logged.
            if (myBoard.managers.endGameTimer != null)
                myBoard.managers.endGameTimer.timerUpdate += UpdateTimer;
            else
                Logger.Error("missing end game timer at view model init");
        }

        private void AtEndGameTimerStart(BoardChannel.StartEndGameTimer e)
        {
            SetUIEnabled(true);
        }

        private void AtNarrowLossTimerStart(BoardChannel.StartNarrowLossTimer e)
        {
            SetUIEnabled(true);
        }

        private void SetUIEnabled(bool enabled)
        {
            if(timerContainer.activeSelf != enabled)
                timerContainer.SetActive(enabled);
        }

        private void UpdateTimer(int remainingSeconds)
        {
            // E.g. 125 gives "2:05" with the minutes label; 45 gives "0:45" with the seconds
            // label.
            int minutes = remainingSeconds / 60;
            int seconds = remainingSeconds % 60;

            endGameTimerText.text = minutes + ":" + seconds.ToString("00");

            if(endGameTimerUnitText != null)
            {
                if(minutes > 0)
                    endGameTimerUnitText.text = Language.Get("END_GAME_TIMER_MINUTES");
                else
                    endGameTimerUnitText.text = Language.Get("END_GAME_TIMER_SECONDS");
            }
        }

        public void ReleaseObject()
        {
            // Drops this object's EventBus listeners when it goes back to the pool.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
