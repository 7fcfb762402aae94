/*
 * Turns the Escape key into a close action for the current modal. Each frame, Update checks for
 * Escape being released and triggers a ThrottleCallback. A debug event triggers the same callback,
 * and both paths end in ExecuteBack. Listeners track the current modal, whether the
 * lost-connection popup is open, and whether the button may be used. Use stays off until the
 * splash loader finishes or an enable event arrives.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Modals;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class BackButtonManager : LanmeLia
    {
        private bool canUse;
        private bool lostConnectionModalOpen;
        private ModalInsertable currentModal;
        private ThrottleCallback throttleCallback;

        private void Start()
        {
            base.Start();
            // Key presses and debug presses share this callback, so they share its 0.5
            // throttleTime.
            this.throttleCallback = new ThrottleCallback(new System.Action(this.ExecuteBack),"BackButtonThrottle");
            this.throttleCallback.throttleTime = 0.5f;
            BackButtonMHModule mhModule = LanmeLia.GetMHModule<BackButtonMHModule>();
            // Without the module, or with it not enabled, the whole object is deactivated. Update
            // then never runs and no listeners are added.
            if (mhModule == null || !mhModule.enabled.AsBool)
                this.gameObject.SetActive(false);
            else
                this.AddListeners();
        }

        private void Update()
        {
            if (!this.BackButtonPressed())
                return;
            this.throttleCallback.Trigger();
        }

        private void OnDestroy()
        {
            if (this.eventBus == null)
                return;
            this.eventBus.RemoveAllListeners((object) this);
        }

        private void AddListeners()
        {

            this.eventBus.AddListener<SlotChannel.CurrentModalChanged>((object)this, (EventBus.EventDelegate<SlotChannel.CurrentModalChanged>)(e =>
            {
                // A null modalVM leaves the previous modal in place instead of clearing it.
                if (!((Object)e.modalVM != (Object)null))
                    return;
                // The modal's content must have a first child carrying ModalInsertable. That
                // component is what ExecuteBack closes.
                this.currentModal = e.modalVM.myContentGO.transform.GetChild(0).gameObject.GetComponent<ModalInsertable>();
            }));
            this.eventBus.AddListener<PersistentConnectionChannel.LostConnectionModalAction>((object)this, new EventBus.EventDelegate<PersistentConnectionChannel.LostConnectionModalAction>(this.AtLostConnectionModalAction));
            this.eventBus.AddListener<QuitScreenChannel.EnableBackButton>((object)this, new EventBus.EventDelegate<QuitScreenChannel.EnableBackButton>(this.AtEnableBackButton));
            this.eventBus.AddListener<QuitScreenChannel.DisableBackButton>((object)this, new EventBus.EventDelegate<QuitScreenChannel.DisableBackButton>(this.AtDisableBackButton));
            this.eventBus.AddListener<ApplicationChannel.DebugBackButtonPressed>((object)this, new EventBus.EventDelegate<ApplicationChannel.DebugBackButtonPressed>(this.AtDebugBackButtonPressed));
            // Finishing the splash loader enables the button even without an EnableBackButton
            // event.
            this.eventBus.AddListener<SplashScreenLoaderChannel.SplashScreenLoaderFinished>((object)this, (EventBus.EventDelegate<SplashScreenLoaderChannel.SplashScreenLoaderFinished>)(e => this.canUse = true));
        }

        private bool BackButtonPressed()
        {
            if (!Input.GetKeyUp(KeyCode.Escape))
                return false;
            return true;
        }

        private void ExecuteBack()
        {
            if (!this.canUse)
                return;
            // The missing-modal check comes first, so with no current modal a press is only
            // logged, even if the lost-connection popup is open.
            if ((Object)this.currentModal == (Object)null)
                this.Log("Back button pressed but no current modal");
            else if (this.lostConnectionModalOpen)
                this.eventBus.Publish<PersistentConnectionChannel.NativeBackButtonPressedAction>(new PersistentConnectionChannel.NativeBackButtonPressedAction());
            else
            {
                // When no lost-connection popup is open, a click sound plays.
                // AtModalTouchClose(true) is then published on the modal's own bus, not the global
                // one.
                this.Log("Back button pressed. Sending close event to " + ((Object)this.currentModal.modalView.gameObject).name);
                this.eventBus.Publish<SoundChannel.ButtonClickSoundEvent>(new SoundChannel.ButtonClickSoundEvent());
                this.currentModal.modalView.GetModel().myBus.Publish<ModalChannel.AtModalTouchClose>(new ModalChannel.AtModalTouchClose(true));
            }
        }

        private void AtEnableBackButton(QuitScreenChannel.EnableBackButton e)
        {
            this.canUse = true;
        }

        private void AtDisableBackButton(QuitScreenChannel.DisableBackButton e)
        {
            this.canUse = false;
        }

        private void AtDebugBackButtonPressed(ApplicationChannel.DebugBackButtonPressed e)
        {
            this.throttleCallback.Trigger();
        }

        private void AtLostConnectionModalAction(PersistentConnectionChannel.LostConnectionModalAction e)
        {
            this.lostConnectionModalOpen = e.popupOpened;
        }
    }
}
