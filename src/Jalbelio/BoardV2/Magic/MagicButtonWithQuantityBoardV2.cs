/*
 * Keeps a text label in step with the player's magic currency and locks the magic and shop inputs
 * while shop or convert modals are open. AddListeners first asks the currency store for the
 * current amount, then subscribes to quantity changes, visual-only updates, forced values, gift
 * claims and modal open or finish events. Each modal open locks both input components through the
 * board's input blocker; the matching finish unlocks them. A shop request to use magic goes
 * through AtTouch, and board listeners are removed when the game is about to stop.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalbelio.BoardV2.Magic
{
	[RequireComponent(typeof(Button))]
	public class MagicButtonWithQuantityBoardV2 : MagicButtonBaseBoardV2
	{
		/// <summary>
		/// Chooses LockItem when true and DisableItem when false while a modal is open;
		/// UnlockButton is used to release either.
		/// </summary>
		public bool disableVisuallyInShop = true;

		public Text magicQuantityText;

		public UnityEvent onMagicQuantityUpdated;

		public UnityEvent onMagicQuantityAnimationFinished;

		/// <summary>
		/// Written by SetMagicQuantityText whenever the label changes.
		/// </summary>
		private int lastMagicValue;

		protected override void AddListeners()
		{
			// The reply comes through a callback, so the label shows the stored amount rather than
			// the text assigned in the editor.
			EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency(delegate(int magic, int timestamp)
			{
				SetMagicQuantityText(magic);
			})));
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);
			EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>>(this, AtMagicVisualQuantityUpdate);
			EventBus.Instance.AddListener<CurrenciesChannel.SetAvailableCurrencyByName>(this, AtMagicForcedToValue);
			EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtCurrencyAnimationFinished);
			EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopModalOpened);
			EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
			EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, AtConvertDuringRoundOpened);
			EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(this, AtConvertDuringRoundClosed);
			EventBus.Instance.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftClaimed);
			// Runs the same path as a button touch, including its throttle-free input-blocker
			// check.
			EventBus.Instance.AddListener<ShopChannel.UseCurrencyInShop<Currency.Magic>>(this, delegate
			{
				AtTouch();
			});
			EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
		}

		/// <summary>
		/// The label changes only when the update asks for a visual change. onMagicQuantityUpdated
		/// fires only for a positive shop gain, whether or not the label changed.
		/// </summary>
		protected virtual void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> ev)
		{
			if (ev.ShouldUpdateVisually())
			{
				SetMagicQuantityText(ev.newValue);
			}
			if (ev.GetDifference() > 0 && ev.source == CurrencyUpdateSource.Shop && this.onMagicQuantityUpdated != null)
			{
				this.onMagicQuantityUpdated.Invoke();
			}
		}

		protected void AtMagicVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic> updateEv)
		{
			SetMagicQuantityText(updateEv.newValue);
		}

		protected void AtMagicForcedToValue(CurrenciesChannel.SetAvailableCurrencyByName ev)
		{
			// This event is not typed per currency, so values for other currencies are ignored.
			if (ev.currency == CurrencyName.Magic)
			{
				SetMagicQuantityText(ev.quantity);
			}
		}

		protected void AtCurrencyAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
		{
			if (this.onMagicQuantityAnimationFinished != null)
			{
				this.onMagicQuantityAnimationFinished.Invoke();
			}
		}
        
		/// <summary>
		/// Opening and finishing each modal also fires onMagicQuantityAnimationFinished, so
		/// listeners waiting on an animation end are released.
		/// </summary>
		private void AtShopModalOpened(ShopChannel.ShopModalOpened e)
		{
			LockButton();
			if (this.onMagicQuantityAnimationFinished != null)
			{
				this.onMagicQuantityAnimationFinished.Invoke();
			}
		}

		private void AtShopModalFinished(ShopChannel.ShopModalFinished e)
		{
			UnlockButton();
			if (this.onMagicQuantityAnimationFinished != null)
			{
				this.onMagicQuantityAnimationFinished.Invoke();
			}
		}
		
		/// <summary>
		/// Re-reads the stored amount after a gift claim instead of relying on a quantity update
		/// event.
		/// </summary>
		private void AtGiftClaimed(ShopChannel.GiftModalClaimed e){
			EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency(delegate(int magic, int timestamp)
			{
				SetMagicQuantityText(magic);
			})));
		}

		private void AtConvertDuringRoundOpened(ShopChannel.ConvertDuringRoundOpened e)
		{
			LockButton();
			if (this.onMagicQuantityAnimationFinished != null)
			{
				this.onMagicQuantityAnimationFinished.Invoke();
			}
		}

		private void AtConvertDuringRoundClosed(ShopChannel.ConvertDuringRoundFinished e)
		{
			UnlockButton();
			if (this.onMagicQuantityAnimationFinished != null)
			{
				this.onMagicQuantityAnimationFinished.Invoke();
			}
		}

		/// <summary>
		/// Both the Magic and Shop components are locked with this button as the owner. This needs
		/// myBoard and its managers to be set.
		/// </summary>
		protected void LockButton()
		{
			if (disableVisuallyInShop)
			{
				myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Magic, this);
				myBoard.managers.inputBlocker.LockItem(InputBlocker.BlockedComponent.Shop, this);
			}
			else
			{
				myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Magic, this);
				myBoard.managers.inputBlocker.DisableItem(InputBlocker.BlockedComponent.Shop, this);
			}
		}

		/// <summary>
		/// Releases both components held by this button, whichever of LockItem or DisableItem was
		/// used.
		/// </summary>
		protected void UnlockButton()
		{
			myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Magic, this);
			myBoard.managers.inputBlocker.UnlockItem(InputBlocker.BlockedComponent.Shop, this);
		}

		/// <summary>
		/// magicQuantityText must be assigned, or setting its text throws.
		/// </summary>
		protected void SetMagicQuantityText(int magicValue)
		{
			lastMagicValue = magicValue;
			magicQuantityText.text = lastMagicValue.ToString();
		}

		private void AtBeforeStopGame(GameChannel.BeforeStopGame e){
			RemoveBoardListeners();
		}
    }
}
