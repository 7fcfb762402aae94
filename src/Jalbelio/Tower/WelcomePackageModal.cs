/*
 * Modal that sells the single welcome package. On attach, InitShop builds a ShopModel when the
 * UserManager arrives, asks for the package status and calls Load. Load fills the price and
 * quantity and wires the buy button. BuyProduct locks closing and publishes PurchaseStart.
 * AtPurchaseEnd then either starts the Magic animation and waits for CurrencyAnimationFinished, or
 * restores the UI. FinishModal reports the result, finishes the modal view and removes every
 * listener.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using DRADAFEN;
using AlraVex;

namespace Jalbelio.Tower
{
	/* ==================== ========================= ==================== */
	public class WelcomePackageModal : LanmeLia, IModalEventListener
	{
		/* ==================== ========================= ==================== */
		public Text          quantityText;
		public Text			 priceText;
		public GameObject    loader;
		public Button		 buyButton;
		public GameObject    animationHolder;

		/// <summary>
		/// Set only when a successful purchase starts the animation, so the animation-finished
		/// listener closes the modal only after this purchase.
		/// </summary>
		private bool		 animationsStarted;
		private bool		 packagesLoaded;
		/// <summary>
		/// Makes Load fill the UI only once.
		/// </summary>
		private bool		 loaded;
		/// <summary>
		/// Reported in ShopModalFinished.
		/// </summary>
		private bool 		 purchased;

		protected ShopModel 	 model;

		private CurrencyPackage		myPackage;

		private ModalViewModel 	modalViewModel;
		/// <summary>
		/// False while a purchase is pending, which blocks the close handler.
		/// </summary>
		private bool			canClose		= true;

		/* ==================== ========================= ==================== */
		private void OnDestroy()
		{
		    // Removes the listeners even if the modal is destroyed without finishing.
		    RemoveALlListeners();
		}

		/* ==================== ========================= ==================== */
		protected virtual void InitShop()
		{
            UserManager userManager = null;

		    EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) => {
                userManager = ev.instance;

                // model is built here. The later Load call and AtModalShow read it, so the
                // UserManager must be delivered before they run.
                model = new ShopModel(ShopType.welcomeShop, OfferType.none, userManager.UserPayingStatus, null, true);
            });

			EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currencies.Currency.Magic>>(this, (ev) => {
				if (animationsStarted)
				{
					purchased = true;
					FinishModal();
				}
			});

		    EventBus.Instance.Publish(
		        new IAPChannel.PackagesStatus(this, () => {
                // Once the package status answers, Load is retried with packagesLoaded set.
                packagesLoaded = true;

		            Load();
        }));

			Load();
		}

		/* ==================== ========================= ==================== */
		private void Load()
		{
			if (loaded)
				return;

			var products = model.GetPackages();

			// Until packages exist and the status has answered, only the loader shows.
			if (products == null || products.Count == 0 || !packagesLoaded)
			{
				quantityText.gameObject.SetActive(false);
				priceText.gameObject.SetActive(false);
				loader.SetActive(true);
				return;
			}

			// The welcome shop must offer exactly one package; any other count throws.
			if (products.Count != 1)
			{
				throw new UnityException("Number of packages does not match welcome shop!");
			}

			loaded = true;

			quantityText.gameObject.SetActive(true);
			priceText.gameObject.SetActive(true);
			loader.SetActive(false);

			myPackage = products[0];

			UpdateProductUI(myPackage);

			// Clears earlier button listeners first, so a click calls BuyProduct once.
			buyButton.onClick.RemoveAllListeners();
			buyButton.onClick.AddListener(BuyProduct);
		}

		/* ==================== ========================= ==================== */
		private void UpdateProductUI(CurrencyPackage package)
		{
			var product = package.GetFirstProduct();

			quantityText.text = product.GetQuantity() + " " + Currencies.Currency.GetCurrencyLabel(product.GetCurrencyName(), false);
			priceText.text = package.displayPrice;
		}

		/* ==================== ========================= ==================== */
		protected virtual void BuyProduct()
		{
			// modalViewModel must already be set by AtModalAttach.
			modalViewModel.HideCloseButton();
			canClose = false;
			// FinishModal removes this listener through RemoveAllListeners.
			EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
			buyButton.interactable = false;

			EventBus.Instance.Publish(new IAPChannel.PurchaseStart(myPackage));
		}

		/* ==================== ========================= ==================== */
		protected virtual void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
		{
			// notValid is handled like success.
			if (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid)
			{
				if (animationHolder != null)
				{
					animationsStarted = true;
					EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currencies.Currency.Magic>(
						animationHolder.transform.position
					));
				} else {
					purchased = true;
					FinishModal();
				}
			}
			else {
				// On any other result the button, close permission and close button are restored.
				buyButton.interactable = true;
				canClose = true;
				purchased = false;
				modalViewModel.ShowCloseButton();
			}
		}

        /* ==================== ========================= ==================== */
        public void AtModalAttach(Events.ModalChannel.AtModalAttach e)
        {
            // Set before InitShop, because BuyProduct and FinishModal use it.
            modalViewModel = e.modalViewModel;
            InitShop();
        }

        /* ==================== ========================= ==================== */
        public void AtModalShow(Events.ModalChannel.AtModalShow e)
		{
			EventBus.Instance.Publish(
				new ShopChannel.ShopModalOpened(model, transform.parent, !packagesLoaded || !model.HasPackages()));
		}

		/* ==================== ========================= ==================== */
		public void AtModalClickOverlay(Events.ModalChannel.AtModalClickOverlay e)
		{
		}

		/* ==================== ========================= ==================== */
		public void AtModalClickClose(Events.ModalChannel.AtModalTouchClose e)
		{
		    // Close requests are ignored while a purchase is pending.
		    if (canClose)
		        FinishModal();
		}

		/* ==================== ========================= ==================== */
		public void AtModalHide(Events.ModalChannel.AtModalHide e)
		{ }
        /* ==================== ========================= ==================== */

        public void AtModalDetach(Events.ModalChannel.AtModalDetach e)
        { }

        public void AtModalEnter(Events.ModalChannel.AtModalEnter e)
        { }

        public void AtModalExit(Events.ModalChannel.AtModalExit e)
        { }

        public void AtModalInAnimationFinished(Events.ModalChannel.AtModalInAnimationFinished e)
        { }

        public void AtModalOutAnimationFinished(Events.ModalChannel.AtModalOutAnimationFinished e)
        { }

        /* ==================== ========================= ==================== */
        private void FinishModal()
		{
			EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(model, purchased, !packagesLoaded || !model.HasPackages()));
			modalViewModel.Finish();

		    RemoveALlListeners();
		}

		/* ==================== ========================= ==================== */
        private void RemoveALlListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }		
	}
}
