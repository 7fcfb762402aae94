/*
 * Score view for the tower mode. It formats each board score update with en-US number formatting
 * and plays a CorrectMove or WrongMove animation depending on whether the update is positive.
 */
using Jalbelio;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Tower
{
    public class ScoreViewTower : AlraVex.ScoreView
    {
        /// <summary>
        /// Does not call the base version. Score events come from the board bus, while game
        /// lifecycle events come from the global bus and use the inherited handlers.
        /// </summary>
        protected override void AddListeners()
        {
            boardBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, AtScoreUpdate);
            
            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        }
        
        private void AtScoreUpdate(BoardChannel.ScoreUpdateEvent e)
        {
            scoreText.text = Utils.FormattingUtils.GetFormattedNumberLocalized(e.score, Utils.FormattingUtils.EN_US);
            if (e.isPositive())
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "CorrectMove");
            }
            else
            {
                AnimationHelper.StartAllAnimationsInChildren(gameObject, "WrongMove");
            }
        }
    }

}
