using Jalbelio.Events;

namespace Jalbelio.Modals
{
    /// <summary>
    /// The root of a modal's content prefab; labels[0] names the slot it goes into.
    /// </summary>
    public class ModalInsertable : Insertable
    {
        public ModalOptions modalOptions;
        public ModalViewModel modalView;

        /// <summary>
        /// Binds the content to its modal: every IModalEventListener under the content, inactive
        /// ones and those added by a node's CustomModalSetup included, listens to the modal's bus.
        /// </summary>
        public void AttachModal(ModalViewModel modalViewModel)
        {
            modalView = modalViewModel;
            modalViewModel.modalContent = this;
            IEventBus bus = modalViewModel.GetModel().myBus;
            foreach (IModalEventListener listener in GetComponentsInChildren<IModalEventListener>(true))
            {
                bus.AddListener<ModalChannel.AtModalAttach>(listener, listener.AtModalAttach);
                bus.AddListener<ModalChannel.AtModalShow>(listener, listener.AtModalShow);
                bus.AddListener<ModalChannel.AtModalClickOverlay>(listener, listener.AtModalClickOverlay);
                bus.AddListener<ModalChannel.AtModalTouchClose>(listener, listener.AtModalClickClose);
                bus.AddListener<ModalChannel.AtModalHide>(listener, listener.AtModalHide);
                bus.AddListener<ModalChannel.AtModalDetach>(listener, listener.AtModalDetach);
                bus.AddListener<ModalChannel.AtModalEnter>(listener, listener.AtModalEnter);
                bus.AddListener<ModalChannel.AtModalExit>(listener, listener.AtModalExit);
                bus.AddListener<ModalChannel.AtModalInAnimationFinished>(listener, listener.AtModalInAnimationFinished);
                bus.AddListener<ModalChannel.AtModalOutAnimationFinished>(listener, listener.AtModalOutAnimationFinished);
            }
        }
    }
}
