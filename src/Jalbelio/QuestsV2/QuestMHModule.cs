using System;
using Jalbelio.Framework.Modules;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Quests V2 settings; when enabled it starts the QuestManager.
    /// </summary>
    [Serializable]
    public class QuestMHModule : MHModule
    {
        /// <summary>
        /// Hour of the day at which the quests are renewed.
        /// </summary>
        public MHModuleProperty quests_reset_hour = new MHModuleProperty("quests_reset_hour", 0);

        public override void AtStartApp()
        {
            if (enabled.AsBool)
            {
                new QuestManager(this);
            }
        }
    }
}
