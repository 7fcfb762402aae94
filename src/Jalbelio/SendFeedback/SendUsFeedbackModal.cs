using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.SendFeedback
{
    /// <summary>
    /// Content of the "send us feedback" modal: the close button and the back key close it.
    /// </summary>
    public class SendUsFeedbackModal : LanmeLia, IModalEventListener
    {
        private ModalViewModel modalViewModel;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            modalViewModel = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            modalViewModel.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e) { }
        public void AtModalDetach(ModalChannel.AtModalDetach e) { }
        public void AtModalEnter(ModalChannel.AtModalEnter e) { }
        public void AtModalExit(ModalChannel.AtModalExit e) { }
        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }
        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
    }
}
