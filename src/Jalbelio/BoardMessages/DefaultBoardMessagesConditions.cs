/*
 * Holds the default rules for board messages: which message IDs belong to which numbered
 * condition, which background image each message uses, and how likely each condition is to fire.
 * The manager calls Init with the board list at game start, then calls the check methods after
 * board events, and each returns a ShowMessage or null. Single cards landing on a foundation of
 * the local board feed the sent-card buffer, which the delayed streak check and CheckScore read.
 * CheckScore keeps a flag between calls to notice when the local player goes from behind to ahead.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Default conditions on local player board
    /// </summary>
    public class DefaultBoardMessagesConditions: BoardMessageConditionsBase, IBoardMessagesConditions
    {
        /// <summary>
        /// True when the last CheckScore call that reached its end saw the local player behind the
        /// first opponent.
        /// </summary>
        protected bool localPlayerWasBehind;
        
        BoardMessageCondition aceToFoundationInLead;
        BoardMessageCondition aceToFoundationNotInLead;
        BoardMessageCondition cardToFoundationInTheLead;
        BoardMessageCondition fourCardsInLessThan3Seconds;
        BoardMessageCondition cardToFoundationAndTakeTheLead;
        BoardMessageCondition AIcardToFoundationAheadBy6Points;
        BoardMessageCondition AI45PointsAheadBy25Points;

        public DefaultBoardMessagesConditions(bool hasSounds = false)
        {
            // Each message ID lists the condition numbers it can serve; GetMessagesForCondition
            // inverts this, so condition 2 gets BOARD_MESSAGE_1, 9 and 10, and condition 6 gets 11
            // and 12.
            messageToConditionMapping = new Dictionary<string, List<int>>()
            {
                {"BOARD_MESSAGE_1", new List<int>(){1,2,3}},
                {"BOARD_MESSAGE_2", new List<int>(){1,3,4,5}},
                {"BOARD_MESSAGE_3", new List<int>(){1,3,4}},
                {"BOARD_MESSAGE_4", new List<int>(){3,4,5}},
                {"BOARD_MESSAGE_5", new List<int>(){1,3,4}},
                {"BOARD_MESSAGE_6", new List<int>(){4,5}},
                {"BOARD_MESSAGE_7", new List<int>(){1,3,4,5}},
                {"BOARD_MESSAGE_8", new List<int>(){4,5}},
                {"BOARD_MESSAGE_9", new List<int>(){1,2}},
                {"BOARD_MESSAGE_10", new List<int>(){2}},
                {"BOARD_MESSAGE_11", new List<int>(){6,7}},
                {"BOARD_MESSAGE_12", new List<int>(){6,7}},
                {"BOARD_MESSAGE_13", new List<int>(){7}}
            };
            
            // Messages 1 to 10 share one background, and 11 to 13, which serve conditions 6 and 7,
            // share another; GetShowMessageEvent attaches the image by message ID.
            messageToBackgroundImageMapping = new Dictionary<string, string>()
            {
                {"BOARD_MESSAGE_1", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_2", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_3", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_4", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_5", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_6", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_7", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_8", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_9", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_10", "BOARD_MESSAGE_IMAGE_1"},
                {"BOARD_MESSAGE_11", "BOARD_MESSAGE_IMAGE_2"},
                {"BOARD_MESSAGE_12", "BOARD_MESSAGE_IMAGE_2"},
                {"BOARD_MESSAGE_13", "BOARD_MESSAGE_IMAGE_2"}
            };
            
            // Chances are percentages compared against a roll from 0 to 100, so 70 passes when the
            // roll is at most 70. The check methods call IsValid and GetShowMessageEvent rolls
            // again, so both rolls must pass.
            aceToFoundationInLead = new BoardMessageCondition("aceToFoundationInLead", 70f, this.GetMessagesForCondition(1));
            aceToFoundationNotInLead= new BoardMessageCondition("aceToFoundationNotInLead", 40f, this.GetMessagesForCondition(2));
            cardToFoundationInTheLead = new BoardMessageCondition("cardToFoundationInTheLead", 5f, this.GetMessagesForCondition(3));
            
            // Unity's float Random.Range includes both ends, so a chance of 100 always passes the
            // roll when the condition has messages.
            fourCardsInLessThan3Seconds = new BoardMessageCondition("fourCardsInLessThan3Seconds", 100f, this.GetMessagesForCondition(4));
            cardToFoundationAndTakeTheLead = new BoardMessageCondition("cardToFoundationAndTakeTheLead", 60f, this.GetMessagesForCondition(5));
            
            AIcardToFoundationAheadBy6Points = new BoardMessageCondition("AIcardToFoundationAheadBy6Points", 10f, this.GetMessagesForCondition(6));
            AI45PointsAheadBy25Points = new BoardMessageCondition("AI45PointsAheadBy25Points", 100f, this.GetMessagesForCondition(7));

            if (hasSounds)
            {
                // Sound clips are registered only once a SoundManager provider event arrives, one
                // per message ID, with the ID passed as both first arguments and the BoardMessage
                // group.
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SoundManager>>(this, (e) => {
                    foreach (var key in messageToConditionMapping.Keys)
                    {
                        e.instance.soundBus.Publish(new SoundChannel.RegisterSoundClip(key, key, "BoardMessage"));
                    }
                });
            }
        }

        /// <summary>
        /// Keeps the manager's list by reference and takes the first board whose player is local;
        /// if there is none, localPlayer stays null and the lead and score helpers log an error and
        /// return false or zero.
        /// </summary>
        public void Init(List<SolitaireBoardModel> allBoards)
        {
            this.allBoards = allBoards;
            foreach (var board in allBoards)
            {
                if (board.player.isLocalPlayer)
                {
                    localPlayer = board.player;
                    break;
                }
            }
        }
        
        public BoardMessagesChannel.ShowMessage CheckCardsMovedFromPileToPile(BoardChannel.MoveCardsFromPileToPileWithAnimation e)
        {
            return null;
        }

        public BoardMessagesChannel.ShowMessage CheckCardsReachedDestination(BoardChannel.AfterCardsReachedDestination e)
        {
            if (e.board.player == localPlayer)
            {
                var playerIsInTheLead = PlayerIsInTheLead();
                // Only a single card landing on a foundation counts; multi-card moves and other
                // pile types give no message.
                if (e.cards.Count == 1 && e.pileTo.pileType == CardPileType.Foundation)
                {
                    if(e.cards[0].Value == CardValue.ACE)
                    {
                        if (playerIsInTheLead)
                        {
                            if (this.aceToFoundationInLead.IsValid())
                            {
                                return this.GetShowMessageEvent(this.aceToFoundationInLead);
                            }
                        }
                        else
                        {
                            if (this.aceToFoundationNotInLead.IsValid())
                            {
                                return this.GetShowMessageEvent(this.aceToFoundationNotInLead);
                            }
                        }
                    }
                    else if(playerIsInTheLead)
                    {
                        if (this.cardToFoundationInTheLead.IsValid())
                        {
                            return this.GetShowMessageEvent(this.cardToFoundationInTheLead);
                        }
                    }
                    // The card is recorded only when no message was returned above.
                    AddSentCard(e.cards[0]);
                }
            }
            else
            {
                // Any non-local board lands here. The score difference is taken against the first
                // non-local player, and -6 or lower means that player leads by at least 6; for
                // example, 20 against 27 gives -7.
                if (e.cards.Count == 1 && e.pileTo.pileType == CardPileType.Foundation)
                {
                    var scoreDiff = PlayerScoreDifference();
                    if (scoreDiff <= -6)
                    {
                        if (AIcardToFoundationAheadBy6Points.IsValid())
                        {
                            return this.GetShowMessageEvent(this.AIcardToFoundationAheadBy6Points);
                        }
                    }
                }
            }
            return null;
        }

        public BoardMessagesChannel.ShowMessage CheckCardsReachedDestinationWithDelay(BoardChannel.AfterCardsReachedDestination e)
        {
            if (e.board.player == localPlayer)
            {
                if (e.cards.Count == 1 && e.pileTo.pileType == CardPileType.Foundation)
                {
                    // Needs at least four recorded cards, with the fourth newest sent within 3
                    // seconds and the newest at least 0.45 seconds ago. Cards at 10.0, 10.8, 11.5
                    // and 12.2 checked at 12.7 pass, since 2.7 is at most 3 and 0.5 is at least
                    // 0.45.
                    if (this.CheckLastSentCards(4, 3f, 0.45f) && this.fourCardsInLessThan3Seconds.IsValid())
                    {
                        return this.GetShowMessageEvent(this.fourCardsInLessThan3Seconds);
                    }
                }
            }
            return null;
        }

        public BoardMessagesChannel.ShowMessage CheckScore()
        {
            var diff = PlayerScoreDifference();
            
            // Taking the lead needs the previous call to have seen the player behind, a positive
            // difference now, and a newest recorded card that is not an ace.
            if (localPlayerWasBehind && diff > 0 && lastCardsSentToFoundation.Count > 0 && lastCardsSentToFoundation.ToArray()[lastCardsSentToFoundation.Count - 1].card.Value != CardValue.ACE)
            {
                if (cardToFoundationAndTakeTheLead.IsValid())
                {
                    // Cleared here because returning skips the flag update at the end.
                    localPlayerWasBehind = false;
                    return this.GetShowMessageEvent(this.cardToFoundationAndTakeTheLead);
                }
            }
            
            var firstAI = GetFirstNonLocalPlayer();
            var AIScore = firstAI.gameData.GetPlayerScore();
            
            // The gap is checked in either direction, so an opponent at 48 triggers this with the
            // local player at 20 or at 75.
            if (AIScore >= 45 && AIScore <= 50 && Mathf.Abs(diff) >= 25)
            {
                if (AI45PointsAheadBy25Points.IsValid())
                {
                    return this.GetShowMessageEvent(this.AI45PointsAheadBy25Points);
                }
            }
            
            // Runs only when no message was returned above. The 25 point message leaves the behind
            // flag unchanged until the next score update.
            if (diff < 0)
            {
                localPlayerWasBehind = true;
            }
            else
            {
                localPlayerWasBehind = false;
            }
            
            return null;
        }
        
        public List<string> GetMessagesForCondition(int conditionIndex)
        {
            // Each message is added at most once, in the dictionary's enumeration order. An index
            // that no message lists gives an empty list, and a condition built from it never
            // passes IsValid.
            var messages = new List<string>();
            foreach (var mapping in messageToConditionMapping)
            {
                foreach (var id in mapping.Value)
                {
                    if (id == conditionIndex)
                    {
                        if (!messages.Contains(mapping.Key))
                        {
                            messages.Add(mapping.Key);
                        }
                        break;
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Drops the board and player references and empties the sent-card buffer but keeps the
        /// conditions and mappings, so Init must run again before any check.
        /// </summary>
        public void Clear()
        {
            allBoards = null;
            localPlayer = null;
            lastCardsSentToFoundation.Clear();
        }
    }
}
