/*
 * Controls the extended settings modal through the modal system's lifecycle callbacks. On attach
 * it stores the modal view model, subscribes to identity-switch results and hands itself to the
 * settings view model so that view model can close the modal. On detach it unsubscribes both. The
 * modal closes through Finish when the close button is touched, when the view model receives a
 * close request, or when an identity switch ends without the local identity selected.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.Tower.Menu
{
    public class ExtendedSettingsModal : LanmeLia, IModalEventListener
    {
        public ExtendedSettingsViewModel settingsViewModel;
        ModalViewModel viewModel;

        void AddListeners()
        {
            EventBus.Instance.AddListener<CilEventChannel.IdentitySwitchFinished>(this, AtIdentitySwitchFinished);
        }

        void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        #region Actions
        /// <summary>
        /// Depends on viewModel, which is set only in AtModalAttach.
        /// </summary>
        public void Finish()
        {
            viewModel.Finish();
        }
        #endregion

        #region Listenner
        private void AtIdentitySwitchFinished(CilEventChannel.IdentitySwitchFinished e)
        {
            // A switch that ends on the local identity keeps the modal open.
            if (!e.localIdentitySelected)
            {
                Finish();
            }
        }
        #endregion

        #region IModalEventListener
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            viewModel = e.modalViewModel;

            AddListeners();

            settingsViewModel.Init(this);
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // settingsViewModel is a public reference that may be unassigned, so it is checked
            // before unsubscribing.
            if (settingsViewModel != null)
            {
                settingsViewModel.RemoveListeners();
            }

            RemoveListeners();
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
        #endregion
    }
}
