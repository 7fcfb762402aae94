/*
 * Publishes a navigation stack reset shortly after the modal it listens to is shown; every other
 * modal callback does nothing. The reset runs in a coroutine started from AtModalShow, so this
 * component must be active for it to run.
 */
using System.Collections;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;
using static Jalbelio.Events.ModalChannel;

namespace AlraVex
{

    /// <summary>
    /// Helper class to relalign to the bottom jammed screne after going through ppractice game flow.
    /// </summary>
    public class AfterPracticeDummyViewModel : LanmeLia, IModalEventListener
    {
        #region JALBELIO_MODAL_LISTENER

        public void AtModalAttach(AtModalAttach e) { }

        public void AtModalShow(AtModalShow e)
        {
            // 2 frame delay
            StartCoroutine(ResetWithDelay());
        }

        public void AtModalClickOverlay(AtModalClickOverlay e) { }

        public void AtModalClickClose(AtModalTouchClose e) { }

        public void AtModalHide(AtModalHide e) { }

        public void AtModalDetach(AtModalDetach e) { }

        public void AtModalEnter(AtModalEnter e) { }

        public void AtModalExit(AtModalExit e) { }

        public void AtModalInAnimationFinished(AtModalInAnimationFinished e) { }

        public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e) { }



        #endregion
        /// <summary>
        /// Each yield of a plain value resumes on the next frame, so the reset is published two
        /// frames after the show callback rather than during it.
        /// </summary>
        IEnumerator ResetWithDelay()
        {
            yield return true;
            yield return true;

            EventBus.Instance.Publish(new NavigationChannel.ResetStack());
        }

    }
}
