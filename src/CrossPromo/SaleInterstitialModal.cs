/*
 * Drives a sale interstitial. On show, the buy button stays in a loading state until the user's
 * paying status yields a sale ShopModel and the package status callback fires. Then the quantity
 * and price placeholders are filled in. BuyPackage starts one purchase of the first sale package
 * through a throttled callback, and AtPurchaseEnd either closes the modal or re-enables buying.
 * Closing can chain into the after-main-sale interstitial when nothing was bought.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using AlraVex;
using DRADAFEN;

namespace CrossPromo
{
	public class SaleInterstitialModal : XPromoInterstitialModal, IModalEventListener
	{
		ShopModel model;
		
		UserManager userManager;
		
		GameObject buyButton;
		CurrencyPackage salePackage;

		private ThrottleCallback callback;
        private bool pointerDownCalled = false;
		private bool stillLoading = false;
		private bool hasBought = false;
		
		public SaleInterstitialModal() : base()
		{
		}
		
		/// <summary>
		/// The class lists IModalEventListener again, so interface calls reach these new methods
		/// instead of the base ones. Each of them calls its base version first.
		/// </summary>
		public new void AtModalShow(AtModalShow e)
		{
			base.AtModalShow(e);
			
			EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
			
			ControlLoadingAnimOnBuyButton(true);
			  
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, 
				                                                                 (StickyChannel.ProviderRequestAsync<UserManager> ev) => 
                                                                                    {
                                                                                         userManager = ev.instance;
						
						                 // Create the shop model.
						                 model = new ShopModel(ShopType.sale, OfferType.sale, userManager.UserPayingStatus);

						                 // With no sale packages, salePackage stays null, so
						                 // UpdateTextComponents changes nothing and BuyPackage
						                 // returns at once.
						                 if ( model.GetNumberOfPackages() > 0 )
						                 {
                                             salePackage = model.GetPackages()[0];
                                         }
						
						                 // Init api.
						                 EventBus.Instance.Publish<IAPChannel.PackagesStatus>(new IAPChannel.PackagesStatus(
                                                                                                                    this,
                                                                                                                    delegate()
                                                                                                                    {
                                                                                                                        // Runs once package status is known. Hiding the
                                                                                                                        // spinner also clears stillLoading, so BuyPackage
                                                                                                                        // can proceed.
                                                                                                                        ControlLoadingAnimOnBuyButton(false);
                                                                                                                        UpdateTextComponents();
					                
                                                                                                                        EventBus.Instance.Publish(new XPromoChannel.XPromoSaleOpened(model));
                                                                                                                    }));
					                });
    	}
		
		private void ControlLoadingAnimOnBuyButton(bool show)
		{	
			// The buy button is looked up once and then cached. It is the first child
			// SaleClickHandler whose zone is a BUTTON zone.
			if (buyButton == null)
			{
				SaleClickHandler[] handlers = GetComponentsInChildren<SaleClickHandler>();
				
				foreach (SaleClickHandler handler in handlers)
				{
					if (handler.zone != null && handler.zone.type == MHBannerVersionZone.Type.BUTTON)
					{
						buyButton = handler.gameObject;
						break;
					}
				}
			}
			
			if (buyButton != null)
			{
				// The button needs a child named Loading. The label is hidden while the spinner
				// shows, and shown while it is hidden.
				buyButton.transform.Find("Loading").gameObject.SetActive(show);
				buyButton.GetComponentInChildren<Text>().enabled = !show;
			}

			stillLoading = show;
		}
		
		private void UpdateTextComponents()
		{
			if (salePackage != null)
			{
				// Tokens are wrapped in double hashes. For a package of 500 priced 4.99, "Get
				// ##package_quantity## for ##package_price##" becomes "Get 500 for 4.99". Texts
				// without tokens are written back unchanged.
				Dictionary<string, string> placeHolders = new Dictionary<string, string>()
				{
					{"package_quantity" , salePackage.GetProduct<MagicProduct>().GetQuantity().ToString()},
					{"package_price" , salePackage.displayPrice}
				};
				
				Text[] texts = GetComponentsInChildren<Text>();
				
				foreach (Text text in texts)
				{
					string replace = text.text;
					
					foreach (string key in placeHolders.Keys)
					{
						replace = replace.Replace("##"+key+"##", placeHolders[key]);
					}
					
					text.text = replace;
				}
			}
		}
		
		public new void AtModalClickClose(AtModalTouchClose e)
		{
			base.AtModalClickClose(e);
			
			EventBus.Instance.RemoveAllListeners(this);

            // Indexes the first banner and the first version, so both must exist. The follow-up
            // interstitial appears only for a mobile sale that is not a miss-out version and was
            // not bought.
            if(banners[0].type == RalraLio.Type.MOBILE_SALE && !versions[0].isMissOut && !hasBought && MHCrossPromo.GetInstance().HasAnyValidInterstitials(RalraLio.PlacementZone.INTERSTITIAL_AFTER_MAIN_SALE_CLOSED))
			{
				MHCrossPromo.GetInstance().ShowAnyInterstitialType(RalraLio.PlacementZone.INTERSTITIAL_AFTER_MAIN_SALE_CLOSED);
			}
		}
		
		public void BuyPackage()
		{
			if(salePackage == null || hasBought)
				return;
			
			pointerDownCalled = true;
			
			// While loading, the tap is recorded in pointerDownCalled but not acted on.
			if (stillLoading)
				return;

            // The throttled callback is built once, on the first tap after loading, with a
            // throttle time of 1.
            if (pointerDownCalled && callback == null)
            {
                {
                    callback = new ThrottleCallback(() =>
                        {
							// Marking the purchase before publishing makes later taps return at
							// the top guard until AtPurchaseEnd resets hasBought.
							hasBought = true;
                            EventBus.Instance.Publish(new IAPChannel.PurchaseStart(salePackage));
                        }, 
                        "BuyPackage"
					);
					callback.throttleTime = 1f;
                }
            }

			if(callback != null)
            {
                callback.Trigger();
                pointerDownCalled = false;
            }
		}

        protected void AtPurchaseEnd( IAPChannel.PurchaseEnd e )
        {
            // Success or notValid for a store package closes the modal. If this modal started the
            // purchase, hasBought is still true, so the close skips the after-sale interstitial.
            if ( e.package.IsStorePackage() && (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid) )
            {
				AtModalClickClose(null);
			}
            else
            {
                // Any other result clears hasBought, so the user can tap buy again.
                hasBought = false;
            }
		}
	}
}
