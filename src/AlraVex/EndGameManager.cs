/*
 * Decides when a multiplayer solitaire match ends and publishes the stop events. The constructor
 * gives every player's board the same private bus, and the handlers on that bus receive finish,
 * stuck and timer events. Events on the global bus for shop modals, other modals and app pause or
 * resume control pausing. Stuck reports are counted; when every player is stuck, or the local
 * player is stuck while below every opponent's score, FindTheWinner runs. FindTheWinner builds an
 * EndGameResult, may open a narrow-loss shop, and otherwise calls StopTheGame after a 1.5 second
 * delay. AtStartGame supplies the board bus that RemoveListeners later unsubscribes from.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Navigation;
using System.Linq;
using System;
using static AlraVex.DrabeLia;

namespace AlraVex
{
    public class EndGameManager : BelriLin
    {
        /// <summary>
        /// When false, CheckLocalPlayerIsOnTheLastPlace returns false, so being stuck ends the game
        /// only once every player is stuck or a timer fires.
        /// </summary>
        public bool endGameWhenUserGetsStuckInLastPlace = true;
        public List<Player> allPlayers;
        public IEventBus bus;
        /// <summary>
        /// Counts UserGotStuck reports and is compared with allPlayers.Count, so repeated reports
        /// for the same player also count toward the total.
        /// </summary>
        private int numberOfstuckPlayers;
        /// <summary>
        /// Set when the first stuck report that does not end the game starts the end-game timer.
        /// While it is set, modal openings and app pauses do not publish PauseGame.
        /// </summary>
        private bool timerAlreadyStarted;
        private bool hasFaceDownCards;
        private int numberOfFaceDownCards;
        /// <summary>
        /// Read by FindTheWinner: while a modal is open it only marks gameFinished, and the end
        /// waits until AtNewModalClosed calls CheckIfGameFinished.
        /// </summary>
        private bool modalIsOpened;
        /// <summary>
        /// Pending-end flag read by CheckIfGameFinished. It is set when the end is deferred behind
        /// a modal or when the narrow-loss shop closes without a purchase, and StopTheGame clears
        /// it.
        /// </summary>
        private bool gameFinished;
        /// <summary>
        /// Once a narrow-loss purchase sets this, the stuck, card-landing and 20-second handlers
        /// return without ending the game.
        /// </summary>
        private bool userBoughtNarrowLossTime;

        Node parentNode;
        private IEventBus boardBus;

        /// <summary>
        /// Wires the private bus into each board before subscribing, resets the stuck count, and
        /// clears every player's stuck flag.
        /// </summary>
        public EndGameManager(List<Player> players)
        {
            this.allPlayers = players;
            bus = EventBus.BusFactory();
            bus.SetNameForDebug(null);
            AttachPlayersBoardToMyBus();

            AttachListeners();

            numberOfstuckPlayers = 0;

            foreach (var player in players)
            {
                player.gameData.SetStuck(false);
            }
        }

        void AttachPlayersBoardToMyBus()
        {
            foreach (var player in allPlayers)
            {
                // Each board is handed the same bus instance that AttachListeners subscribes to.
                player.gameData.board.endGameManagerBus = bus;
            }
        }

        void AttachListeners()
        {
            // These three events arrive on the private bus; the remaining listeners are on the
            // global EventBus.Instance.
            bus.AddListener<BoardChannel.UserFinishedGame>(this, OnFinishedGame);
            bus.AddListener<BoardChannel.UserGotStuck>(this, OnUserGotStuck);
            bus.AddListener<BoardChannel.ElapsedEndGameTimer>(this, OnEndGameTimerFinished);

            EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopModalOpened);
            EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);
            EventBus.Instance.AddListener<GameChannel.GameModalResumed>(this, AtGameModalResumed);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumedInGame>(this, OnApplicationResumed);
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationPausedInGame>(this, OnApplicationPaused);

        }

        void RemoveListeners()
        {
            bus.RemoveAllListeners(this);
            boardBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        /// <summary>
        /// TheGameHasFinished is also published by StopTheGame, so every normal end tears down
        /// these listeners.
        /// </summary>
        void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
        {
            RemoveListeners();
        }

        void AtNewModalOpened()
        {
            // Only the first modal opened before the game ends takes effect; later openings see
            // modalIsOpened already set and are ignored.
            if (!modalIsOpened && !gameFinished)
            {
                // After the end-game timer has started, opening a modal leaves play running.
                if (!timerAlreadyStarted)
                {
                    EventBus.Instance.Publish(new GameChannel.PauseGame());
                }

                modalIsOpened = true;
            }
        }

        void AtNewModalClosed()
        {
            modalIsOpened = false;
            CheckIfGameFinished();
        }

        void AtShopModalOpened(ShopChannel.ShopModalOpened e)
        {
			// Only the narrow-loss shop pauses play here, but every shop type marks a modal as
			// open.
			if (e.shopModel.GetShopType() == DRADAFEN.ShopType.narrowLoss)
			{
                EventBus.Instance.Publish(new GameChannel.PauseGame());
            }
		
            modalIsOpened = true;
        }

        void AtShopModalFinished(ShopChannel.ShopModalFinished e)
        {
			if (e.shopModel.GetShopType() == DRADAFEN.ShopType.narrowLoss) {
				this.Log ("Narrow loss shop finished!");
				// A purchase clears the pending end, resumes play, un-sticks the local player, and
				// stops every opponent's auto controller that is present.
				if (e.userPurchased) {
					gameFinished = false;
                    EventBus.Instance.Publish(new GameChannel.ResumeGame());
                    GetLocalPlayer().gameData.SetStuck(false);
                    foreach (Player player in allPlayers)
                    {
                        if (!player.isLocalPlayer && player.managers.playerAutoController != null)
                        {
                            player.managers.playerAutoController.Stop();
                        }
                    }

					userBoughtNarrowLossTime = true;
				} else {
					// Declining keeps the game marked finished, so when GameModalResumed arrives,
					// CheckIfGameFinished runs FindTheWinner.
					gameFinished = true;
				}
			}
        }

        /// <summary>
        /// Closing a modal is detected only through the global GameModalResumed event.
        /// </summary>
        void AtGameModalResumed(GameChannel.GameModalResumed e)
        {
            AtNewModalClosed();
        }

        void AtStartGame(GameChannel.StartGame startGameEvent)
        {
            // Kept so that RemoveListeners can unsubscribe from this bus at teardown.
            boardBus = startGameEvent.boardBus;
            boardBus.AddListener<BoardChannel.CheckFaceDownCards>(this, AtCheckFaceDownCards);
            EventBus.Instance.AddListener<SlotChannel.CurrentModalChanged>(this, (e) =>
            {
                if (e.modalVM != null && e.modalVM.node != null)
                {
                    this.Log("top modal changed to " + e.modalVM.node.GetType().ToString());
                    // A top modal that is neither a GameNode nor a PracticeGameNode counts as a
                    // modal opened over the game.
                    if ((e.modalVM.node as GameNode) == null &&
                    (e.modalVM.node as PracticeGameNode) == null)
                    {
                        AtNewModalOpened();
                    }
                }
            });
        }

        /// <summary>
        /// Returns the first player flagged as local, or null if there is none.
        /// </summary>
        Player GetLocalPlayer()
        {
            foreach (var player in allPlayers)
            {
                if (player.isLocalPlayer)
                    return player;
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-local player in list order, or null when every player is local.
        /// </summary>
        Player GetRandomPlayerNonUser()
        {
            foreach (var player in allPlayers)
            {
                if (!player.isLocalPlayer)
                    return player;
            }
            return null;
        }

        /// <summary>
        /// Returns false at once after bought time; otherwise it increments the stuck count.
        /// Example: with 3 players and two earlier reports, the third makes the count 3, which
        /// equals Count, so it returns true. Below the total, a stuck local player still ends the
        /// game when every opponent outscores them.
        /// </summary>
        bool CheckIfTheGameShouldEndWhenUserGotStuck(Player user)
        {
            // This local shadows the field, so the method never changes the gameFinished field.
            bool gameFinished = false;

            if (userBoughtNarrowLossTime)
            {
                return gameFinished;
            }

            numberOfstuckPlayers++;

            if (numberOfstuckPlayers == allPlayers.Count)
            {
                gameFinished = true;
            }
            else if (user.isLocalPlayer && CheckLocalPlayerIsOnTheLastPlace())
            {
                gameFinished = true;
            }

            return gameFinished;
        }

        /// <summary>
        /// Finds the minimum opponent score and reports whether the local player is strictly below
        /// it. Example: user 120 against opponents 150 and 130 gives a minimum of 130, which is
        /// greater than 120, so true; a user tied at 130 gives false.
        /// </summary>
        bool CheckLocalPlayerIsOnTheLastPlace()
        {

            if (!endGameWhenUserGetsStuckInLastPlace)
            {
                return false;
            }

            long userScore = GetLocalPlayer().gameData.GetPlayerScore();
            // The minimum is seeded with the first opponent's score, and the loop then lowers it.
            long minScore = GetRandomPlayerNonUser().gameData.GetPlayerScore();

            foreach (var player in allPlayers)
            {
                if (player.isLocalPlayer)
                    continue;

                minScore = Math.Min(minScore, player.gameData.GetPlayerScore());
            }

            return minScore > userScore;
        }

        /// <summary>
        /// Runs after a modal closes and either carries out a deferred end or resumes play.
        /// </summary>
        void CheckIfGameFinished()
        {
            if (gameFinished)
            {
                FindTheWinner();
            }
            else
            {
                EventBus.Instance.Publish(new GameChannel.ResumeGame());
            }
        }

        /// <summary>
        /// Caches the latest face-down card state so that each EndGameResult built later includes
        /// it.
        /// </summary>
        void AtCheckFaceDownCards(BoardChannel.CheckFaceDownCards e)
        {
            hasFaceDownCards = e.hasFaceDownCards;
            numberOfFaceDownCards = e.numberOfFaceDownPlayingCards;
        }

        /// <summary>
        /// fullTimeElapsed is true only when called from the end-game timer. The method publishes a
        /// pause first, defers if a modal is open, offers the narrow-loss shop when the IAP module
        /// exists, and otherwise stops the game after 1.5 seconds.
        /// </summary>
        void FindTheWinner(bool fullTimeElapsed = false)
        {
            var gameResult = new EndGameResult(allPlayers, fullTimeElapsed, hasFaceDownCards, numberOfFaceDownCards);
            // PauseGame carries a preliminary result and is published before any deferral check.
            EventBus.Instance.Publish(new GameChannel.PauseGame(gameResult));

            if (modalIsOpened)
            {
                gameFinished = true;
                return;
            }

            var IAPModule = Jalbelio.Base.BelriLin.GetMHModule<IAPMHModule>();

            if (IAPModule != null)
            {
                bool narrowLossShopNodeOpened = false;
                // The check below reads the flag immediately after Publish, so this path returns
                // only if the Open callback has already reported success by then.
                EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.NarrowLossShopScreen(), null, (result) => narrowLossShopNodeOpened = result));

                if (narrowLossShopNodeOpened)
                {
                    return;
                }
            }

            // Seconds between BeforeStopGame and the actual stop.
            var time = 1.5f;
            this.Log("BeforeStopGame HAULT- everything should stop say I - wait for more " + time + "s");
            EventBus.Instance.Publish(new GameChannel.BeforeStopGame());

            DOTween.Sequence().AppendInterval(time).AppendCallback(() =>
                {
                    // The result is rebuilt after the delay so that it reflects scores and
                    // face-down state at stop time.
                    gameResult = new EndGameResult(allPlayers, fullTimeElapsed, hasFaceDownCards, numberOfFaceDownCards);
                    StopTheGame(gameResult);
                });
        }

        /// <summary>
        /// Clears the pending flag, then publishes StopGame before TheGameHasFinished; the second
        /// event also triggers RemoveListeners in this class.
        /// </summary>
        protected void StopTheGame(EndGameResult gameResult)
        {
            gameFinished = false;
            EventBus.Instance.Publish(new GameChannel.StopGame());
            EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(gameResult));
        }

        void PrintUsers()
        {
            foreach (var user in allPlayers)
            {
                Logger.Info(" user --   " + user.ToString());
            }
        }

        /// <summary>
        /// Ends the game if the stuck check says so. Otherwise the first such report starts the
        /// end-game timer on the local player's board bus. When the stuck player is local, it also
        /// listens for the 20-second timer and for opponents' card moves, and either can end the
        /// game early.
        /// </summary>
        void OnUserGotStuck(BoardChannel.UserGotStuck e)
        {
            if (userBoughtNarrowLossTime)
            {
                return;
            }

            this.Log("OnUserGotStuck user " + e.user.ToString());
            PrintUsers();

            if (CheckIfTheGameShouldEndWhenUserGotStuck(e.user))
            {
                FindTheWinner();
            }
            else if (!timerAlreadyStarted)
            {
                timerAlreadyStarted = true;
                GetLocalPlayer().gameData.board.myBus.Publish(new BoardChannel.StartEndGameTimer(e.user));

                if (e.user.isLocalPlayer)
                {
                    bus.AddListener<BoardChannel.Elapsed20SecondsTimer>(this, On20SecondsFinished);
                    foreach (var player in allPlayers)
                    {
                        if (player.isLocalPlayer == false)
                        {
                            player.gameData.board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After each opponent move onto a foundation, the handler checks last place again and ends
        /// the game if the local player is now behind every opponent.
        /// </summary>
        void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            if (userBoughtNarrowLossTime)
            {
                return;
            }

            if (e.pileTo.pileType != CardPileType.Foundation)
            {
                return;
            }

            if (CheckLocalPlayerIsOnTheLastPlace())
            {
                FindTheWinner();
            }
        }

        void On20SecondsFinished(BoardChannel.Elapsed20SecondsTimer e)
        {
            if (userBoughtNarrowLossTime)
            {
                return;
            }

            this.Log("20 seconds timer finished");
            FindTheWinner();
        }

        /// <summary>
        /// Ends the game with fullTimeElapsed set and, unlike the other timer handler, does not
        /// check the bought-time flag.
        /// </summary>
        void OnEndGameTimerFinished(BoardChannel.ElapsedEndGameTimer e)
        {
            this.Log("End game timer finished");
            FindTheWinner(true);
        }

        void OnFinishedGame(BoardChannel.UserFinishedGame e)
        {
            FindTheWinner();
        }

        /// <summary>
        /// Forfeit skips the modal, shop and deferral logic: it builds a full-time result marked as
        /// a forfeit, publishes BeforeStopGame, and stops the game after 1.5 seconds.
        /// </summary>
        public void UserForfeit()
        {
            var gameResult = new EndGameResult(allPlayers, true, hasFaceDownCards, numberOfFaceDownCards);

            gameResult.SetResultForfeit();

            EventBus.Instance.Publish(new GameChannel.BeforeStopGame());

            DOTween.Sequence().AppendInterval(1.5f).AppendCallback(() =>
            {
                StopTheGame(gameResult);
            }).Play();

        }

        /// <summary>
        /// Pauses only before the end-game timer starts, matching AtNewModalOpened.
        /// </summary>
        void OnApplicationPaused(ApplicationChannel.ApplicationPausedInGame e)
        {
            //Pause
            if (!timerAlreadyStarted)
            {
                EventBus.Instance.Publish(new GameChannel.PauseGame());
            }
        }

        void OnApplicationResumed(ApplicationChannel.ApplicationResumedInGame e)
        {
            // Resumes unless a modal is open; once the timer has started, it resumes even behind a
            // modal.
            if (!modalIsOpened)
            {
                EventBus.Instance.Publish(new GameChannel.ResumeGame());
            }
            else if (timerAlreadyStarted)
            {
                EventBus.Instance.Publish(new GameChannel.ResumeGame());
            }
        }
    }
}
