/*
 * Drives a paged first-time tutorial shown inside a modal. It wires a HorizontalScrollSnap's page
 * callbacks to per-screen slide and animation hooks and to event-bus notifications. AtModalAttach
 * must run first: it stores the modal, collects the children of the Screens transform in order,
 * reads whether the tutorial was opened from a game, and builds the play and back callbacks. On
 * each page change, AtScreenChanged closes and resets the screen remembered in previousScreen,
 * then restarts and opens the new one. The close button steps back or ends the tutorial, and
 * Finish closes the current slide, publishes a finish event or registers completion storage, and
 * finishes the modal.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using AlraVex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace AlraVex
{
    public class FTUEViewModel : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;
        private List<GameObject> ftueScreens;
        /// <summary>
        /// The last screen whose animations were restarted. It is only set for screens carrying
        /// FTUEScreenAnimation, so the slide closing in AtScreenChanged and Finish reaches only
        /// such screens.
        /// </summary>
        private GameObject previousScreen;
        private bool isOpenedFromGame;
        ThrottleCallback AtPlayBtnTouchedThrottle;

        protected int currentScreen;
        protected HorizontalScrollSnap scrollSnap;
        ThrottleCallback backButtonThrottle;
        /// <summary>
        /// Protected, so a subclass decides it. Its default of false makes the last screen step
        /// back like any other screen.
        /// </summary>
        protected bool backAtLastScreenClosesModal;
        public bool markFtueCompletedAtFinish;

        public FTUEViewModel()
        {
        }

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;

            scrollSnap = GetComponent<HorizontalScrollSnap>();
            if (scrollSnap != null)
            {
                // The snap view reports both the start and the end of each page change back to
                // this object.
                scrollSnap.screenChangedCallback = AtScreenChanged;
                scrollSnap.screenChangeStartedCallback = AtScreenChangeStarted;
            }
            

            var screenTransform = transform.Find("Screens");
            if(screenTransform != null)
            {
                // Screen indices follow child order, so index N from the snap view is the Nth
                // child of Screens. The list stays null when there is no such child.
                ftueScreens = new List<GameObject>();
                for (int i = 0; i < screenTransform.childCount; ++i)
                {
                    ftueScreens.Add(screenTransform.GetChild(i).gameObject);
                }
            }

            // The modal's node is cast to FTUENode. The flag it returns decides close-button
            // visibility, the finish events and the close behaviour.
            isOpenedFromGame = ((FTUENode)myModalView.node).WasOpenedFromGame();
            
            // The play button finishes the modal directly rather than through Finish, so this path
            // closes no slide and never registers completion. When opened from a game, it also
            // publishes FtueOverGameFinished.
            AtPlayBtnTouchedThrottle = new ThrottleCallback(() => {
                myModalView.Finish();
                if (isOpenedFromGame)
                {
                    EventBus.Instance.Publish(new FTUENavigationChannel.FtueOverGameFinished());
                }
            }, "AtPlayBtnTouchedThrottle");

            backButtonThrottle = new ThrottleCallback(() => {
                if (scrollSnap != null)
                {
                    scrollSnap.PreviousScreen();
                }
            }, "FTUEBackButtonThrottle");
        }

        public void AtPlayBtnTouched()
        {
            AtPlayBtnTouchedThrottle.Trigger();
        }

        void AtScreenChanged(int currentScreen)
        {
            // The parameter shadows the field, so this. is needed to keep the index that
            // AtModalClickClose reads.
            this.currentScreen = currentScreen;

            EventBus.Instance.Publish(new NavigationChannelTournament.FTUETracking(currentScreen, isOpenedFromGame));

            // Example: going from screen 1 to screen 2, where both are animated, closes and resets
            // screen 1, then restarts screen 2 and remembers it as previousScreen.
            if (previousScreen != null && previousScreen.GetComponent<FTUESlide>() != null)
            {
                FTUESlide previousSlide = previousScreen.GetComponent<FTUESlide>();
                previousSlide.SlideClosed();
            }

            if (previousScreen != null && previousScreen.GetComponent<FTUEScreenAnimation>() != null)
            {
                previousScreen.GetComponent<FTUEScreenAnimation>().ResetAllAnimations();
                previousScreen = null;
            }

            // The bounds check skips the hooks for an index past the collected screens.
            if (currentScreen < ftueScreens.Count && ftueScreens[currentScreen].GetComponent<FTUEScreenAnimation>() != null)
            {
                ftueScreens[currentScreen].GetComponent<FTUEScreenAnimation>().RestartAllAnimations();
                previousScreen = ftueScreens[currentScreen];
            }

            if (currentScreen < ftueScreens.Count && ftueScreens[currentScreen].GetComponent<FTUESlide>() != null)
            {
                FTUESlide currentSlide = ftueScreens[currentScreen].GetComponent<FTUESlide>();
                currentSlide.SlideOpen();
            }

        }

        void AtScreenChangeStarted(int fromScreen, int toScreen)
        {
            EventBus.Instance.Publish(new FTUENavigationChannel.FTUEPageChangeStarted(fromScreen, toScreen));
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            if (isOpenedFromGame)
            {
                myModalView.ShowCloseButton();
                EventBus.Instance.Publish(new FTUENavigationChannel.FtueOverGameOpened());
            }
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            // When opened from a game, the close button always ends the tutorial, whatever the
            // screen.
            if (isOpenedFromGame)
            {
                Finish();
                return;
            }

            if (currentScreen == 0)
            {
                return;
            }

            // With four screens, index 3 is the last. There, close either finishes or steps back
            // depending on backAtLastScreenClosesModal, while indices 1 and 2 always step back.
            if (currentScreen == ftueScreens.Count - 1 )
            {
                if (backAtLastScreenClosesModal)
                {
                    Finish();
                }
                else
                {
                    backButtonThrottle.Trigger();
                }
            }
            else
            {
                backButtonThrottle.Trigger();
            }
        }

        protected void Finish()
        {
            // Leaving from an animated screen with a slide closes that slide, just as a page
            // change would.
            if (previousScreen != null && previousScreen.GetComponent<FTUESlide>() != null)
            {
                FTUESlide previousSlide = previousScreen.GetComponent<FTUESlide>();
                previousSlide.SlideClosed();
            }

            if (isOpenedFromGame)
            {
                EventBus.Instance.Publish(new FTUENavigationChannel.FtueOverGameFinished());
            }
            else if (markFtueCompletedAtFinish)
            {
                // Completion is not written here. Instead, a listener is registered that calls
                // SetFinished(true, "main") on the storage carried by a later
                // ProviderRequestAsync<IFtueStorage> event. AtModalDetach removes every listener
                // owned by this object, this one included.
                EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, e => e.instance.SetFinished(true, "main"));
            }

            myModalView.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e) {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}
    }
}
