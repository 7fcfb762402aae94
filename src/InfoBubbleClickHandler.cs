using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.EventSystems;
using Jalbelio.Events;

/// <summary>
/// Handles the click of the i button used to open/close the info bubble of specific modals.
/// 
/// BuyCoinsModal, NoFuelModal, NoDealsModal all hold such an info tutorial
/// 
/// 
/// </summary>
public class InfoBubbleClickHandler : MonoBehaviour, IPointerClickHandler, IDeselectHandler
{

    private bool bubbleIsOpened = false;
    protected ThrottleCallback eventTrigger;

    /// <summary>
    /// We need to disable this button when we show the tutorial, otherwise on mobiles can be used to close the modal
    /// 
    /// </summary>
    private GameObject closeButton;

    private ShopModel shopModel;

    // Use this for initialization
    void Start()
    {
        // Looks the close button up by name in the whole scene, so it finds the first match, or
        // null, when several modals are open.
        closeButton = GameObject.Find("CloseModalButton");
        eventTrigger = new ThrottleCallback(AtTouch, "InfoBubbleClickHandler");
        eventTrigger.throttleTime = 0.5f;
    }

    private void StartInAnimations()
    {
        // The tween ids are fixed, so every open instance restarts the same shared bubble tweens.
        List<Tween> tweens = DOTween.TweensById("INFO_BUBBLE_IN");
        foreach (Tween tween in tweens)
        {
            tween.Restart();
        }
        bubbleIsOpened = true;
        // The close button is disabled at once on opening, before the tween finishes, so on mobile
        // a tap cannot close the modal under the bubble.
        SetCloseButtonUninteractable();
    }

    private void StartOutAnimations()
    {
        List<Tween> tweens = DOTween.TweensById("INFO_BUBBLE_OUT");

        foreach (Tween tween in tweens)
        {
            tween.Restart();

            // Re-enabled only after the out tween completes; with no tweens under that id, the
            // close button stays disabled.
            tween.OnComplete(SetCloseButtonInteractable);
        }
        bubbleIsOpened = false;
    }

    private void SetCloseButtonInteractable()
    {
        if (closeButton != null)
        {
            // Assumes the found object carries a ModalCloseButton.
            closeButton.GetComponent<ModalCloseButton>().enabled = true;
        }
    }

    private void SetCloseButtonUninteractable()
    {
        if (closeButton != null)
        {
            closeButton.GetComponent<ModalCloseButton>().enabled = false;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
       eventTrigger.Trigger();
    }

    protected void AtTouch() 
    {
        if (bubbleIsOpened)
        {
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(false, true));
            StartOutAnimations();
        }
        else
        {
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(true, true));
            EventBus.Instance.Publish(new ShopChannel.ShopHelpBubbleOpened(this.shopModel));
            StartInAnimations();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (bubbleIsOpened)
        {
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(false, false));
            StartOutAnimations();
        }
    }

    /// <summary>
    /// Must be set before opening, or ShopHelpBubbleOpened carries a null shop.
    /// </summary>
    public void SetParentShop(ShopModel shop)
    {
        this.shopModel = shop;
    }
}
