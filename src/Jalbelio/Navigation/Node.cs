using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.TelvoZo;
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.Navigation
{
    /// <summary>
    /// One screen of the flow: the Manager asks IsValid right before Attach, and calls Deattach
    /// when the screen closes. A node is created once per screen name and reused across opens.
    /// Nodes with a modal attach it with AttachModalWithCallback; NodeTransitionsViewModel then
    /// shows it and runs the enter and exit hand-shakes through the hooks below.
    /// </summary>
    public abstract class Node : BelriLin
    {
        protected IEventBus eventBus = EventBus.Instance;

        public MHScreen screen;
        public bool hasModal = true;
        public bool ignoreEnterTransition;
        public bool ignoreExitTransition;
        public bool destroyModalImmediatelyAtDetach;
        public Modal modal;
        public ModalViewModel modalView;

        private string slotName;
        private bool shown;
        private bool entered;
        private bool exitAnnounced;
        private UnityAction enterCallback;
        private UnityAction exitCallback;

        public abstract bool IsValid(object args);

        public abstract void Attach(MHScreen screen, object args);

        public abstract void Deattach(MHScreen screen, object args);

        public abstract string GetFeatureSlug();

        public virtual void Resume(object args)
        {
        }

        public virtual NodeResources GetResourcePaths()
        {
            return null;
        }

        protected virtual void CustomModalSetup(GameObject contentInstance)
        {
        }

        protected FeatureSkinElementSlugs GetResourceSlug(string resourceSlug, string skinSlug = null)
        {
            return new FeatureSkinElementSlugs(GetFeatureSlug(), resourceSlug, skinSlug);
        }

        /// <summary>
        /// Loads the content prefab and has SlotManager wrap it in a modal on the screen's layer,
        /// in the slot named by the content's first label. Synchronous: modal, modalView and
        /// CustomModalSetup are done when this returns.
        /// </summary>
        protected void AttachModalWithCallback(FeatureSkinElementSlugs slug, MHScreen screen)
        {
            GameObject prefab = ResourceLoader.LoadPrefab(slug);
            if (prefab == null)
            {
                throw new UnityException("Cannot load modal prefab " + slug);
            }

            ModalInsertable insertable = prefab.GetComponent<ModalInsertable>();
            this.screen = screen;
            slotName = insertable.labels[0];
            shown = false;
            entered = false;
            exitAnnounced = false;
            eventBus.Publish(new SlotChannel.AttachModal(insertable, slotName, screen, this, (m, v) =>
            {
                modal = m;
                modalView = v;
                m.myBus.AddListener<ModalChannel.AtModalExit>(this, e => exitAnnounced = true);
            }, CustomModalSetup));
        }

        /// <summary>
        /// Makes the modal visible. AtModalShow goes out once the modal has entered, so a plain
        /// enter gives Attach, Show, InAnimationFinished, and an enter through a transition gives
        /// Attach, Enter, Show, InAnimationFinished (a modal hidden again before it enters does not
        /// start its work). After a HideModal, Show goes out again.
        /// </summary>
        public void ShowModal()
        {
            if (modalView == null)
            {
                return;
            }

            modalView.gameObject.SetActive(true);
            if (entered)
            {
                PublishShow();
            }
        }

        private void PublishShow()
        {
            if (!shown)
            {
                shown = true;
                modal.myBus.Publish(new ModalChannel.AtModalShow());
            }
        }

        public void HideModal()
        {
            if (modalView == null)
            {
                return;
            }

            modalView.gameObject.SetActive(false);
            if (shown)
            {
                shown = false;
                modal.myBus.Publish(new ModalChannel.AtModalHide());
            }
        }

        public bool isVisible()
        {
            return modalView != null && modalView.gameObject.activeSelf;
        }

        /// <summary>
        /// Lets the modal play its enter animation: AtModalEnter goes out, and done runs once the
        /// content calls AfterEnterAnimationFinished (from AtModalEnter, or when its own enter
        /// animation ends, as GameStartModal does). A node with no modal finishes at once.
        /// </summary>
        public void SetStartEnterAnimationAllowed(UnityAction done)
        {
            enterCallback = done;
            if (modal != null && !entered)
            {
                modal.myBus.Publish(new ModalChannel.AtModalEnter());
                return;
            }
            AfterEnterAnimationFinished();
        }

        /// <summary>
        /// Ends the enter: a modal not entered yet gets AtModalShow if it is visible, then
        /// AtModalInAnimationFinished.
        /// </summary>
        public void AfterEnterAnimationFinished()
        {
            if (modal != null && !entered)
            {
                Modal entering = modal;
                entered = true;
                if (isVisible())
                {
                    PublishShow();
                }
                entering.myBus.Publish(new ModalChannel.AtModalInAnimationFinished());
            }

            UnityAction callback = enterCallback;
            enterCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Lets the modal play its exit animation (ModalViewModel.Finish already announced it
        /// when the modal closed itself); done runs once the modal is detached.
        /// </summary>
        public void SetStartExitAnimationAllowed(UnityAction done)
        {
            exitCallback = done;
            if (modal != null && !exitAnnounced)
            {
                modal.myBus.Publish(new ModalChannel.AtModalExit());
            }
            AfterExitAnimationFinished();
        }

        /// <summary>
        /// Detaches the modal from its slot. Safe to call more than once.
        /// </summary>
        public void AfterExitAnimationFinished()
        {
            if (modal != null)
            {
                Modal closing = modal;
                modal = null;
                modalView = null;
                shown = false;
                closing.myBus.Publish(new ModalChannel.AtModalOutAnimationFinished());
                closing.myBus.Publish(new ModalChannel.AtModalDetach());
                eventBus.Publish(new SlotChannel.DetachModal(slotName, screen, destroyModalImmediatelyAtDetach));
            }

            UnityAction callback = exitCallback;
            exitCallback = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
