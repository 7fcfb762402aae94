/*
 * Base for shop pack view models. Init wires the buy button and the clickable area to the
 * subclass's BuyProduct, subscribes to purchase and rewarded-ad events, then runs the subclass's
 * MySpecialInit. Those events drive a shared click lock: any purchase start or ad watch locks
 * every subscribed pack, and purchase end clears it. The clickLock setter turns the lock and the
 * pack quantity into button interactability.
 */
namespace AlraVex
{
    using Jalbelio.AdsFree;
    using Jalbelio.Base;
    using Jalbelio.Events;

    using DRADAFEN;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public abstract class BasePackageVM : LanmeLia
    {
        // VARIABLES ------------------------------------------------------------

        protected CurrencyPackage package;
        /// <summary>
        /// Reason text for the current lock, where empty means unlocked; write it through clickLock
        /// so the buttons follow.
        /// </summary>
        protected string _clickLock = string.Empty;

        /// <summary>
        /// Created lazily by subclasses on the first buy click, and set back to null on pooled
        /// release.
        /// </summary>
        protected ThrottleCallback callback;

        public Text quantity;
        public Button clickableArea;
        public Button buyButton;

        protected GameObject packSeperator;

        /// <summary>
        /// Item count of the pack; zero keeps both buttons non-interactable whatever the lock says.
        /// </summary>
        protected int packageQunatity;

        protected bool initialized = false;

        // METHODS --------------------------------------------------------------

        protected abstract void MySpecialInit();

        protected abstract void BuyProduct();

        protected string clickLock
        {
            set
            {
                _clickLock = value;
                Button clickArea = this.clickableArea;
                // Example: an empty lock with quantity 5 makes both buttons interactable, while a
                // "PurchaseStart …" lock or a quantity of 0 disables them.
                bool buyIsInteractable = _clickLock.Length == 0 && packageQunatity > 0;
                clickArea.interactable = buyIsInteractable;
                buyButton.interactable = buyIsInteractable;
            }

            get
            {
                return _clickLock;
            }
        }

        protected void Init()
        {
            // Guarded so the listeners are added only once; pooled release resets initialized, so
            // a reused object wires itself up again.
            if (initialized)
            {
                return;
            }

            initialized = true;
            if (buyButton == null)
            {
                buyButton = transform.Find("Button").GetComponent<Button>();
            }

            if (clickableArea == null)
            {
                clickableArea = transform.Find("ClickableArea").GetComponent<Button>();
            }

            // Unlike the buttons, the separator has no inspector fallback and is looked up by name
            // on every init.
            packSeperator = transform.Find("PackSeparator").gameObject;

            clickableArea.onClick.AddListener(BuyProduct);
            buyButton.onClick.AddListener(BuyProduct);

            EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
            EventBus.Instance.AddListener<RewardedAdChannel.WatchStart>(this, AtWatchStart);
            EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);

            // Runs last, so subclasses can rely on the buttons and the separator already being
            // found.
            MySpecialInit();
        }

        protected void AtWatchStart(RewardedAdChannel.WatchStart ev)
        {
            this.clickLock = "AdsFreeStartWatch ";
        }

        protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
        {
            this.clickLock = "PurchaseStart " + e.package.ToString();
        }

        protected virtual void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
        {
            this.clickLock = string.Empty;
        }

        public CurrencyPackage GetModel()
        {
            return this.package;
        }

        public void HideSeparatorLine(bool isLastPack)
        {
            // Calls Init so the separator reference exists even if this runs before a pack is
            // attached.
            Init();
            if(packSeperator != null)
            {
                packSeperator.SetActive(!isLastPack);
            }

        }

        public void SetCustomSeparatorImage ( Texture image )
        {
            packSeperator.GetComponent<RawImage>().texture = image;
        }
    }
}
