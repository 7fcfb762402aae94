/*
 * Popup that explains one inventory item. It holds a page per item type, shows only the page whose
 * GetItemType matches the item it receives, sets the title and asks that page to build its text.
 * Both the close button and the OK button finish the modal. No other lifecycle event does
 * anything.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupModal : LanmeLia, IModalEventListener {

        /// <summary>
        /// Every page is either shown or hidden by SetInventoryItem. If no page matches, all of
        /// them stay hidden and the title is left unchanged.
        /// </summary>
        public BasementInventoryPopupPage[] pages;

        /// <summary>
        /// Set on attach. Both close paths call Finish on it.
        /// </summary>
        private ModalViewModel modalViewModel;

        public Text modalTitle;

        #region IModalEventListener
        public void AtModalAttach(ModalChannel.AtModalAttach e) {
            modalViewModel = e.modalViewModel;
        }

        public void AtModalShow(ModalChannel.AtModalShow e) {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
            modalViewModel.Finish();
        }

        public void AtModalHide(ModalChannel.AtModalHide e) {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e) {
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e) {
        }

        public void AtModalExit(ModalChannel.AtModalExit e) {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
        }
        #endregion

        /// <summary>
        /// The title is only set when a page matches. UpdateUI runs after SetActive, so the page is
        /// active while it fills its text.
        /// </summary>
        public void SetInventoryItem(BasementInventoryModal.InventoryItemDetails item) {

            foreach (BasementInventoryPopupPage page in pages) {
                if (page.GetItemType() == item.itemType) {
                    modalTitle.text = BasementLocalizations.GetInventoryItemTitle(item.itemType);
                    page.gameObject.SetActive(true);
                    page.UpdateUI();
                } else {
                    page.gameObject.SetActive(false);
                }
            }
        }

        public void OnOKButtonClick() {
            // Same result as the close button.
            modalViewModel.Finish();
        }
    }
}
