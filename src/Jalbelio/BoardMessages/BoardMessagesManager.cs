/*
 * Watches the local board and the other players' boards, asks the conditions object for a message
 * after each relevant board event, and publishes any message it gets on the local board's bus. The
 * constructor reads the board messages module and turns itself off, with isValid false, when the
 * module is missing or disabled or has no conditions. StartGame turns sending on and hands the
 * board list to the conditions, pause and resume toggle sending, and TheGameHasFinished removes
 * every listener. SendMessage keeps a minimum gap between shown messages.
 */
using System.Collections.Generic;
using System.Collections;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Manager for board messages. Checks conditions and sends Board message events
    /// </summary>
    public class BoardMessagesManager: Base.BelriLin
    {
        private SolitaireBoardModel myBoard;
        private IBoardMessagesConditions conditions;
        private List<SolitaireBoardModel> allBoards;
        private BoardMessagesMHModule module;

        /// <summary>
        /// False until StartGame, so board events before the game starts produce no message.
        /// </summary>
        private bool enabled;
        private int timeBetweenMessages;
        /// <summary>
        /// Time.time of the last published message; zero means none has been sent yet.
        /// </summary>
        private float lastMessageTimestamp;
        
        /// <summary>
        /// Manager for eval conditions and send show message event
        /// </summary>
        /// <param name="board">Local player board</param>
        public BoardMessagesManager(SolitaireBoardModel board)
        {

            module = GetMHModule<BoardMessagesMHModule>();
            if (module == null || !module.enabled.AsBool)
            {
                isValid = false;
                this.Log("Moudule is null or disabled. Shutting down!");

                return;
            }

            myBoard = board;
            conditions = module.GetConditions();
            timeBetweenMessages = module.time_between_messages.AsInt;

            if (conditions == null)
            {
                isValid = false;
                Logger.Warn("BoardMessagesManager created with no conditions. Shutting down!");
                return;
            }
            
            
            AddListeners();
            AddLocalPlayerBoardListeners();

            isValid = true;
            allBoards = new List<SolitaireBoardModel>();
            // Holds only the local board at first. Other boards join through
            // BoardReadyAfterInitPlayer.
            allBoards.Add(board);
        }

        public bool isValid { get; private set; }
        
        /// <summary>
        /// Adding listeners fro initial boards and re adinf ofter restart
        /// </summary>
        private void AddListeners()
        {
            // Publishes this manager as the instance of a provider request event, so listeners for
            // that type can reach it.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BoardMessagesManager>(this));

            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, (e) =>
            {
                enabled = true;
                // The same list object is passed, so boards added later by
                // AtBoardReadyAfterInitPlayer are also seen by the conditions.
                conditions.Init(allBoards);
            });

            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, e => enabled = false);
            EventBus.Instance.AddListener<GameChannel.ResumeGame>(this, e => enabled = true);

            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, e =>
            {
                // Sending stops first, then the board listeners, the condition state and finally
                // every global listener of this manager, this one included, are removed.
                enabled = false;
                RemoveBoardListeners();
                conditions.Clear();
                EventBus.Instance.RemoveAllListeners(this);
            });
        }

        /// <summary>
        /// Used for adding board that started after the manager
        /// </summary>
        /// <param name="e">Args from event</param>
        private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e)
        {
            if (!allBoards.Contains(e.board))
            {
                allBoards.Add(e.board);
                
                // Other boards get score and card arrival listeners but not the move listener,
                // which only the local board has.
                e.board.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, ScoreUpdated);
                // The local board is contained from the start; its ScoreUpdateEvent
                // listener is added in AddLocalPlayerBoardListeners.
                e.board.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AfterCardsReachDestination);    
            }
        }
        
        private void AddLocalPlayerBoardListeners()
        {
            myBoard.myBus.AddListener<BoardChannel.MoveCardsFromPileToPileWithAnimation>(this, AtMoveCards);
            myBoard.myBus.AddListener<BoardChannel.ScoreUpdateEvent>(this, ScoreUpdated);
            myBoard.myBus.AddListener<BoardChannel.AfterCardsReachedDestination>(this, AfterCardsReachDestination);
        }
        
        /// <summary>
        /// Stop listening for board events
        /// </summary>
        private void RemoveBoardListeners()
        {
            if (myBoard != null && myBoard.myBus != null)
            {
                myBoard.myBus.RemoveAllListeners(this);
            }

            foreach (var board in allBoards)
            {
                if (board != null && board.myBus != null)
                {
                    board.myBus.RemoveAllListeners(this);
                }
            }
            
            // After StartGame this list is shared with the conditions, so clearing it empties
            // their view of the boards as well.
            allBoards.Clear();
            allBoards = null;
        }

        private void AtMoveCards(BoardChannel.MoveCardsFromPileToPileWithAnimation e)
        {
            SendMessage(conditions.CheckCardsMovedFromPileToPile(e));
        }

        private void AfterCardsReachDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            // Checks right away, then starts a separate check half a second later; each arrival
            // event starts its own coroutine.
            SendMessage(conditions.CheckCardsReachedDestination(e));
            
            //send one more message with delay
            mono.StartCoroutine(AfterCardsReachDestinationWithDelay(e, 0.5f));
        }

        private IEnumerator AfterCardsReachDestinationWithDelay(BoardChannel.AfterCardsReachedDestination e, float delay = 0.5f)
        {
            yield return new WaitForSeconds(delay);
            // By now later cards may have landed, and the delayed check uses this to tell whether
            // a run of cards has stopped.
            SendMessage(conditions.CheckCardsReachedDestinationWithDelay(e));
        }

        private void ScoreUpdated(BoardChannel.ScoreUpdateEvent e)
        {
            SendMessage(conditions.CheckScore());
        }

        private bool canSendMessage
        {
            get
            {
                if (lastMessageTimestamp == 0f) //very first message 
                {
                    return enabled;
                } 

                // timeBetweenMessages is in whole seconds; with 3 and a message at Time.time 10,
                // the next one can go out only once Time.time passes 13.
                if (Time.time - lastMessageTimestamp > timeBetweenMessages)
                {
                    return enabled;
                }

                return false;
            } 
        }
        
        private void SendMessage(BoardMessagesChannel.ShowMessage message)
        {
            if (canSendMessage && message != null)
            {
                // The timestamp moves only when a message is published, so null results and
                // throttled messages do not restart the wait.
                myBoard.myBus.Publish(message);
                lastMessageTimestamp = Time.time;
                this.Log("Showing message "+message.messageId);
            }
        }
    }
}
