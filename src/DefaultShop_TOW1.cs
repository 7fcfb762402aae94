/*
 * Default shop variant that counts successful and not-valid purchases as bought, and closes itself
 * after the magic animation when a purchase left no balance and closeAtPurchase is set.
 */
using UnityEngine;
using Jalbelio.Events;
using AlraVex;
using DRADAFEN;
using static DRADAFEN.IAPChannel;

public class DefaultShop_TOW1 : DefaultShop
{
    protected override void AtPurchaseEnd(DRADAFEN.IAPChannel.PurchaseEnd e)
    {
        // A null event or any other result lets the user close the modal by hand.
        if (e != null && (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid))
        {
            purchased = true;
        }
        else
        {
            purchased = false;
            canClose = true;
            myModalView.ShowCloseButton();
        }
    }

    protected override void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic> ev)
    {
        if(purchased && !hasBalance && closeAtPurchase)
        {
           FinishModal(true);
        }
    }
}
