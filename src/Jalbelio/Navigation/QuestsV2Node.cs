using Jalbelio.Events;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// The quests V2 modal. Opened directly (the main menu's quests button) it always shows; built
    /// with onlyWhenQuestsChanged (the quests screen of the start flow) it is armed only when the
    /// quests changed since the player last saw them.
    /// </summary>
    public class QuestsV2Node : QuestsNode
    {
        private Jalbelio.QuestsV2.QuestManager questManager;
        private bool onlyWhenQuestsChanged;

        public QuestsV2Node(bool onlyWhenQuestsChanged = false)
        {
            this.onlyWhenQuestsChanged = onlyWhenQuestsChanged;
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.QuestsV2.QuestManager>>(this, ev => questManager = ev.instance);
        }

        public override bool IsValid(object args)
        {
            if (questManager != null && (!onlyWhenQuestsChanged || questManager.DidQuestsChanged()))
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
