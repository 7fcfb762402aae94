/*
 * View model behind the extended settings modal. Init, called by the modal on attach, stores the
 * modal, hides both input blockers and subscribes to the settings channel. RemoveListeners, called
 * on detach, undoes those subscriptions. Blocker events show or hide one of the two blockers,
 * close requests finish the modal, and clicks on a blocker are rebroadcast as events.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Tower.Menu
{
    public class ExtendedSettingsViewModel : LanmeLia
    {
        public GameObject inputBlockerWithLoading;
        public GameObject inputBlocker;

        private ExtendedSettingsModal settingsModal;

        public void Init(ExtendedSettingsModal menuModal)
        {
            settingsModal = menuModal;

            // Both blockers start hidden on every Init, whatever state a previous showing left
            // them in.
            inputBlocker.SetActive(false);
            inputBlockerWithLoading.SetActive(false);

            AttachListeners();
        }

        private void AttachListeners()
        {
            EventBus.Instance.AddListener<ExtendedSettingsChannel.SetSettingsInputBlocker>(this, AtSetInputBlocker);
            EventBus.Instance.AddListener<ExtendedSettingsChannel.CloseSettingsModal>(this, AtCloseMenuModal);
        }

        private void AtSetInputBlocker(ExtendedSettingsChannel.SetSettingsInputBlocker ev)
        {
            // Only one blocker changes per event. For example, (true, true) shows the loading
            // blocker and leaves the plain one as it was.
            if (ev.withLoadingAnimation)
            {
                inputBlockerWithLoading.SetActive(ev.blockerEnabled);
            }
            else
            {
                inputBlocker.SetActive(ev.blockerEnabled);
            }
        }

        private void AtCloseMenuModal(ExtendedSettingsChannel.CloseSettingsModal ev)
        {
            // Guards against a close request arriving before Init has stored the modal.
            if (settingsModal != null)
            {
                settingsModal.Finish();
            }
        }

        public void OnInputBlockerClicked()
        {
            EventBus.Instance.Publish(new ExtendedSettingsChannel.SettingsInputBlockerClicked());
        }

        public void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }        
    }
}
