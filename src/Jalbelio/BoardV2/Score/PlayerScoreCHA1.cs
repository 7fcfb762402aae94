/*
 * Scores foundation moves in CHA1 mode and delays showing each gain until the move's animation
 * ends. AttachListeners hooks a move payload; when the move proves valid and lands a card on a
 * foundation, the score in playerGameData rises at once and the before/after pairs are parked in
 * movePayloadsWithScore. When that same payload's animation finishes, one ScoreUpdateEvent per
 * pair goes out on the board bus and the entry is dropped. Per-game counters reset on
 * BoardReadyAfterInitPlayer.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.BoardV2.Score
{
    public class PlayerScoreCHA1 : SolitaireBoardComponent, IMoveCallbackListener
    {
        private CHA1ScoreMHModule module = null;
        /// <summary>
        /// Pending score steps per payload, filled in AfterMoveCardUpToFoundation and drained in
        /// AtAnimationFinished.
        /// </summary>
        private Dictionary<MovePayload, List<ScoreData>> movePayloadsWithScore = null;
        /// <summary>
        /// Running count of cards that earned a score this game, compared against the playing card
        /// total to detect the last card.
        /// </summary>
        private int cardsSendAtAnimationComplete = 0;
        /// <summary>
        /// Gate read by GetKingsBonus; it stays false until the last playing card scores.
        /// </summary>
        private bool kingsBonusApplied = false;

        public PlayerScoreCHA1(SolitaireBoardModel boardModel) : base(boardModel)
        {
            module = BelriLin.GetMHModule<CHA1ScoreMHModule>();
            movePayloadsWithScore = new Dictionary<MovePayload, List<ScoreData>>();

            AttachGameListeners();
        }

        private void AttachGameListeners()
        {
            EventBus.Instance.AddListener<BoardV2Channel.BoardReadyAfterInitPlayer>(this, AtBoardReady);
        }

        private void AtBoardReady(BoardV2Channel.BoardReadyAfterInitPlayer e)
        {
            // START OF GAME

            myBoard.managers.playerGameData.Score = 0;
            myBoard.managers.playerGameData.CardsSentFirst = 0;

            cardsSendAtAnimationComplete = 0;
            kingsBonusApplied = false;
        }

        #region IMoveCallbackListener Implementation

        public void AttachListeners(MovePayload movePayload)
        {
            // None and Hint moves never get callbacks, so they never score.
            if (movePayload.moveCardSource == MovePayload.Source.None || movePayload.moveCardSource == MovePayload.Source.Hint)
            {
                return;
            }

            movePayload.validCallback += AtValidMove;
            movePayload.animationFinished += AtAnimationFinished;
        }

        private void AtValidMove(MovePayload movePayload)
        {
            if (movePayload.IsCardMove() == false)
            {
                return;
            }

            if (movePayload.destination.type == Pile.Type.Foundation)
            {
                AfterMoveCardUpToFoundation(movePayload);
            }
        }

        private void AfterMoveCardUpToFoundation(MovePayload movePayload)
        {
            // Only these sources score; any other source leaves the score unchanged.
            if (movePayload.moveCardSource == MovePayload.Source.AutoEnd ||
                movePayload.moveCardSource == MovePayload.Source.Magnet ||
                movePayload.moveCardSource == MovePayload.Source.MoveHistoryDealer ||
                movePayload.moveCardSource == MovePayload.Source.PlayerInput)
            {
                if (myBoard.managers.scoreBonusCards != null)
                {
                    // GetOneTimeBonusFor removes the card on success, so a card that leaves a
                    // foundation and goes back up does not score again.
                    if (myBoard.managers.scoreBonusCards.GetOneTimeBonusFor(movePayload.cards[0]) == true)
                    {
                        long oldScore = myBoard.managers.playerGameData.Score;
                        long addScore = GetScoreForCard();

                        // check for additional bonuses

                        bool firstReachedBonusToSend = !myBoard.sharedManagers.bonusManager.HasOpponentScoredFirst(movePayload.cards[0], myBoard);
                        if (firstReachedBonusToSend == true)
                        {
                            addScore += GetScoreForCardSendFirst();
                            myBoard.managers.playerGameData.CardsSentFirst++;

                            myBoard.myBus.Publish(new BoardV2Channel.AtCardSendFirst(movePayload.cards[0]));
                        }

                        // update data

                        long newScore = oldScore + addScore;

                        // If the added amount is zero, nothing is recorded, no event is published
                        // and the cards are not counted toward the last-card check.
                        if (newScore != oldScore)
                        {
                            List<ScoreData> scoreDatas = new List<ScoreData>();
                            scoreDatas.Add(new ScoreData(newScore, oldScore));

                            cardsSendAtAnimationComplete += movePayload.cards.Count;

                            int nokk = myBoard.boardController.boardState.GetAllCards(Card.Type.PlayingCard).Count;

                            // When the count reaches the number of playing cards, the flag is set
                            // before GetKingsBonus is called, since that method returns 0 while
                            // the flag is false. The extra gain becomes a second step: with base
                            // 10 and first bonus 5, a score of 100 goes to 115, then from 115 to
                            // 115 plus round_win_4k_bonus.
                            if (cardsSendAtAnimationComplete == nokk)
                            {
                                kingsBonusApplied = true;

                                oldScore = newScore;
                                newScore = oldScore + GetKingsBonus();
                                scoreDatas.Add(new ScoreData(newScore, oldScore));
                            }

                            // Dictionary.Add throws if this payload already has pending steps.
                            movePayloadsWithScore.Add(movePayload, scoreDatas);
                            // The stored score changes now; views learn of it only when the
                            // animation ends.
                            myBoard.managers.playerGameData.Score = newScore;
                        }
                    }
                }
            }
        }

        private void AtAnimationFinished(MovePayload movePayload)
        {
            if (movePayloadsWithScore != null && movePayloadsWithScore.Count > 0 && movePayloadsWithScore.ContainsKey(movePayload) == true)
            {
                List<ScoreData> scoreDatas = movePayloadsWithScore[movePayload];

                foreach (ScoreData scoreData in scoreDatas)
                {
                    // Steps are published in order, so the kings bonus arrives as its own update
                    // after the card gain.
                    myBoard.myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(scoreData.currentScore, scoreData.oldScore, myBoard.player, movePayload, false));
                }

                movePayloadsWithScore.Remove(movePayload);
            }
        }

        private class ScoreData
        {
            public long currentScore = 0;
            public long oldScore = 0;

            public ScoreData(long currentScore, long oldScore)
            {
                this.currentScore = currentScore;
                this.oldScore = oldScore;
            }
        }

        #endregion

        protected override void CustomRelease()
        {
            if (movePayloadsWithScore != null)
            {
                // Set to null so that later animation callbacks find nothing to publish.
                movePayloadsWithScore.Clear();
                movePayloadsWithScore = null;
            }

            myBoard.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        #region Score/Scoring Rules

        public long GetScore()
        {
            return myBoard.managers.playerGameData.Score;
        }

        public int GetScoreForCard()
        {
            return module.base_points.AsInt;
        }

        public int GetScoreForCardSendFirst()
        {
            return module.score_first_bonus.AsInt;
        }

        public int GetNumberOfCardsSendWithScore()
        {
            return myBoard.managers.playerGameData.CardsSent;
        }

        public int GetNumberOfCardsWithBonusSendFirst()
        {
            return myBoard.managers.playerGameData.CardsSentFirst;
        }

        /// <summary>
        /// Returns 0 unless the last-card flag was set this game.
        /// </summary>
        public int GetKingsBonus()
        {
            if (kingsBonusApplied == false)
            {
                return 0;
            }
            return module.round_win_4k_bonus.AsInt;
        }

        #endregion
    }
}
