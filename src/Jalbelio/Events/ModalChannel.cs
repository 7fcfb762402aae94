using Jalbelio.Modals;

namespace Jalbelio.Events
{
    /// <summary>
    /// Events of one modal, published on that modal's own bus (Modal.myBus); ModalInsertable
    /// hands them to every IModalEventListener of the modal's content.
    /// </summary>
    public class ModalChannel : GameEvent
    {
        public class AtModalAttach : ModalChannel
        {
            public ModalViewModel modalViewModel;

            public AtModalAttach(ModalViewModel modalViewModel)
            {
                this.modalViewModel = modalViewModel;
            }
        }

        public class AtModalShow : ModalChannel
        {
        }

        public class AtModalHide : ModalChannel
        {
        }

        public class AtModalEnter : ModalChannel
        {
        }

        public class AtModalExit : ModalChannel
        {
        }

        public class AtModalDetach : ModalChannel
        {
        }

        public class AtModalClickOverlay : ModalChannel
        {
        }

        /// <summary>
        /// The close button was tapped, or the back key pressed (isBackButton); the content
        /// decides whether the modal closes.
        /// </summary>
        public class AtModalTouchClose : ModalChannel
        {
            public bool isBackButton;

            public AtModalTouchClose(bool isBackButton)
            {
                this.isBackButton = isBackButton;
            }
        }

        public class AtModalInAnimationFinished : ModalChannel
        {
        }

        public class AtModalOutAnimationFinished : ModalChannel
        {
        }
    }
}
