using Jalbelio.Events;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Events of the quests V2 feature.
    /// </summary>
    public class QuestChannel : GameEvent
    {
        /// <summary>
        /// Asks the quest manager to send the progress gathered since the last update.
        /// </summary>
        public class SendQuestProgressToServer : QuestChannel
        {
        }

        /// <summary>
        /// The progress update to the server ended, with success or not.
        /// </summary>
        public class FinishedUpdateProgressForQuests : QuestChannel
        {
        }

        public class QuestModalOpened : QuestChannel
        {
            public object modalOpenedFrom;

            public QuestModalOpened(object modalOpenedFrom)
            {
                this.modalOpenedFrom = modalOpenedFrom;
            }
        }

        public class QuestModalClosed : QuestChannel
        {
            public object modalClosedFrom;

            public QuestModalClosed(object modalClosedFrom)
            {
                this.modalClosedFrom = modalClosedFrom;
            }
        }
    }
}
