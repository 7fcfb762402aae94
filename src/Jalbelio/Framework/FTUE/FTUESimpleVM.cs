/*
 * Runs a paged FTUE modal built on a HorizontalScrollSnap. On attach it hooks the scroll-snap
 * callbacks and collects the children of "Screens" in order, so a screen index maps to a child.
 * Each finished screen change publishes tracking, closes and rewinds the previously active screen,
 * then restarts animations and opens the slide on the new one. Closing calls Finish, which closes
 * the current slide, listens for the storage provider to set step 1 of "main", and finishes the
 * modal.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Modals;
using Jalbelio.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalbelio;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.UI;
using UnityEngine.UI.Extensions;
using AlraVex;

namespace Jalbelio.Framework.FTUE
{
    public class FTUESimpleVM : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;
        
        /// <summary>
        /// Index most recently reported by the scroll snap's changed callback.
        /// </summary>
        protected int currentScreen;
        protected HorizontalScrollSnap scrollSnap;

        /// <summary>
        /// Stays null when there is no "Screens" child; list positions follow child order.
        /// </summary>
        List<GameObject> ftueScreens = null;
        /// <summary>
        /// Screen whose animations were last restarted; it is set only when that screen has an
        /// FTUEScreenAnimation.
        /// </summary>
        GameObject previousScreen = null;

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
            scrollSnap = GetComponent<HorizontalScrollSnap>();
            if (scrollSnap != null)
            {
                scrollSnap.screenChangedCallback = AtScreenChanged;
                scrollSnap.screenChangeStartedCallback = AtScreenChangeStarted;
            }
            Transform screensParent = transform.Find("Screens");

            if (screensParent != null)
            {
                ftueScreens = new List<GameObject>();

                for (int i = 0; i < screensParent.childCount; i++)
                {
                    ftueScreens.Add(screensParent.GetChild(i).gameObject);
                }
            }
        }

        void AtScreenChanged(int currentScreen) {
            this.currentScreen = currentScreen;
            EventBus.Instance.Publish(new NavigationChannelTournament.FTUETracking(currentScreen, true));

            // previousScreen is set only for screens with FTUEScreenAnimation, so only those
            // screens get a closing slide event here.
            if (previousScreen != null && previousScreen.GetComponent<FTUESlide>() != null)
            {
                FTUESlide ftueSlide = previousScreen.GetComponent<FTUESlide>();
                ftueSlide.SlideClosed();
            }

            if (previousScreen != null && previousScreen.GetComponent<FTUEScreenAnimation>() != null)
            {
                previousScreen.GetComponent<FTUEScreenAnimation>().ResetAllAnimations();
                // Cleared so the same screen is not rewound twice if it does not get replaced
                // below.
                previousScreen = null;
            }

            // Bounds check on the index: with 3 screens, index 3 skips the restart.
            if (currentScreen < ftueScreens.Count && ftueScreens[currentScreen].GetComponent<FTUEScreenAnimation>() != null)
            {
                ftueScreens[currentScreen].GetComponent<FTUEScreenAnimation>().RestartAllAnimations();
                previousScreen = ftueScreens[currentScreen];
            }

            if(currentScreen < ftueScreens.Count && ftueScreens[currentScreen].GetComponent<FTUESlide>() != null)
            {
                FTUESlide ftueSlide = ftueScreens[currentScreen].GetComponent<FTUESlide>();
                ftueSlide.SlideOpen();
            }
        }

        /// <summary>
        /// Raised when a swipe begins, before AtScreenChanged reports the settled screen.
        /// </summary>
        private void AtScreenChangeStarted(int fromScreen, int toScreen)
        {
            EventBus.Instance.Publish(new FTUENavigationChannel.FTUEPageChangeStarted(fromScreen, toScreen));
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) { }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            Finish();
        }

        protected void Finish() {

            if (previousScreen != null && previousScreen.GetComponent<FTUESlide>() != null)
            {
                FTUESlide ftueSlide = previousScreen.GetComponent<FTUESlide>();
                ftueSlide.SlideClosed();
            }

            // Step 1 of "main" is written when the storage provider hands over its instance, not
            // during this call.
            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (ev) => {
                ev.instance.SetStepFor(1, "main", false);
            });
            // The modal finishes at once, without waiting for the storage write.
            myModalView.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e) { }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Also removes the storage listener registered in Finish.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) { }

        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {

        }
    }
}
