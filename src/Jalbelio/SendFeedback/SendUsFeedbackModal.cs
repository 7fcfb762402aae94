using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.SendFeedback
{
    /// <summary>
    /// Content of the "send us feedback" modal: the send button sends the feedback and closes it;
    /// the close button and the back key close it.
    /// </summary>
    public class SendUsFeedbackModal : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            myModalView.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e) { }
        public void AtModalDetach(ModalChannel.AtModalDetach e) { }
        public void AtModalEnter(ModalChannel.AtModalEnter e) { }
        public void AtModalExit(ModalChannel.AtModalExit e) { }
        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }
        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }

        /// <summary>
        /// Called by the send button.
        /// </summary>
        public void Send()
        {
            EventBus.Instance.Publish(new SendUsFeedbackChannel.SendUsFeedbackSend());
            myModalView.Finish();
        }
    }
}
