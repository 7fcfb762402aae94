/*
 * Combines score changes from every board into a single event and compares players' scores. The
 * constructor subscribes to each board's game-data score event, and every change is forwarded as a
 * parameterless notification. Release must run to undo those subscriptions.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    public class PlayersScoreManager : MultipleSolitaireBoardsComponent
    {
        public delegate void ScoreUpdated();

        public event ScoreUpdated OnScoreUpdated;

        public PlayersScoreManager(List<SolitaireBoardModel> boardModels) : base(boardModels)
        {
            foreach (var boardModel in boards)
            {
                // Any board's score change reaches this one relay handler.
                boardModel.managers.playerGameData.OnScoreUpdated += SingleBoardScoreUpdated;
            }
        }

        /// <summary>
        /// The new score is dropped; listeners re-read the scores they need.
        /// </summary>
        private void SingleBoardScoreUpdated(long score)
        {
            OnScoreUpdated?.Invoke();
        }

        private List<SolitaireBoardModel> ComputeOrder()
        {
            List<SolitaireBoardModel> boardClone = new List<SolitaireBoardModel>(boards);
            boardClone.Sort((a, b) => a.managers.playerScoreCHA1.GetScore().CompareTo(b.managers.playerScoreCHA1.GetScore()));
            return boardClone;
        }

        /// <summary>
        /// The result is positive when the first player leads, for example scores 120 and 95 give
        /// 25.
        /// </summary>
        public int GetScoreDifference(SolitaireBoardModel firstPlayerBoard, SolitaireBoardModel secondPlayerBoard)
        {
            int scoreDifference =
                Mathf.RoundToInt((float)(firstPlayerBoard.managers.playerScoreCHA1.GetScore() -
                                 secondPlayerBoard.managers.playerScoreCHA1.GetScore()));
            return scoreDifference;
        }

        protected override void CustomRelease()
        {
            foreach (var boardModel in boards)
            {
                boardModel.managers.playerGameData.OnScoreUpdated -= SingleBoardScoreUpdated;
            }

            // Clearing the event drops outside subscribers, so nothing is notified after release.
            OnScoreUpdated = null;

            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
