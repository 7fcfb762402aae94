using System.Collections.Generic;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Conditions for showing messages on board
    /// </summary>
    public class BoardMessageConditionsBase:Base.BelriLin
    {
        protected class CardSentWithTimeStamp
        {
            public float timestamp;
            public Card card;

            public CardSentWithTimeStamp(float timestamp, Card card)
            {
                this.timestamp = timestamp;
                this.card = card;
            }
        }
        
        protected Dictionary<string, List<int>> messageToConditionMapping;
        protected Dictionary<string, string> messageToBackgroundImageMapping;
        
        protected List<SolitaireBoardModel> allBoards;
        protected Player localPlayer;
        /// <summary>
        /// Holds the last 10 cards the local player sent to a foundation, oldest first; CheckScore
        /// and CheckLastSentCards read the newest from the end.
        /// </summary>
        protected Buffer<CardSentWithTimeStamp> lastCardsSentToFoundation = new Buffer<CardSentWithTimeStamp>(10);
        
        /// <summary>
        /// Creates a board show message event from a valid condition, and matches an image for the message 
        /// </summary>
        /// <param name="condition">Condition to generate a message for, should be a valid condition</param>
        /// <returns>If no message exists for condition return null, else a message</returns>
        protected BoardMessagesChannel.ShowMessage GetShowMessageEvent(BoardMessageCondition condition)
        {

            // The roll happens a second time here, so the real odds are the chance squared. For
            // example, 70% becomes about 49% when callers check IsValid first.
            if (!condition.IsValid())
            {
                return null;
            }
            
            var messageId = condition.GetMessageId();
            if (this.messageToBackgroundImageMapping != null && this.messageToBackgroundImageMapping.ContainsKey(messageId))
            {
                return new BoardMessagesChannel.ShowMessage(messageId, this.messageToBackgroundImageMapping[messageId]);
            }

            return new BoardMessagesChannel.ShowMessage(messageId);
        }

        /// <summary>
        /// Is my board player score higher than all the other players
        /// </summary>
        /// <returns></returns>
        protected bool PlayerIsInTheLead()
        {
            if (localPlayer == null || localPlayer.gameData == null)
            {
                Logger.Error("Checking for player in the lead , but no local player");
                return false;
            }
            foreach (var board in allBoards)
            {
                // Ties count as being in the lead, because only a strictly higher score from
                // another player clears it.
                if (board.player != localPlayer &&
                    board.player.gameData.GetPlayerScore() > localPlayer.gameData.GetPlayerScore())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Difference between local player score and first non local player score
        /// </summary>
        /// <returns></returns>
        protected long PlayerScoreDifference()
        {
            if (localPlayer == null || localPlayer.gameData == null)
            {
                Logger.Error("Checking score difference , but no local player");
                return 0;
            }
            var playerScore = localPlayer.gameData.GetPlayerScore();
            foreach (var board in allBoards)
            {
                if (board.player != localPlayer)
                {
                    // Only the first other board is compared, so in games with more players the
                    // result ignores everyone else.
                    return playerScore - board.player.gameData.GetPlayerScore();
                }
            }

            //should not get here because there is always one more board!
            return 0;
        }

        /// <summary>
        /// Get a player Model for the first board that is not mine
        /// </summary>
        /// <returns>Player if exists, else null</returns>
        protected Player GetFirstNonLocalPlayer()
        {
            foreach (var board in this.allBoards)
            {
                if (board.player != this.localPlayer)
                {
                    return board.player;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Adds a card from my board to the collection of last sent cards to foundation. Cards are stored with timestamp.
        /// </summary>
        /// <param name="c"></param>
        protected void AddSentCard(Card c)
        {
            lastCardsSentToFoundation.Add(new CardSentWithTimeStamp(Time.time, c));
        }
        
        /// <summary>
        /// Check the buffer for validating a sequence of cards
        /// </summary>
        /// <param name="cardsToCheck">How many cards are checked from the end of the buffer</param>
        /// <param name="seconds">Must be sent before this time</param>
        /// <param name="secondsSinceStopped">The last card must be sent at least secondsSinceStopped before now</param>
        /// <returns></returns>
        protected bool CheckLastSentCards(int cardsToCheck, float seconds, float secondsSinceStopped = 0f)
        {
            var list = lastCardsSentToFoundation.ToArray();
            int n = list.Length;
            if (cardsToCheck > n)
            {
                return false;
            }

            // The oldest card of the window must be within the given seconds of now, and the
            // newest must be at least secondsSinceStopped old.
            if (Time.time - list[n-cardsToCheck].timestamp <= seconds && Time.time - list[n-1].timestamp >= secondsSinceStopped)
            {
                return true;
            }

            return false;
        }
    }
}
