/*
 * Extends the welcome package modal with a currency balance holder and a blocker overlay. InitShop
 * asks the slot system to attach the balance prefab, and its callback wires the BalanceHolder. The
 * blocker follows the balance info bubble, turns on when a purchase starts and turns off again
 * when the purchase fails.
 */
using UnityEngine;
using Jalbelio.Events;
using DRADAFEN;

namespace Jalbelio.Shops
{
	/* ==================== ========================= ==================== */
	public class WelcomePackageModalWithBalance : Tower.WelcomePackageModal
	{
		/* ==================== ========================= ==================== */
		public GameObject balanceBlocker;
        
		/* ==================== ========================= ==================== */
		protected override void InitShop ()
		{
			// The base sets up the model listener and the package load. The attach callback reads
			// model only when it runs.
			base.InitShop ();

            // The blocker turns on while the balance info bubble is open and off when it closes.
            EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);

			// publish event to slot manager to add balance holder
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
				"CurrencyBalance",
				"BalanceHolderPrefab",
				"slot_balance",
                (go) => {
                    // The ConversionText child is optional and is shown only when it exists.
                    var t = go.transform.Find("ConversionText");
                    if (t != null)
                        t.gameObject.SetActive(true);

                    var balanceHolder = go.GetComponent<BalanceHolder>();
                    if (balanceHolder != null)
                    {
                        balanceHolder.AddComponentsInHolders(gameObject, model, true, this);
                    }
                    else
                    {
                        // The attached prefab must carry a BalanceHolder component; otherwise this
                        // throws.
                        throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                    }
                },
				gameObject,
				false
			));
		}

		/* ==================== ========================= ==================== */
		private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
		{
			balanceBlocker.SetActive(e.bubbleOpened);
		}

		/* ==================== ========================= ==================== */
		public void OnShopBlockerClick()
		{
			EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
		}

		/* ==================== ========================= ==================== */
		protected override void BuyProduct()
		{
			// Shown before the base starts the purchase, so the balance area is covered during the
			// transaction.
			balanceBlocker.SetActive(true);
			base.BuyProduct();
		}

		/* ==================== ========================= ==================== */
		protected override void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
		{
			//deactivate balance blocker on unsuccessful purchase
			if (e.result != PurchaseResult.success && e.result != PurchaseResult.notValid)
				balanceBlocker.SetActive(false);

			// On success or notValid the blocker stays on while the base plays the animation or
			// finishes the modal.
			base.AtPurchaseEnd(e);
		}
	}
}
