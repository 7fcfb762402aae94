using Jalbelio.Events;

namespace Jalbelio.SendFeedback
{
    /// <summary>
    /// Events of the "send us feedback" modal.
    /// </summary>
    public class SendUsFeedbackChannel : GameEvent
    {
        public class SendUsFeedbackSend : SendUsFeedbackChannel
        {
        }
    }
}
