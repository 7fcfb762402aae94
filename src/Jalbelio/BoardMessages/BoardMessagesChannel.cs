/*
 * Defines the event types for board messages: ShowMessage carries a message ID and an optional
 * background image ID, and HideMessage carries nothing and asks the spawner to hide the current
 * message.
 */
using Jalbelio.Events;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Channel for board messages events
    /// </summary>
    public class BoardMessagesChannel : GameEvent
    {
        public class ShowMessage : BoardMessagesChannel
        {
            public string messageId;
            public string imageId;
            /// <summary>
            /// Leaves imageId null, so the view model shows text without a background image.
            /// </summary>
            public ShowMessage(string messageId)
            {
                this.messageId = messageId;
            }
            public ShowMessage(string messageId, string imageId)
            {
                this.messageId = messageId;
                this.imageId = imageId;
            }
        }
        
        public class HideMessage : BoardMessagesChannel
        {
            public HideMessage() { }
        }
    }
}
