/*
 * A modal listener that puts the balance holder prefab into the modal's slot_balance_game slot
 * when the modal is attached and fills it with the currency balance prefabs. It removes the holder
 * while a shop or gift modal is open, restores it when that modal finishes or its gift is claimed,
 * and drops its listeners on detach.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;

namespace Jalbelio.Currencies
{
    public class BalanceHolderAttacher : LanmeLia, IModalEventListener
    {
        /// <summary>
        /// Set in the attach callback and cleared on removal, so removal publishes a detach only
        /// when a holder is tracked.
        /// </summary>
        private GameObject currentBalanceHolder;

        /// <summary>
        /// Listeners and holder are set up only on attach, so shop and gift events are handled only
        /// while the modal is attached.
        /// </summary>
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            AddListeners();
            AddCurrencyBalanceHolder();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {

        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        /// <summary>
        /// Drops the shop and gift listeners; the holder itself stays in its slot.
        /// </summary>
        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            eventBus.RemoveAllListeners(this);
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

        private void AddCurrencyBalanceHolder()
        {
            // The holder goes into this modal's own slot, and the callback passes this modal's
            // GameObject as the parent that BalanceHolder searches for the currency slots.
            eventBus.Publish(new SlotChannel.AttachPrefab(
                "CurrencyBalance",
                "BalanceHolderPrefab",
                "slot_balance_game",
                go =>
                {
                    currentBalanceHolder = go;
                    // If the conversion text object is instantiated in the BalanceHolder, mark it active
                    Transform conversionTransofrm = go.transform.Find("ConversionText");
                    if (conversionTransofrm != null)
                    {
                        conversionTransofrm.gameObject.SetActive(true);
                    }

                    BalanceHolder balanceHolderScript = go.GetComponent<BalanceHolder>();
                    if (balanceHolderScript != null)
                    {
                        // No shop model is passed and info buttons are turned on for the currency
                        // icons.
                        balanceHolderScript.AddComponentsInHolders(this.gameObject, null, true);
                    }
                    else
                    {
                        // Fails loudly because a holder without this script would show no
                        // balances.
                        throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                    }
                }, gameObject, false)
            );
        }

        /// <summary>
        /// A repeated shop or gift open does nothing once the holder is gone, since the reference
        /// was cleared.
        /// </summary>
        private void RemoveCurrencyBalanceHolder()
        {
            if (currentBalanceHolder != null)
            {
                eventBus.Publish(new SlotChannel.DetachPrefab(
                        "slot_balance_game",
                        gameObject
                    )
                );
                currentBalanceHolder = null;
            }
        }

        private void AddListeners()
        {
            eventBus.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
            eventBus.AddListener<ShopChannel.ShopModalFinished>(this, AtShopClosed);

            eventBus.AddListener<ShopChannel.GiftModalOpened>(this, AtGiftModalOpened);
            eventBus.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftModalFinished);
        }

        private void AtShopOpened(ShopChannel.ShopModalOpened e)
        {
            RemoveCurrencyBalanceHolder();
        }

        private void AtShopClosed(ShopChannel.ShopModalFinished e)
        {
            AddCurrencyBalanceHolder();
        }

        private void AtGiftModalOpened(ShopChannel.GiftModalOpened e)
        {
            RemoveCurrencyBalanceHolder();
        }

        private void AtGiftModalFinished(ShopChannel.GiftModalClaimed e)
        {
            AddCurrencyBalanceHolder();
        }
    }
}
