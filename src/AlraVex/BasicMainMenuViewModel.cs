/*
 * Drives the main menu's play button inside a modal. When the modal attaches, it keeps the modal's
 * view model and builds a throttled play action. That action announces that a tournament is
 * starting from the main menu and then closes the modal. The other modal callbacks do nothing.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Modals;
using UnityEngine;
namespace AlraVex {
    public class BasicMainMenuViewModel : LanmeLia, IModalEventListener {
        protected ModalViewModel myModalView;

        protected ThrottleCallback playCallback;
       

        public void AtModalAttach(AtModalAttach e) {
            myModalView = e.modalViewModel;
            playCallback = new ThrottleCallback(() =>
            {
                EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu));
                Finish();
            }, "BasicMainMenuPlay");

            playCallback.throttleTime = 0.5f;
        }

        public void AtModalShow(AtModalShow e) {
        }

        public void AtModalClickOverlay(AtModalClickOverlay e) {
        }

        public void AtModalClickClose(AtModalTouchClose e) {
        }

        public void AtModalHide(AtModalHide e) {
        }

        public void AtModalDetach(AtModalDetach e) {
        }

        public void AtModalEnter(AtModalEnter e) {
        }

        public void AtModalExit(AtModalExit e) {
        }

        public void AtModalInAnimationFinished(AtModalInAnimationFinished e) {
        }

        public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) {
        }

        /// <summary>
        /// AtModalAttach must have run first, because playCallback is only created there.
        /// </summary>
        public void PlayButtonClicked() {
            playCallback.Trigger();

        }
        private void Finish()
        {
            // Listeners are removed before the modal view finishes, so this object gets no further
            // bus events while it closes.
            EventBus.Instance.RemoveAllListeners(this);
            myModalView.Finish();

        }
    }
}
