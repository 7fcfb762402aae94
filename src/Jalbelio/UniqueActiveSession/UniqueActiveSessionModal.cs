/*
 * Modal that retries a room join until the session manager reports a unique user or a server
 * update arrives, and then closes itself. A retry runs a DOTween sequence that announces the join,
 * waits, and then either finishes or requests a join; after the timeout it restores the retry UI.
 * Server document updates and identity-switch events can also lead to Finish, which closes the
 * view model only once. Listeners are added on attach and all removed on detach; a kick recorded
 * after Finish reopens the session screen as a popup.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.UniqueActiveSession
{
    public class UniqueActiveSessionModal : LanmeLia, IModalEventListener
    {
        public Button retryButton;
        
        public GameObject textContainer;
        public GameObject loaderContainer;

        /// <summary>
        /// Seconds the loader stays up before the uniqueness check, and seconds after that before
        /// the retry UI returns if nothing has finished the modal.
        /// </summary>
        public float minLoaderDuration = 0.25f;
        public float retryTimeout = 3.0f;

        private ModalViewModel myViewModel;
        private Sequence retrySequence;

        /// <summary>
        /// Set only after a JoinRoom request, so server document updates count as a join result
        /// only while a retry is pending.
        /// </summary>
        private bool requestedToJoinRoom;
        /// <summary>
        /// Set when the device flags were reset with changed data. When it is set, a successful
        /// result publishes IdentitySwitchFinished instead of finishing directly.
        /// </summary>
        private bool localDeviceFlagGotReset;

        private UniqueActiveSessionManager activeSessionManager;

        /// <summary>
        /// Guards Finish so the view model is finished and the false action is published only once.
        /// </summary>
        private bool finished;
        /// <summary>
        /// Set by a KickedFromRoom listener that is added only in Finish, and checked on detach.
        /// </summary>
        private bool kickedWhileTransitioning;

        private bool overlayInteractable = true;

        public void Retry()
        {
            retryButton.interactable = false;
            ShowLoader();
            RetryWithDelay();
        }

        /// <summary>
        /// With the defaults, BeforeJoinRoom is published at 0 s, the uniqueness check runs at 0.25
        /// s, and the loader is hidden at 3.25 s unless Finish has killed the sequence first.
        /// </summary>
        private void RetryWithDelay()
        {
            retrySequence = DOTween.Sequence();
            retrySequence.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new PersistentConnectionChannel.BeforeJoinRoom());
            });
            retrySequence.AppendInterval(minLoaderDuration);
            retrySequence.AppendCallback(() =>
            {
                if (activeSessionManager.IsUniqueUser())
                {
                    if (!localDeviceFlagGotReset)
                    {
                        Finish();
                    }
                    else
                    {
                        // Clears the flag before publishing, so one reset raises one identity
                        // switch.
                        localDeviceFlagGotReset = false;
                        EventBus.Instance.Publish(new CilEventChannel.IdentitySwitchFinished(false, false));
                    }
                }
                else
                {
                    // Clears the flag before joining, so only a reset reported after this request
                    // changes how the result is handled.
                    requestedToJoinRoom = true;
                    localDeviceFlagGotReset = false;
                    EventBus.Instance.Publish(new PersistentConnectionChannel.JoinRoom());
                }
            });
            retrySequence.AppendInterval(retryTimeout);
            retrySequence.AppendCallback(() =>
            {
                // Timeout: the pending join is abandoned, so a later server update no longer
                // finishes the modal.
                requestedToJoinRoom = false;
                localDeviceFlagGotReset = false;
                HideLoader();
            });
            retrySequence.Play();
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener(this, (StickyChannel.ProviderRequestAsync<UniqueActiveSessionManager> e) =>
            {
                activeSessionManager = e.instance;
            });

            EventBus.Instance.AddListener(this, (CilEventChannel.FinishedResettingDeviceFlags e) =>
            {
                if (e.dataChanged)
                {
                    localDeviceFlagGotReset = true;
                }
            });

            // Only server-originated updates that arrive while a join is pending count as a
            // result.
            EventBus.Instance.AddListener(this, (CilEventChannel.DocumentUpdate e) =>
            {
                if (e.updateFromServer && requestedToJoinRoom)
                {
                    if (!localDeviceFlagGotReset)
                    {
                        Finish();
                    }
                    else
                    {
                        localDeviceFlagGotReset = false;
                        EventBus.Instance.Publish(new CilEventChannel.IdentitySwitchFinished(false, false));
                    }
                }
            });

            EventBus.Instance.AddListener(this, (CilEventChannel.IdentitySwitchFinished e) =>
            {
                if (!e.localIdentitySelected)
                {
                    Finish();
                }
            });
        }

        /// <summary>
        /// Kills the retry sequence so its timeout step cannot bring back the retry UI. It then
        /// closes the modal and publishes false, matching the true published on attach.
        /// </summary>
        private void Finish()
        {
            if (finished)
            {
                return;
            }

            finished = true;

            retrySequence.Kill();
            retrySequence = null;

            myViewModel.Finish();

            EventBus.Instance.Publish(new UniqueActiveSessionChannel.UniqueActiveSessionModalAction(false));

            // Listening starts only now, so kicks that arrive before Finish are not recorded.
            EventBus.Instance.AddListener(this, (PersistentConnectionChannel.KickedFromRoom e) =>
            {
                kickedWhileTransitioning = true;
            });
        }

        private void ShowLoader()
        {
            textContainer.SetActive(false);
            loaderContainer.SetActive(true);
            retryButton.interactable = false;
            // Overlay taps are ignored while loading, so they cannot start a second retry
            // sequence.
            overlayInteractable = false;
        }

        private void HideLoader()
        {
            textContainer.SetActive(true);
            loaderContainer.SetActive(false);
            retryButton.interactable = true;
            overlayInteractable = true;
        }

        /// <summary>
        /// The retry button stays disabled until the in-animation finishes.
        /// </summary>
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myViewModel = e.modalViewModel;

            retryButton.interactable = false;
            kickedWhileTransitioning = false;

            AddListeners();

            EventBus.Instance.Publish(new UniqueActiveSessionChannel.UniqueActiveSessionModalAction(true));
        }

        public void AtModalShow(ModalChannel.AtModalShow e) { }

        /// <summary>
        /// Tapping the overlay acts as a retry when the loader is not showing.
        /// </summary>
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
            if (!overlayInteractable)
            {
                return;
            }

            Retry();
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e) { }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
            retrySequence.Kill();
            retrySequence = null;

            retryButton.interactable = false;
        }

        /// <summary>
        /// If a kick was recorded after Finish, the session screen opens as a popup 0.1 s later.
        /// This modal's listeners are removed in the meantime.
        /// </summary>
        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            retrySequence.Kill();
            retrySequence = null;

            if (kickedWhileTransitioning)
            {
                Sequence kickedSequence = DOTween.Sequence();
                kickedSequence.AppendInterval(0.1f);
                kickedSequence.AppendCallback(() =>
                {
                    EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.UniqueActiveSessionScreen(Manager.ScreenType.Popup)));
                });
                kickedSequence.Play();
            }

            EventBus.Instance.RemoveAllListeners(this);
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) { }

        public void AtModalExit(ModalChannel.AtModalExit e) { }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            retryButton.interactable = true;
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) { }
    }
}
