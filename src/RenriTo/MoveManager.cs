/*
 * Records each card move of the running game into a MoveHistory loaded from storage when the
 * manager is created. Game lifecycle listeners are added to the global bus in the constructor, and
 * move listeners are added to the board's own bus at game start. All of them are removed before
 * the game stops. At start the history is tagged with the tournament shuffle, modifiers and
 * starting player level and then saved; later moves are appended, or popped for an undo. Within
 * this class, storage is written only at game start.
 */
using Jalbelio.Events;
using RenriTo;
using AlraVex;
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace RenriTo
{
    /// <summary>
    /// Class in charge of holding moves while a game is played.
    /// It receives events when cards are moved or when a special magic is used and it stores all the moves in a MoveHistory object that can be used to rebuild a board in the future (mostly for undo)
    /// </summary>
    public class MoveManager : BelriLin
    {
        #region Properties

        /// <summary>
        /// Cleared on pause and before stop, and set on resume; it starts false, and starting a
        /// game does not set it.
        /// </summary>
        public bool isEnabled { get; private set; }

        #endregion

        #region Private members

        private Player player;
        private SolitaireBoardModel boardModel;
        private BaseTournamentManager baseTournamentManager;

        private MoveHistory moveHistory;
        
        private bool autoWinActive; // true if the auto win special magic has been used
        private bool recordMagicMovesOnReachDestination; // true if magic moves should be recorded on destination success, anim on destination failed or on source, when power magics are not checked by BoardValidation

        #endregion

        #region Constructor

        public MoveManager(Player player, bool recordMagicMovesOnReachDestination)
        {
            this.player = player;
            this.boardModel = player.gameData.board;
            this.moveHistory = MoveHistory.LoadFromStorage();
            this.recordMagicMovesOnReachDestination = recordMagicMovesOnReachDestination;

            AddListeners();
        }

        #endregion

        #region Private methods

        private void AddListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtPauseGame);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, AtResumeGame);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

            // Keeps the tournament manager whenever its provider event is published; AtStartGame
            // tags the shuffle only once this has arrived.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (e) => { baseTournamentManager = e.instance; });
        }

        /// <summary>
        /// start listening for events that move cards within the board
        /// </summary>
        /// <param name="e"></param>
        private void AtStartGame(GameChannel.StartGame e)
        {
            if (baseTournamentManager != null && baseTournamentManager.GetCurrentTournamentModel() != null)
            {
                ShuffleModel shuffle = baseTournamentManager.GetCurrentTournamentModel().GetCurrentShuffle();
                // Logs only when an earlier shuffle id exists and both the id and the scenario
                // differ, and the new values are stored either way. Example: a stored id 12 with
                // the same scenario as a new shuffle 13 logs nothing.
                if (moveHistory.shuffleId != -1 && moveHistory.shuffleId != shuffle.GetValue() && moveHistory.scenario != shuffle.GetScenario())
                {
                    LogDebugException("Started a game with a different shuffle id from move history!");
                }

                moveHistory.shuffleId = shuffle.GetValue();
                moveHistory.scenario = shuffle.GetScenario();
            }
            
            // Modifiers are taken from the game only while no moves are recorded, so a resumed
            // game keeps the modifiers it started with.
            if (!moveHistory.HasAvailableMoves())
            {
                moveHistory.modifiers = e.game.GetModifiers();
            }

            // -1 means not yet set, so the first start records the level and later starts of the
            // same history keep it.
            if (moveHistory.startingPlayerLevel == -1)
            {
                moveHistory.startingPlayerLevel = e.GetLocalPlayer().GetLevel(false);
            }
            
            moveHistory.SaveOnStorage();

            // These board-bus listeners are added on every start, and RemoveListeners drops them
            // before the game stops.
            boardModel.myBus.AddListener<BoardChannel.AutoWin>(this, AtAutoWin);
            boardModel.myBus.AddListener<BoardChannel.MoveCardsFromPileToPile>(this, AtMoveCardsFromPileToPile);

            if (recordMagicMovesOnReachDestination)
            {
                boardModel.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AtAfterCardsReachedDestination);
            }
        }

        /// <summary>
        /// at move event, save the data of the move in the history
        /// </summary>
        /// <param name="moveEvent"></param>
        private void AtMoveCardsFromPileToPile(BoardChannel.MoveCardsFromPileToPile moveEvent)
        {
            // After an auto win, only magic and free magic moves are recorded.
            if (autoWinActive && moveEvent.moveCardSource != BoardChannel.MoveCardSource.MAGIC && moveEvent.moveCardSource != BoardChannel.MoveCardSource.FREE_MAGIC)
            {
                return;
            }
            //ignore magic moves when we want to listen to the move at destination event. This is called on move start
            if (recordMagicMovesOnReachDestination)
            {
                if(moveEvent.moveCardSource == BoardChannel.MoveCardSource.MAGIC || moveEvent.moveCardSource == BoardChannel.MoveCardSource.FREE_MAGIC)
                {
                    return;
                }
            }
            
            // Moves made before the deal is done, rollbacks, cards returned to their own pile, and
            // moves into the Moving pile are not recorded. MoveHistory.GetPile and
            // MoveHistoryDealer.GetCardPileForMoveCardPile throw for a Moving pile, so such moves
            // must stay out of the history.
            if (!boardModel.dealWasDone)
            {
                return;
            }

            if (moveEvent.isRollback)
            {
                return;
            }

            if (moveEvent.toPile == moveEvent.fromPile) // move was sent back to origin pile
            {
                return;
            }

            if (moveEvent.toPile.pileType == CardPileType.Moving)
            {
                return;
            }

            MoveData moveData = GetMoveDataFromEvent(moveEvent);

            // An undo pops the last recorded move instead of being stored itself.
            if (moveData.moveSource == BoardChannel.MoveCardSource.UNDO)
            {
                moveHistory.RemoveLastMoveFromHistory();
            }
            else
            {
                moveHistory.AddMoveToMoveHistory(moveData);
            }
        }

        /// <summary>
        /// at move event, save the data of the move in the history
        /// </summary>
        /// <param name="e"></param>
        private void AtAfterCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            // Records only magic moves, which AtMoveCardsFromPileToPile skipped in this mode; none
            // of that method's other filters apply here.
            if (recordMagicMovesOnReachDestination)
            {
                if (e.moveCardSource == BoardChannel.MoveCardSource.MAGIC || e.moveCardSource == BoardChannel.MoveCardSource.FREE_MAGIC)
                {
                    MoveData moveData = GetMoveDataFromEvent(e);
                    moveHistory.AddMoveToMoveHistory(moveData);
                }
            }
        }

        public MoveData GetMoveDataFromEvent(BoardChannel.MoveCardsFromPileToPile moveEvent)
        {
            // The source is the event's original pile from GetOriginalFrom, not its fromPile
            // field.
            CardPileModel originalPile = moveEvent.GetOriginalFrom();
            CardPileModel destinationPile = moveEvent.toPile;

            return GetMoveData(originalPile, destinationPile, moveEvent.sentCards, moveEvent.moveCardSource);
        }
        
        public MoveData GetMoveDataFromEvent(BoardChannel.AfterCardsReachedDestination moveEvent)
        {
            CardPileModel originalPile = moveEvent.GetOriginalFrom();
            CardPileModel destinationPile = moveEvent.pileTo;

            return GetMoveData(originalPile, destinationPile, moveEvent.cards, moveEvent.moveCardSource);
        }
        
        /// <summary>
        /// Turns live piles and cards into serializable models. A foundation stores its suit from
        /// the board and a tableau pile its index; other types get -1 and SPADE as placeholders.
        /// Example: moving two cards from tableau 3 to a foundation records source (Pile, 3, SPADE)
        /// and destination (Foundation, -1, that foundation's suit), plus one suit and value pair
        /// per card.
        /// </summary>
        public MoveData GetMoveData(CardPileModel originalPile, CardPileModel destinationPile, List<Card> sentCards, BoardChannel.MoveCardSource moveCardSource)
        {
            int originalSourcePile = -1;
            CardSuit suit = CardSuit.SPADE;
            if (originalPile.pileType == CardPileType.Foundation)
            {
                suit = boardModel.GetSuitForFoundationPile(originalPile);
            }

            if (originalPile.pileType == CardPileType.Pile)
            {
                originalSourcePile = boardModel.GetPileNumberForTableauPile(originalPile);
            }
            MoveCardPileModel originalSource = new MoveCardPileModel(originalPile.pileType, originalSourcePile, suit);

            int originalDestinationPile = -1;
            CardSuit suit2 = CardSuit.SPADE;
            if (destinationPile.pileType == CardPileType.Foundation)
            {
                suit2 = boardModel.GetSuitForFoundationPile(destinationPile);
            }

            if (destinationPile.pileType == CardPileType.Pile)
            {
                originalDestinationPile = boardModel.GetPileNumberForTableauPile(destinationPile);
            }
            MoveCardPileModel originalDestination = new MoveCardPileModel(destinationPile.pileType, originalDestinationPile, suit2);

            List<MoveCardModel> movedCards = new List<MoveCardModel>();

            foreach (Card card in sentCards)
            {
                MoveCardModel cardModel = new MoveCardModel(card.Suit, card.Value);
                movedCards.Add(cardModel);
            }

            return new MoveData(originalSource, originalDestination, movedCards, moveCardSource);
        }

        /// <summary>
        /// Discards the recorded moves but keeps the shuffle tag, modifiers and payload list.
        /// </summary>
        public void ResetMoveHistory()
        {
            moveHistory.ResetMoveHistory();
        }

        /// <summary>
        /// Returns the live object, not a copy; MoveHistoryDealer replays and may clear this same
        /// instance.
        /// </summary>
        public MoveHistory GetMoveHistory()
        {
            return moveHistory;
        }

        private void AtAutoWin(BoardChannel.AutoWin e)
        {
            autoWinActive = true;
        }

        private void AtPauseGame(GameChannel.PauseGame e)
        {
            isEnabled = false;
        }

        private void AtResumeGame(GameChannel.ResumeGame e)
        {
            isEnabled = true;
        }

        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            // Errors while detaching are logged, and stopping the game goes on.
            try
            {
                isEnabled = false;
                RemoveListeners();
            }
            catch (Exception err)
            {
                Debug.LogException(err);
            } 
        }
  
        /// <summary>
        /// Also resets the auto win flag and removes every global listener of this instance,
        /// including the lifecycle ones added in the constructor.
        /// </summary>
        private void RemoveListeners()
        {
            autoWinActive = false;
            boardModel.myBus.RemoveAllListeners(this);
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override string ToString()
        {
            return "MoveManager enabled = " + isEnabled + " for player " + player+ " has " + moveHistory.GetAvailableMovesCount() + " available moves";
        }
        
        #endregion
    }
}
