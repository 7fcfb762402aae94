/*
 * Ties the modal's lifecycle to the quests panel under it. On attach it finds the child
 * QuestsV2ViewModel, shows its close button, allows claiming, and routes its close event to Close.
 * Show publishes QuestModalOpened, and the end of the in-animation marks the quests seen.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Modal listener of the quests modal (QuestsV2Node): the quests panel inside it can claim
    /// rewards and closes the modal with its close button or the back key.
    /// </summary>
    public class QuestsV2ViewModal : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;
        private QuestsV2ViewModel viewModel;
        private bool closed;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
            // Passing true also finds an inactive panel. If there is no panel at all, Init throws.
            viewModel = GetComponentInChildren<QuestsV2ViewModel>(true);
            viewModel.Init(true, true);
            viewModel.onCloseButtonClicked += Close;
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            viewModel.InAnimationFinished();
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            Close();
        }

        private void Close()
        {
            // The close button and the back key can both fire, so this guard publishes
            // QuestModalClosed and calls Finish once.
            if (closed)
            {
                return;
            }
            closed = true;
            EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
            myModalView.Finish();
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Release drops the panel's bus listeners and its close handler before this object's
            // own listeners go.
            viewModel.Release();
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalHide(ModalChannel.AtModalHide e) { }

        public void AtModalEnter(ModalChannel.AtModalEnter e) { }

        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
    }
}
