/*
 * Popup form of the session retry flow, which drives its own IN and OUT animations instead of
 * using a modal view model. StartInAnimation shows the popup once and publishes the action with
 * true. Finish publishes false, kills the retry sequence and plays the OUT animation, and
 * modalVisible guards both methods against repeats. The retry sequence matches the modal's, but
 * here a server update during a pending join always finishes the popup, even after publishing an
 * identity switch.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.UniqueActiveSession
{
    public class UniqueActiveSessionPopup : LanmeLia
    {
        public Button retryButton;

        public GameObject textContainer;
        public GameObject loaderContainer;
        /// <summary>
        /// Active from the start of the IN animation until the OUT animation finishes.
        /// </summary>
        public GameObject inputBlocker;

        public float minLoaderDuration = 0.25f;
        public float retryTimeout = 3.0f;

        private Sequence retrySequence;

        private bool requestedToJoinRoom;
        private bool localDeviceFlagGotReset;
        /// <summary>
        /// While this is false, Finish returns at once, so results that arrive while the popup is
        /// hidden do nothing.
        /// </summary>
        private bool modalVisible;

        private UniqueActiveSessionManager activeSessionManager;

        /// <summary>
        /// Listeners are added only here, so results can reach Finish only after Init has been
        /// called.
        /// </summary>
        public void Init()
        {
            retryButton.interactable = false;
            inputBlocker.SetActive(false);
            AddListeners();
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

            EventBus.Instance.AddListener(this, (CilEventChannel.DocumentUpdate e) =>
            {
                if (e.updateFromServer && requestedToJoinRoom)
                {
                    // Publishing first lets the IdentitySwitchFinished handler call Finish. The
                    // following Finish call then returns early through the modalVisible check.
                    if (localDeviceFlagGotReset)
                    {
                        localDeviceFlagGotReset = false;
                        EventBus.Instance.Publish(new CilEventChannel.IdentitySwitchFinished(false, false));
                    }

                    Finish();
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
        /// Disables the button through the loader and starts the timed sequence: the uniqueness
        /// check runs at minLoaderDuration, and the UI is restored after a further retryTimeout.
        /// </summary>
        public void Retry()
        {
            ShowLoader();
            RetryWithDelay();
        }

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
                        localDeviceFlagGotReset = false;
                        EventBus.Instance.Publish(new CilEventChannel.IdentitySwitchFinished(false, false));
                    }
                }
                else
                {
                    requestedToJoinRoom = true;
                    localDeviceFlagGotReset = false;
                    EventBus.Instance.Publish(new PersistentConnectionChannel.JoinRoom());
                }
            });
            retrySequence.AppendInterval(retryTimeout);
            retrySequence.AppendCallback(() =>
            {
                requestedToJoinRoom = false;
                localDeviceFlagGotReset = false;
                HideLoader();
            });
            retrySequence.Play();
        }

        private void ShowLoader()
        {
            textContainer.SetActive(false);
            loaderContainer.SetActive(true);
            retryButton.interactable = false;
        }

        private void HideLoader()
        {
            textContainer.SetActive(true);
            loaderContainer.SetActive(false);
            retryButton.interactable = true;
        }

        /// <summary>
        /// The retry button becomes usable only once the IN animation finishes.
        /// </summary>
        public void InAnimationFinished()
        {
            HideLoader();
        }

        public void OutAnimationFinished()
        {
            inputBlocker.SetActive(false);
        }

        public void StartInAnimation()
        {
            if (modalVisible)
            {
                return;
            }

            EventBus.Instance.Publish(new UniqueActiveSessionChannel.UniqueActiveSessionModalAction(true));

            modalVisible = true;

            inputBlocker.SetActive(true);

            // Both tween groups are killed first so that an unfinished OUT animation does not run
            // alongside the IN one.
            AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "IN");
            AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "OUT");

            AnimationHelper.StartAllAnimationsInChildren(gameObject, "IN");
        }

        private void Finish()
        {
            if (!modalVisible)
            {
                return;
            }

            EventBus.Instance.Publish(new UniqueActiveSessionChannel.UniqueActiveSessionModalAction(false));

            retrySequence.Kill();
            retrySequence = null;
            // Clearing this stops later server updates from counting as a join result.
            requestedToJoinRoom = false;

            StartOutAnimation();

            // Cleared after the OUT animation starts. StartInAnimation checks this flag, so the
            // popup can be shown again afterwards.
            modalVisible = false;
        }

        private void StartOutAnimation()
        {
            AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "IN");
            AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "OUT");

            AnimationHelper.StartAllAnimationsInChildren(gameObject, "OUT");
        }
    }
}
