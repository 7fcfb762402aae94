/*
 * Runs a settings modal whose buttons close it and whose follow-up action runs only after the
 * modal is detached. Each button sets its own flag and calls FinishModal through a
 * ThrottleCallback with a 0.5 throttle time. canClose lets only the first close take effect. On
 * detach, CheckDummyButtonClicks reads the flags in priority order. Feedback opens the
 * send-feedback screen after a short delay, play forwards a synthetic click to the main menu play
 * button, and extras forwards one to the ExtrasButton after the same delay. The modal's close
 * control sets no flag, so no follow-up runs.
 */
namespace Jalbelio.CHA1
{
    using Jalbelio.Modals;
    using Jalbelio.Base;
    using Jalbelio.Events;
    using Jalbelio.Navigation;
    using Jalbelio.Tower;
    using static Jalbelio.Tower.SinglePlayerNavigationChannel;
    using AlraVex;
    using UnityEngine;
    using UnityEngine.UI;
    using DG.Tweening;

    public class SettingsMenuViewModel : LanmeLia, IModalEventListener
    {
        /// <summary>
        /// The three buttons are assigned in the inspector. Start adds a listener to each, so an
        /// unassigned one throws there.
        /// </summary>
        public Button sendFeedbackButton = null;
        public Button dummyPlayButton = null;
        public Button dummyExtrasButton = null;

        private ModalViewModel myModalView;
        private bool playButtonClicked = false;
        private bool extrasButtonClicked = false;
        private bool sendFeedbackClicked = false;
        /// <summary>
        /// Stays false until every listener is in place. The first FinishModal sets it back to
        /// false, which blocks later clicks and a second Finish.
        /// </summary>
        private bool canClose = false;
        void Start()
        {
            SetupDummyButtons();
        }

        private void SetupDummyButtons()
        {
            var dummyPlayPuttonClick = new ThrottleCallback(() => { playButtonClicked = true; FinishModal(); }, "SettingsMenu_DummyPlay");
            dummyPlayPuttonClick.throttleTime = 0.5f;
            // Checking canClose here stops clicks from reaching the throttle once the modal has
            // started closing.
            dummyPlayButton.onClick.AddListener(() =>
            {
                if (canClose)
                {
                    dummyPlayPuttonClick.Trigger();
                }
            });

            var dummyExtrasButtonClick = new ThrottleCallback(() => { extrasButtonClicked = true; FinishModal(); }, "SettingsMenu_DummyExtras");
            dummyExtrasButtonClick.throttleTime = 0.5f;
            dummyExtrasButton.onClick.AddListener(() =>
            {
                if (canClose)
                {
                    dummyExtrasButtonClick.Trigger();
                }
            });

            var sendFeedbackButtonClick = new ThrottleCallback(() => { sendFeedbackClicked = true; FinishModal(); }, "SettingsMenu_SendFeedback");
            sendFeedbackButtonClick.throttleTime = 0.5f;
            sendFeedbackButton.onClick.AddListener(() =>
            {
                if (canClose)
                {
                    sendFeedbackButtonClick.Trigger();
                }
            });

            canClose = true;
        }

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            // FinishModal calls Finish on this view, so a close before attach would hit a null
            // view.
            myModalView = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        { 
            
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            FinishModal();
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Follow-up actions wait until detach rather than running inside the click handler.
            CheckDummyButtonClicks();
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

        protected void FinishModal()
        {
            if (!canClose)
                return;

            canClose = false;

            myModalView.Finish();
            EventBus.Instance.RemoveAllListeners(this);
        }

        private void CheckDummyButtonClicks()
        {
            // Feedback wins over play and extras and returns before the main menu lookup.
            if (sendFeedbackClicked)
            {
                var thankYouSem = DOTween.Sequence();
                // Opening the feedback screen is deferred by a 0.05 interval on a DOTween sequence
                // rather than done at once.
                const float delay = 0.05f;
                thankYouSem.AppendInterval(delay);
                thankYouSem.AppendCallback(() =>
                {
                    Jalbelio.Events.EventBus.Instance.Publish(
                        new Jalbelio.Navigation.NavigationChannel.Open(new SendUsFeedbackScreen()));
                });
                thankYouSem.Play();
                return;
            }
            // Finds the main menu under the GameObject of the nearest parent that implements
            // IManagerStarter. If no such parent exists, this line throws.
            Transform tfrm = this.gameObject.GetComponentInParent<IManagerStarter>().GetGameObject().transform;
            MainMenuViewModel mainMenu = tfrm.GetComponentInChildren<MainMenuViewModel>();

            if (playButtonClicked)
            {
                if (mainMenu != null && mainMenu.playButton != null)
                {
                    // Simulates a pointer click with new PointerEventData for the current
                    // EventSystem rather than calling the menu's logic directly.
                    mainMenu.playButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                }
            }
            else if (extrasButtonClicked)
            {
                if (mainMenu != null && mainMenu.extrasButton != null)
                {
                    Sequence seq = DOTween.Sequence();
                    float delay = 0.05f;

                    seq.AppendInterval(delay);
                    seq.AppendCallback(() => 
                        {
                            var eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                            // The ExtrasButton component is looked up when the callback runs,
                            // after the 0.05 delay.
                            mainMenu.extrasButton.GetComponent<ExtrasButton>().OnPointerClick(eventData);
                        }
                    );
                    seq.Play();
                }
            }
        }
    }
}
