/*
 * Drives a gift pop-up from the modal lifecycle. On attach it stores the view model, fills the
 * title, description and reward text, attaches a package animation prefab and announces the
 * opening; once the in-animation ends it starts that animation. Claiming, which is also what the
 * close button does, publishes a claim event and then either finishes the modal at once or sends a
 * currency pack animation from animationHolder and waits for the matching animation-finished event
 * before finishing. Reward currency and quantity come from the app update gift module unless a
 * subclass overrides them. After the out-animation every listener this object registered is
 * removed.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Modals;

using Currency = Jalbelio.Currencies.Currency;
using CurrencyName = Jalbelio.Currencies.CurrencyName;

namespace Jalbelio.Shops.Gift
{
    public class GiftModal : Jalbelio.Base.LanmeLia, IModalEventListener
    {
        public enum GiftType
        {
            Update,
            Welcome
        }
        
        public GiftType giftType;

        public Text titleRibbon;
        public string titleRibbonTextKey;

        public Text descriptionText;
        public string descriptionTextKey;
        public Text quantityText;
        public GameObject animationHolder;

        /// <summary>
        /// Set in AtModalAttach; every Finish call assumes attach has already happened.
        /// </summary>
        protected ModalViewModel modalViewModel;

        /// <summary>
        /// Makes claiming one-shot, so repeated close clicks publish only one claim event.
        /// </summary>
        protected bool buttonPressed = false;

        protected GameObject giftAnimationContainer;
        /// <summary>
        /// Set only when a pack animation was started, so animation-finished events from elsewhere
        /// do not close this modal.
        /// </summary>
        protected bool animationsStarted = false;
        /// <summary>
        /// Stops AttachListeners from registering the two animation handlers twice if AfterAttach
        /// runs again.
        /// </summary>
        protected bool attachedListeners = false;

        public bool hasAnimatedPackage = true;
        public bool magicButtonVisibleAfterGame = true;

        void Start()
        {
            base.Start();
        }

        protected virtual CurrencyName GetRewardCurrencyName()
        {
            var module = GetMHModule<AppUpdateGiftManagerMHModule>();
            return module.GetCurrencyName();
        }

        protected virtual int GetRewardQuantity()
        {
            var module = GetMHModule<AppUpdateGiftManagerMHModule>();
            return module.currency_quantity.AsInt;
        }

        protected virtual void Init()
        {
            titleRibbon.text = Language.Get(titleRibbonTextKey);
            descriptionText.text = Language.Get(descriptionTextKey);
            // For example, a quantity of 2 gives "2 " followed by the currency label.
            quantityText.text = GetRewardQuantity() + " " + Currency.GetCurrencyLabel(GetRewardCurrencyName());

            if (hasAnimatedPackage)
            {
                string feature = "ShopModals";
                string getElement;

                // Both gift types share the same animation element; any other value returns before
                // the prefab is attached, which leaves giftAnimationContainer null so AfterShow
                // starts nothing.
                switch (giftType)
                {
                    case GiftType.Update:
                    case GiftType.Welcome:
                        getElement = "WelcomeGiftAnimation";
                        break;
                    default:
                        return;
                }

                // The slot system calls back with the created object, which AfterShow later
                // animates; until that callback runs the container stays null.
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab(
                    feature,
                    getElement,
                    "package_animation_slot",
                    delegate (GameObject go) {
                        giftAnimationContainer = go;
                    },
                    gameObject,
                    false
                ));
            }
        }

        public virtual void CollectFreeCurrency()
        {
            if (buttonPressed)
            {
                return;
            }

            buttonPressed = true;
            EventBus.Instance.Publish<ShopChannel.GiftModalClaimed>(new ShopChannel.GiftModalClaimed(giftType, GetRewardCurrencyName(), GetRewardQuantity()));

            // With no animation target or no balance holder to fly currency to, the modal finishes
            // right after the claim.
            if (animationHolder == null || !HasBalanceHolder())
            {
                modalViewModel.Finish();
                return;
            }

            animationsStarted = true;

            // Currencies other than Magic and Diamonds start no animation, so the pop-up closes
            // at once.
            switch (GetRewardCurrencyName())
            {
                case CurrencyName.Magic:
                    // Only Magic and Diamonds have finished handlers registered in
                    // AttachListeners, matching these two publishes.
                    EventBus.Instance.Publish<ShopChannel.CurrencyPackReceived<Currency.Magic>>(new ShopChannel.CurrencyPackReceived<Currency.Magic>(animationHolder.transform.position));
                    break;
                case CurrencyName.Diamonds:
                    EventBus.Instance.Publish<ShopChannel.CurrencyPackReceived<Currency.Diamonds>>(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(animationHolder.transform.position));
                    break;
                default:
                    modalViewModel.Finish();
                    break;
            }
        }

        protected virtual void AfterAttach()
        {
            // Order: content first, then the animation handlers, then the GiftModalOpened event
            // carrying the gift type.
            Init();
            AttachListeners();
            EventBus.Instance.Publish<ShopChannel.GiftModalOpened>(new ShopChannel.GiftModalOpened(giftType));
        }

        protected void AttachListeners()
        {
            if (!attachedListeners)
            {
                EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, delegate (ShopChannel.CurrencyAnimationFinished<Currency.Magic> ev) {
                    if (animationsStarted)
                    {
                        modalViewModel.Finish();
                    }
                });

                EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>>(this, delegate (ShopChannel.CurrencyAnimationFinished<Currency.Diamonds> ev) 
                {
                    if (animationsStarted)
                    {
                        modalViewModel.Finish();
                    }
                });

                attachedListeners = true;
            }
        }

        protected virtual void AfterShow()
        {
            if (giftAnimationContainer != null)
            {
                // Triggers "START" on every animation under the attached package prefab.
                AnimationHelper.StartAllAnimationsInChildren(giftAnimationContainer, "START");
            }
        }

        protected virtual bool HasBalanceHolder()
        {
            // No running game instance counts as no balance holder; before a game starts the
            // inspector flag decides, and once a game has started the answer is true.
            if (GameKlondikeBase.Instance == null)
            {
                return false;
            }

            if (!GameKlondikeBase.Instance.gameStarted)
            {
                return magicButtonVisibleAfterGame;
            }

            return true;
        }

        #region IModalEventListener implementation

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            modalViewModel = e.modalViewModel;
            AfterAttach();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
            
        }

        /// <summary>
        /// Closing the modal claims the gift rather than dismissing it, so closing cannot skip the
        /// claim.
        /// </summary>
        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            this.CollectFreeCurrency();
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
            
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {

        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            AfterShow();
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
            // Drops all EventBus listeners registered with this object as owner, including the
            // animation handlers and any a subclass added.
            EventBus.Instance.RemoveAllListeners(this);
        }
        #endregion
    }
}
