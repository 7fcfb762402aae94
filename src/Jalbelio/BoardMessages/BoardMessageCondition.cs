using Random = UnityEngine.Random;
using System.Collections.Generic;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Condition for show a message on the board. Used inside DefaultBoardMessagesConditions
    /// </summary>
    public class BoardMessageCondition: Base.BelriLin
    {
        protected string name;
        protected float chance;
        protected List<string> messageIds;

        /// <summary>
        /// Create a condition
        /// </summary>
        /// <param name="name">Debug name</param>
        /// <param name="chance">Chance this condition is valid, from 0 to 100%</param>
        /// <param name="messageIds">List of messages that could be shown, only one random for the condition will be shown </param>
        public BoardMessageCondition(string name, float chance, List<string> messageIds)
        {
            this.name = name;
            this.chance = chance;
            this.messageIds = messageIds;
        }
        
        /// <summary>
        /// Evaluate is this condition valid
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            if (messageIds == null || messageIds.Count == 0)
            {
                return false;
            }
            // Random.Range with floats includes both ends, so a chance of 100 always passes and a
            // chance of 0 can still pass rarely.
            float rand = Random.Range(0f, 100);
            
            if (rand <= chance)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Get a random message ID from the list
        /// </summary>
        /// <returns></returns>
        public string GetMessageId()
        {
            // The integer overload leaves out the upper bound, so every index is valid. Call this
            // only after IsValid has passed, because an empty list would fail here.
            int rand = Random.Range(0, messageIds.Count);
            return messageIds[rand];
        }
    }
}
