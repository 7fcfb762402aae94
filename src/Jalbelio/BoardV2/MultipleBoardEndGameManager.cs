/*
 * Decides when a multi-board match ends. It listens for finished, stuck, timer and sent-all-cards
 * events on each board's bus, and for modal, shop and app pause events on the global bus. The
 * outcome is then published as BeforeStopGame, followed by StopGame and TheGameHasFinished after
 * short delays. An open modal postpones the ending until it closes. A narrow-loss shop purchase
 * gives the stuck local player another chance and makes later opponent stuck events be ignored.
 * Once the end-game timer runs, the class also listens to each move's animation to check whether
 * an opponent's foundation move leaves the local player last.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;
using AlraVex;
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.Navigation;

namespace Jalbelio.BoardV2 {
    public class MultipleBoardEndGameManager : MultipleSolitaireBoardsComponent, IMoveCallbackListener {

        /// <summary>
        /// Set by the first stuck event that starts the end-game timer and never cleared. While it
        /// is set, modals and app pauses no longer pause the game, and moves get the foundation
        /// listener.
        /// </summary>
        bool timerAlreadyStarted;
        bool modalIsOpened;
        bool gameFinished;
        bool userBoughtNarrowLossTime;
        /// <summary>
        /// Once set, stuck events are ignored entirely.
        /// </summary>
        bool playerSendAllCards;
        bool gameStopped;

        Node parentNode;

        bool gamePaused = false;

        public bool endGameWhenUserGetsStuckInLastPlace = true;

        const float beforeStopGameDelay = 0.5f;
        const float stopGameDelay = 0.5f;

        /// <summary>
        /// Subscribes as soon as it is built. CustomRelease removes both board and global
        /// listeners.
        /// </summary>
        public MultipleBoardEndGameManager (List<SolitaireBoardModel> boardModels) : base (boardModels) {
            AttachAllBoardListeners ();
            AddGeneralListeners ();
        }

        protected override void CustomRelease () {
            foreach (var board in boards) {
                board.myBus.RemoveAllListeners (this);
            }
            EventBus.Instance.RemoveAllListeners (this);
        }

        protected void AttachAllBoardListeners () {
            foreach (var board in boards) {
                board.myBus.AddListener<BoardChannel.UserFinishedGame> (this, AtUserFinishedGame);
                board.myBus.AddListener<BoardChannel.UserGotStuck> (this, AtUserGotStuck);
                board.myBus.AddListener<BoardChannel.ElapsedEndGameTimer> (this, AtEndGameTimerFinished);
                board.myBus.AddListener<BoardChannel.Elapsed20SecondsTimer> (this, On20SecondsFinished);
                board.myBus.AddListener<BoardChannel.PlayerSentAllCards> (this, AtPlayerSentAllCards);
            }
        }

        protected void AddGeneralListeners () {
            EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged> (this, OnCurrentModalChanged);
            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened> (this, AtShopModalOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished> (this, AtShopModalFinished);
            EventBus.Instance.AddListener<GameChannel.GameModalResumed> (this, AtGameModalResumed);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumedInGame> (this, OnApplicationResumed);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPausedInGame> (this, OnApplicationPaused);
        }

        protected void AtPlayerSentAllCards (BoardChannel.PlayerSentAllCards e) {
            playerSendAllCards = true;
        }

        protected void AtUserFinishedGame (BoardChannel.UserFinishedGame e) {
            FindTheWinner ();
        }

        /// <summary>
        /// The checks run in order: stuck opponents are ignored after a narrow-loss purchase, then
        /// nothing happens after all cards were sent or the game already finished, then the match
        /// may end at once, and otherwise the timer starts just once.
        /// </summary>
        protected void AtUserGotStuck (BoardChannel.UserGotStuck e) {
            if (userBoughtNarrowLossTime && !e.user.isLocalPlayer)
                return;

            if (playerSendAllCards)
                return;

            if (gameFinished)
                return;

            if (CheckIfTheGameShouldEndWhenUserGotStuck (e.user)) {
                FindTheWinner ();
                return;
            }

            if (timerAlreadyStarted) {
                return;
            }

            timerAlreadyStarted = true;
            Logger.Info ("BoardChannel.StartEndGameTimer");
            // Always published on the local board's bus, whichever board got stuck.
            localPlayerBoard.myBus.Publish<BoardChannel.StartEndGameTimer> (new BoardChannel.StartEndGameTimer (e.user));
        }

        protected void AtEndGameTimerFinished (BoardChannel.ElapsedEndGameTimer e) {
            FindTheWinner (true);
        }

        /// <summary>
        /// Acts only while the end-game timer is running and no narrow-loss time was bought.
        /// </summary>
        void On20SecondsFinished (BoardChannel.Elapsed20SecondsTimer e) {
            if (!timerAlreadyStarted) {
                return;
            }

            if (userBoughtNarrowLossTime) {
                return;
            }
            FindTheWinner();
        }

        protected IEndGameResult GetCHA1GameResult (ResultType? customResultType) {
            var nonDealerThenLocalPlayer = false;

            var ret = new EndGameResultBoardV2 (allPlayers, nonDealerThenLocalPlayer);
            return ret;
        }

        void CheckIfGameFinished () {
            if (gameFinished) {
                FindTheWinner ();
            } else {
                ResumeGame ();
            }
        }

        /// <summary>
        /// Builds a forfeit result and announces BeforeStopGame at once, then stops the game after
        /// beforeStopGameDelay.
        /// </summary>
        public void UserForfeit () {
            var gameResult = new EndGameResultBoardV2 (allPlayers, true);
            gameResult.SetResultForfeit ();

            EventBus.Instance.Publish<GameChannel.BeforeStopGame> (new GameChannel.BeforeStopGame (gameResult));

            DOTween.Sequence ()
                .AppendInterval (beforeStopGameDelay)
                .AppendCallback (() => { StopTheGame (gameResult); })
                .Play ();
        }

        /// <summary>
        /// The local player is last only when every opponent's score is strictly higher. With local
        /// 120 and opponents 150 and 200, the minimum 150 is greater than 120, so this returns
        /// true; a tie at 120 returns false.
        /// </summary>
        bool CheckLocalPlayerIsOnTheLastPlace () {
            if (!endGameWhenUserGetsStuckInLastPlace) {
                return false;
            }

            long localPlayerScore = localPlayerBoard.managers.playerGameData.Score;
            long minimumScore = long.MaxValue;
            foreach (var board in boards) {
                if (board.isLocalUser) {
                    continue;
                }

                minimumScore = Math.Min(minimumScore, board.managers.playerGameData.Score);
            }

            return minimumScore > localPlayerScore;
        }

        /// <summary>
        /// The match ends when every board reports stuck, or when the stuck user is the local
        /// player and sits in last place.
        /// </summary>
        bool CheckIfTheGameShouldEndWhenUserGotStuck (AlraVex.Player user) {
            bool shouldEndGame = false;

            if (userBoughtNarrowLossTime && !user.isLocalPlayer)
                return shouldEndGame;

            bool gameEnded = true;
            foreach (var board in boards) {
                if (!board.managers.playerGameData.IsStuck) {
                    gameEnded = false;
                    break;
                }
            }

            if (gameEnded) {
                shouldEndGame = true;
            } else if (user.isLocalPlayer && CheckLocalPlayerIsOnTheLastPlace()) {
                shouldEndGame = true;
            }

            return shouldEndGame;
        }

        /// <summary>
        /// Pauses first, then postpones the end if a modal is open by marking gameFinished for
        /// CheckIfGameFinished. Next it asks navigation to open the narrow-loss shop screen.
        /// Otherwise the end sequence starts after beforeStopGameDelay, held back further by the
        /// local board's longest running animation.
        /// </summary>
        void FindTheWinner ( bool fullTimeElapsed = false) {

            var gameResult = new EndGameResultBoardV2 (allPlayers, fullTimeElapsed);        
            EventBus.Instance.Publish<GameChannel.PauseGame> (new GameChannel.PauseGame(gameResult));
            
            if (modalIsOpened) {
                gameFinished = true;
                return;
            }

            if (gameStopped) {
                return;
            }       
        
            bool narrowLossShopNodeOpened = false;
            // The flag is read right after Publish, so only a result the callback reports during
            // the publish can stop the end sequence here.
            EventBus.Instance.Publish<NavigationChannel.Open>(new NavigationChannel.Open(new DrabeLia.NarrowLossShopScreen(), null, (result) => narrowLossShopNodeOpened = result));
        
            if (narrowLossShopNodeOpened) {
                return;
            }

            gameResult = new EndGameResultBoardV2 (allPlayers, fullTimeElapsed);        
            DOTween.Sequence ()
                .AppendInterval (beforeStopGameDelay)
                .AppendCallback (() => { 
                    DoEndGameSequence(gameResult, fullTimeElapsed, localPlayerBoard.boardAnimator.GetBoardRunningAnimations().GetMaxAnimationsDuration());
                })
                .Play ();
        }

        /// <summary>
        /// Waits delay, publishes BeforeStopGame, waits beforeStopGameDelay, and then calls
        /// StopTheGame.
        /// </summary>
        void DoEndGameSequence (IEndGameResult result, bool fullTimeElapsed, float delay = 0) {
            DOTween.Sequence ()
                .AppendInterval (delay)
                .AppendCallback (() => {
                    EventBus.Instance.Publish<GameChannel.BeforeStopGame> (new GameChannel.BeforeStopGame (result));
                })
                .AppendInterval (beforeStopGameDelay)
                .AppendCallback (() => { StopTheGame (result); })
                .Play ();
        }

        /// <summary>
        /// Runs only once. Global listeners are removed before the stop events go out, so nothing
        /// reaches this object afterwards; board bus listeners stay until CustomRelease.
        /// </summary>
        protected void StopTheGame (IEndGameResult gameResult) {
            if (gameStopped) return;
            gameStopped = true;
            EventBus.Instance.RemoveAllListeners (this);
            EventBus.Instance.Publish<GameChannel.StopGame> (new GameChannel.StopGame ());
            EventBus.Instance.Publish<GameChannel.TheGameHasFinished> (new GameChannel.TheGameHasFinished (gameResult));
        }

        /// <summary>
        /// Pauses only while the end-game timer is not running, so the countdown keeps going during
        /// modals once it has started.
        /// </summary>
        private void AtNewModalOpened () {
            if (!modalIsOpened && !gameFinished) {
                if (!timerAlreadyStarted) {
                    PauseGame ();
                }
                modalIsOpened = true;
            }
        }

        /// <summary>
        /// Reopening play either ends a game that finished while the modal was open or resumes it.
        /// </summary>
        private void AtNewModalClosed () {
            modalIsOpened = false;
            CheckIfGameFinished ();
        }

        void OnCurrentModalChanged (SlotChannel.CurrentModalChanged e) {
            if (!GameKlondikeBase.Instance.gameStarted)
                return;
        }

        void AtGameModalResumed (GameChannel.GameModalResumed e) {
            AtNewModalClosed ();
        }

        void AtShopModalOpened (ShopChannel.ShopModalOpened e) {
            PauseGame ();
            modalIsOpened = true;
        }

        void AtShopModalFinished (ShopChannel.ShopModalFinished e) {
            // A purchase clears the local stuck state, resets the new-game button and stops every
            // opponent's auto controller. A refusal marks the game finished, so the next modal
            // close ends it through CheckIfGameFinished.
            if (e.shopModel.GetShopType () == DRADAFEN.ShopType.narrowLoss) {
                if (e.userPurchased) {
                    gameFinished = false;
                    ResumeGame ();
                    localPlayerBoard.managers.playerGameData.IsStuck = false;
                    localPlayerBoard.managers.newGameButtonManager.Reset ();
                    foreach (var board in boards) {
                        if (!board.isLocalUser && board.managers.playerAutoController != null) {
                            board.managers.playerAutoController.Stop ();
                        }
                    }
                    userBoughtNarrowLossTime = true;
                } else {
                    gameFinished = true;
                }
            }
        }

        /// <summary>
        /// Moves made before the end-game timer started get no listener.
        /// </summary>
        public void AttachListeners (MovePayload movePayload) {
            if (!timerAlreadyStarted) return;

            movePayload.animationFinished += AtOpponentMovedCardToFoundation;
        }

        void AtOpponentMovedCardToFoundation (MovePayload movePayload) {
            if (!timerAlreadyStarted) return;

            // Reacts only to card moves whose first card belongs to an opponent's board and whose
            // destination is a foundation pile. destination and cards must be set for those moves.
            if (movePayload.IsCardMove () && !movePayload.cards[0].myBoard.isLocalUser && movePayload.destination.type == Pile.Type.Foundation) {
                if (CheckLocalPlayerIsOnTheLastPlace ()) {
                    FindTheWinner (false);
                }
            }
        }

        /// <summary>
        /// gamePaused keeps PauseGame and ResumeGame from publishing the same event twice in a row.
        /// </summary>
        void PauseGame () {
            if (!gamePaused) {
                gamePaused = true;
                EventBus.Instance.Publish<GameChannel.PauseGame> (new GameChannel.PauseGame ());
            }
        }

        void ResumeGame () {
            if (gamePaused) {
                gamePaused = false;
                EventBus.Instance.Publish<GameChannel.ResumeGame> (new GameChannel.ResumeGame ());
            }
        }

        void OnApplicationPaused (ApplicationChannel.ApplicationPausedInGame e) {
            if (!timerAlreadyStarted) {
                PauseGame ();
            }
        }

        /// <summary>
        /// Resumes when no modal is open, or when the end-game timer is running even with a modal
        /// open.
        /// </summary>
        void OnApplicationResumed (ApplicationChannel.ApplicationResumedInGame e) {
            if (!modalIsOpened) {
                ResumeGame ();
            } else if (timerAlreadyStarted) {
                ResumeGame ();
            }
        }

    }
}
