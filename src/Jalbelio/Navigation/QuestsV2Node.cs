using Jalbelio.Events;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// The quests V2 modal, opened directly (the main menu's quests button): it shows whenever the
    /// quest manager is there.
    /// </summary>
    public class QuestsV2Node : QuestsNode
    {
        private Jalbelio.QuestsV2.QuestManager questManager;

        public QuestsV2Node()
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.QuestsV2.QuestManager>>(this, ev => questManager = ev.instance);
        }

        public override bool IsValid(object args)
        {
            if (questManager != null)
            {
                openAtNextCall = true;
            }
            return base.IsValid(args);
        }

        public override string GetFeatureSlug()
        {
            return "QuestsV2";
        }
    }
}
