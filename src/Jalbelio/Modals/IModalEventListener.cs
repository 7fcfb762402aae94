/*
 * One callback per ModalChannel event. ModalInsertable.AttachModal subscribes every implementing
 * component under a modal's content to that modal's bus.
 */
using Jalbelio.Events;

namespace Jalbelio.Modals
{
    /// <summary>
    /// A component of a modal's content that receives the modal's events.
    /// </summary>
    public interface IModalEventListener
    {
        void AtModalAttach(ModalChannel.AtModalAttach e);

        void AtModalShow(ModalChannel.AtModalShow e);

        void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e);

        /// <summary>
        /// Receives ModalChannel.AtModalTouchClose; AttachModal registers it under that event type.
        /// </summary>
        void AtModalClickClose(ModalChannel.AtModalTouchClose e);

        void AtModalHide(ModalChannel.AtModalHide e);

        void AtModalDetach(ModalChannel.AtModalDetach e);

        void AtModalEnter(ModalChannel.AtModalEnter e);

        void AtModalExit(ModalChannel.AtModalExit e);

        void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e);

        void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e);
    }
}
