/*
 * Tower-mode score view without the red behind-score handling; instead it plays CorrectMove or
 * WrongMove child animations according to the sign of each update.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Utils;
using Jalbelio.Navigation;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2.Score
{
    public class ScoreViewTower : ScoreView
    {
        /// <summary>
        /// Same subscriptions as the base, minus AnimateBeingBehind.
        /// </summary>
        protected override void AddListeners()
        {
            myBoard.myBus.AddListener<BoardV2Channel.ScoreUpdateEvent>(this, AtScoreUpdateEvent);

            EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtStopGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
        }

        protected override void AtScoreUpdateEvent(BoardV2Channel.ScoreUpdateEvent e)
        {
            // Writes the text directly instead of through SetScoreText, so overrides of
            // SetScoreText do not apply here.
            scoreText.text = FormattingUtils.GetFormattedNumberLocalized(e.score, FormattingUtils.EN_US);

            if (e.isPositive() == true)
            {
                AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "CorrectMove");
            }
            else
            {
                AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "WrongMove");
            }
        }
    }
}
