/*
 * Drives the quests step of the tournament win screen through the modal's event calls. On attach
 * it picks up the quest manager from the sticky provider channel and, if quests changed, asks the
 * slot system to attach the quests panel, keeping the panel's view model in questViewModel. The
 * show, close and in-animation calls all branch on that field: with no panel the modal finishes at
 * once, with one it stays open until Close releases it.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.QuestsV2;
using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Modal listener of the tournament win screen. When the quests changed (the won tournament
    /// advanced them) it shows the quests panel in "slot_quests_v2_prefab" and closes when the
    /// panel is closed; otherwise it closes as soon as it is shown.
    /// </summary>
    public class TournamentWinTransitionModalWithQuests : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;
        private QuestManager questManager;
        private QuestsV2ViewModel questViewModel;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
            // The check below sees a manager only if this callback has run by then; otherwise
            // questManager stays null and no panel is attached.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, ev => questManager = ev.instance);

            if (questManager != null && questManager.DidQuestsChanged())
            {
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("QuestsV2", "MainPrefab", "slot_quests_v2_prefab",
                    (go) =>
                    {
                        questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();
                        questViewModel.Init(true, true);
                        // Close runs when the panel's own close button is pressed, as well as on
                        // the modal's touch-close.
                        questViewModel.onCloseButtonClicked += Close;
                    }, gameObject, false));
            }
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            // Null here also when the attach callback has not run before show, and then the modal
            // finishes without the panel.
            if (questViewModel == null)
            {
                myModalView.Finish();
                return;
            }

            EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            if (questViewModel != null)
            {
                questViewModel.InAnimationFinished();
            }
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            Close();
        }

        private void Close()
        {
            if (questViewModel != null)
            {
                EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
                questViewModel.Release();
                // Clearing the field makes later calls do nothing, so the closed event, the
                // release and Finish happen once.
                questViewModel = null;
                myModalView.Finish();
            }
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Drops the provider listener added on attach.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalHide(ModalChannel.AtModalHide e) { }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            myModalView.node.AfterEnterAnimationFinished();
        }

        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
    }
}
