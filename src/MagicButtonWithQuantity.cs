/*
 * Shows the magic currency count on the base button. The label is filled by GetAvailableCurrency
 * callbacks at Init, at listener registration and after a gift claim. It is then kept current by
 * quantity changes, forced values and visual updates. A positive balance makes the button
 * pressable again, and shop-sourced increases fire onMagicQuantityUpdated. Shop modals opening or
 * closing and the currency animation finishing fire onMagicQuantityAnimationFinished. Stopping the
 * game disables the button and removes all listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Navigation;

public class MagicButtonWithQuantity : MagicButtonBase {
    public Text magicQuantityText;
    public UnityEvent onMagicQuantityUpdated; // when magic number is increased
    public UnityEvent onMagicQuantityAnimationFinished; // for example when the animation that flies the magic button into <50> modal is finished, or the modal has been closed

    protected MagicMHModule module;
    /// <summary>
    /// Mirrors the last number written to magicQuantityText.
    /// </summary>
    private int lastMagicValue = 0;
    
    // do not use it!!!
    // it was used for maginc button split tests (hide value when 0 etc.)
    [Obsolete("Do not use this key! It was used for magic button split tests (hide value when 0 etc.)", true)]
    private const string splitTestMagicV2Key = "first_time_0_storage_key";

    protected override void Init() {
        base.Init();

        module = LanmeLia.GetMHModule<MagicMHModule>();

        // With addListenersAtStart true, base.Init has already called the AddListeners override,
        // so the amount is requested twice.
        EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
        {
            SetMagicQuantityText(magic);
        })));
    }

    protected override void AddListeners()
    {
        base.AddListeners();
        EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
        {
            SetMagicQuantityText(magic);
        })));

        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);
        EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicQuantityUpdate);
        EventBus.Instance.AddListener<CurrenciesChannel.SetAvailableCurrencyByName>(this, AtMagicForcedToValue);
        EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtCurrencyAnimationFinished);
        EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopModalOpened);
        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopModalFinished);
        EventBus.Instance.AddListener<ShopChannel.GiftModalClaimed>(this, AtGiftClaimed);
        EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic>>(this, AtMagicVisualQuantityUpdate);
    }    

    protected virtual void AtMagicQuantityUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> ev)
    {
        // Text and pressability are handled separately. A non-visual update still re-enables the
        // button when the new value is above zero, and a value of zero leaves canPressButton
        // unchanged.
        if (ev.ShouldUpdateVisually())
        {
            SetMagicQuantityText(ev.newValue);
        }
        if (ev.newValue > 0)
        {
            canPressButton = true;
        }
        // Fires only for shop increases: 3 to 5 from the Shop invokes it, while 5 to 4 in game
        // does not.
        if (ev.GetDifference() > 0 && ev.source == CurrencyUpdateSource.Shop)
        {
            if (onMagicQuantityUpdated != null)
            {
                onMagicQuantityUpdated.Invoke();
            }
        }
    }

    protected void AtMagicForcedToValue(CurrenciesChannel.SetAvailableCurrencyByName ev)
    {
        // The event carries any currency name, so all but Magic are ignored.
        if (ev.currency == CurrencyName.Magic)
        {
            SetMagicQuantityText(ev.quantity);
        }
    }

    protected void AtMagicVisualQuantityUpdate(CurrenciesChannel.CurrencyQuantityVisualUpdate<Currency.Magic> updateEv)
    {
        SetMagicQuantityText(updateEv.newValue);
    }

    protected void AtCurrencyAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
    {
        if (onMagicQuantityAnimationFinished != null)
        {
            onMagicQuantityAnimationFinished.Invoke();
        }
    }

    protected override void AtMagicStateEvent(BoardChannel.MagicStateEvent stateEvent)
    {
        if (stateEvent.state == MagicPowerUp.MagicState.Disabled)
        {
            // Unlike the base handler, this sets myButton.interactable directly, whatever
            // shouldSetButtonInteractable holds.
            myButton.interactable = false;
            canPressButton = false;
        }
        else
        {
            myButton.interactable = true;
            canPressButton = true;
        }
    }

    protected virtual void AtBeforeStopGame(GameChannel.BeforeStopGame e)
    {
        // game stopped, user can't use magic
        myButton.interactable = false;
        canPressButton = false;
        // RemoveListeners also clears boardViewModel. Before the button works in another game it
        // needs a new AttachToBoardBus call and re-registered global listeners.
        RemoveListeners();
    }

    private void AtShopModalOpened(ShopChannel.ShopModalOpened e)
    {
        if (this.onMagicQuantityAnimationFinished != null)
        {
            this.onMagicQuantityAnimationFinished.Invoke();
        }
    }

    private void AtShopModalFinished(ShopChannel.ShopModalFinished e)
    {
        if (this.onMagicQuantityAnimationFinished != null)
        {
            this.onMagicQuantityAnimationFinished.Invoke();
        }
    }

    protected void SetMagicQuantityText(int magicValue)
    {
        lastMagicValue = magicValue;
        // Expects magicQuantityText to be assigned. The value is shown as a plain integer,
        // including zero.
        magicQuantityText.text = lastMagicValue.ToString();
    }

    private void AtGiftClaimed(ShopChannel.GiftModalClaimed e) {
        EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
        {
            SetMagicQuantityText(magic);
        })));
    }
}
