/*
 * Scores foundation moves in tower mode against a persistent storage object; while the basement
 * event is active, its score and multiplier take over. The storage instance arrives through a
 * sticky provider event and must be present before board-ready, move or game-finished handling,
 * since all of them dereference it. At board ready the working score is loaded from the basement
 * or the cache. Valid foundation moves add base score times multiplier at once and delay the
 * ScoreUpdateEvent until the move's animation ends, and at game finish the working score is
 * written back where it came from.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower.Basement;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.BoardV2.Score
{
    public class PlayerScoreTower : SolitaireBoardComponent, IMoveCallbackListener
    {
        /// <summary>
        /// Player pref holding the scoring version the stored scores follow; scoringVersion is the
        /// current one.
        /// </summary>
        protected const string scoringVersionPPKey = "towerScoringVersionPPKey";
        protected const int scoringVersion = 2;

        protected int currentVersion = 0;
        protected TowerScoreMHModule module = null;

        /// <summary>
        /// One pending before/after pair per payload, held between AtValidMove and
        /// AtAnimationFinished.
        /// </summary>
        private Dictionary<MovePayload, ScoreData> movePayloadsWithScore = new Dictionary<MovePayload, ScoreData>();
        protected PlayerStorageTowerBase storage = null;
        protected BasementMHModule basementModule = null;

        public PlayerScoreTower(SolitaireBoardModel boardModel) : base(boardModel)
        {
            module = BelriLin.GetMHModule<TowerScoreMHModule>();
            basementModule = BelriLin.GetMHModule<BasementMHModule>();

            AttachGameListeners();
        }

        private void AttachGameListeners()
        {
            EventBus.Instance.AddListener<BoardV2Channel.BoardReadyAfterInitPlayer>(this, AtBoardReady);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
            EventBus.Instance.AddListener<MoveHistoryChannel.MoveFromHistoryStarted>(this, AtMoveFromHistoryStarted);
            // Storage is received asynchronously, and the version check runs each time an instance
            // arrives; the lambda is registered under this, like the other listeners.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, (StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase> e) => { storage = e.instance; CheckVersioningConversion(); });
        }

        private void AtBoardReady(BoardV2Channel.BoardReadyAfterInitPlayer e)
        {
            // The basement is used only when its module exists and is enabled and its storage
            // instance exists and is active. The same test appears in GetMultiplier and
            // AtTheGameHasFinished, so load, gain and save use the same source.
            if (basementModule != null && basementModule.enabled.AsBool == true &&
                BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive() == true)
            {
                storage.ScoreCurrentMemory = BasementPlayerStorage.Instance.score;
            }
            else
            {
                storage.ScoreCurrentMemory = storage.ScoreCurrentCache;
            }

            // The round score and cards sent start at zero for each board, while the running score
            // carries over.
            storage.ScoreThisRound = 0;
            myBoard.managers.playerGameData.CardsSent = 0;
        }

        public long GetScore()
        {            
            return storage.ScoreCurrentMemory;
        }

        private int GetMultiplier()
        {
            if (basementModule != null && basementModule.enabled.AsBool == true &&
                BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive() == true)
            {
                return BasementPlayerStorage.Instance.multiplier;
            }
            else
            {
                return storage.ScoreMultiplier;
            }
        }

        private void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            if (basementModule != null && basementModule.enabled.AsBool == true && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive() == true)
            {
                // Saves back to the source AtBoardReady loaded from, as long as the basement state
                // did not change during the game.
                BasementPlayerStorage.Instance.score = storage.ScoreCurrentMemory;
            }
            else
            {
                storage.ScoreCurrentCache = storage.ScoreCurrentMemory;
            }
        }

        #region IMoveCallbackListener Implementation

        public void AttachListeners(MovePayload movePayload)
        {
            // None and Hint payloads are never hooked, so they never score.
            if (movePayload.moveCardSource == MovePayload.Source.None || movePayload.moveCardSource == MovePayload.Source.Hint)
            {
                return;
            }

            movePayload.validCallback += AtValidMove;
            movePayload.animationFinished += AtAnimationFinished;
        }

        void AtMoveFromHistoryStarted(MoveHistoryChannel.MoveFromHistoryStarted e)
        {
            // Replaying from move history restarts the round tally only; the running score is not
            // touched.
            storage.ScoreThisRound = 0;
        }

        private void CheckVersioningConversion()
        {
            // A missing pref reads as 1, so a device with no record is treated as version 1 and
            // converted.
            currentVersion = MHPlayerPrefs.GetPref(scoringVersionPPKey, 1);

            // Runs once: after conversion the pref holds 2, so later calls skip it. For example,
            // pref 1 with a current score of 500 adds 500 to the lifetime sum and then stores 2.
            if (currentVersion < scoringVersion)
            {
                if (currentVersion == 1)
                {
                    // convert to new scoring

                    storage.ScoreLifetimeSumCache += storage.ScoreCurrentMemory;
                }

                MHPlayerPrefs.SetPref(scoringVersionPPKey, scoringVersion);
            }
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

        private void AtAnimationFinished(MovePayload movePayload)
        {
            if (movePayloadsWithScore != null && movePayloadsWithScore.Count > 0 && movePayloadsWithScore.ContainsKey(movePayload) == true)
            {
                // Publishes one update per payload, carrying the after and before scores recorded
                // at validation.
                myBoard.myBus.Publish(new BoardV2Channel.ScoreUpdateEvent(movePayloadsWithScore[movePayload].currentScore, movePayloadsWithScore[movePayload].oldScore, myBoard.player, movePayload, false));
                movePayloadsWithScore.Remove(movePayload);
            }
        }

        private void AfterMoveCardUpToFoundation(MovePayload movePayload)
        {
            if (movePayload.moveCardSource == MovePayload.Source.AutoEnd ||
                movePayload.moveCardSource == MovePayload.Source.Magnet ||
                movePayload.moveCardSource == MovePayload.Source.MoveHistoryDealer ||
                movePayload.moveCardSource == MovePayload.Source.PlayerInput)
            {
                if (myBoard.managers.scoreBonusCards != null)
                {
                    // Each card scores once per board, because GetOneTimeBonusFor removes it on
                    // success.
                    if (myBoard.managers.scoreBonusCards.GetOneTimeBonusFor(movePayload.cards[0]) == true)
                    {
                        long oldScore = storage.ScoreCurrentMemory;
                        // For example, base 10 with multiplier 3 adds 30 to both the running score
                        // and the round score.
                        int value = module.fundation_base_score.AsInt * GetMultiplier();

                        storage.ScoreCurrentMemory += value;
                        storage.ScoreThisRound += value;

                        // A zero gain, from a zero base or multiplier, records nothing, so no
                        // update event follows.
                        if (storage.ScoreCurrentMemory != oldScore)
                        {
                            // Dictionary.Add throws if this payload already has a pending entry.
                            movePayloadsWithScore.Add(movePayload, new ScoreData(storage.ScoreCurrentMemory, oldScore));
                        }
                    }
                }
            }
        }

        #endregion

        protected override void CustomRelease()
        {
            // Emptied rather than set to null, so later animation callbacks simply find no entry.
            movePayloadsWithScore.Clear();

            myBoard.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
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
    }
}
