/*
 * Toggles a currency info bubble in the shop when its icon is clicked, using DOTween tweens looked
 * up by id. Opening first publishes ShopBlockerPressed to close any other bubble. When each in
 * tween completes, this handler subscribes to ShopBlockerPressed and announces the bubble as open.
 * Closing runs the out tweens, whose completion unsubscribes the handler and announces the bubble
 * as closed. Clicks pass through a throttle created in Start with a time of 0.5.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.EventSystems;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Currencies;

/// <summary>
/// Handles the click of the i button 
/// </summary>
public class CurrencyInfoBubbleClickHandler : MonoBehaviour, IPointerClickHandler, IDeselectHandler
{
    // we have one info bubble in shop, but we have 3 buttons that we press to open it
    // hence this property
    public GameObject infoButton;
    public Image infoIcon;
    public Sprite infoSpriteOpened;
    public Sprite infoSpriteClosed;

    public string tweensIdIn;
    public string tweensIdOut;

    public CurrencyName currencyName;

    /// <summary>
    /// Flipped as soon as the tweens restart rather than when they complete, so a second click
    /// during the animation closes the bubble.
    /// </summary>
    private bool bubbleIsOpened = false;
    private ThrottleCallback eventTrigger;

    private ShopModel shopModel;
    private LanmeLia otherModal;

    public void SetComponents(ShopModel shop, bool infoButtonActive = false, LanmeLia otherModal = null)
    {
        this.shopModel = shop;
        this.otherModal = otherModal;
        if(infoButton != null)
        {
            // The info button stays hidden unless the caller passes true.
            infoButton.SetActive(infoButtonActive);
        }
    }

    // Use this for initialization
    void Start()
    {
        eventTrigger = new ThrottleCallback(AtTouch, "InfoBubbleClickHandler");
        eventTrigger.throttleTime = 0.5f;
    }

    private void CloseInfoBubble(ShopChannel.ShopBlockerPressed e)
    {
        StartOutAnimations();
    }

    private void StartInAnimations()
    {
        // With no in id nothing opens: bubbleIsOpened stays false and the icon keeps the closed
        // sprite.
        if(string.IsNullOrEmpty(tweensIdIn))
        {
            return;
        }
        // Published before this handler subscribes, so it closes other open bubbles but not this
        // one.
        EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
        List<Tween> tweens = DOTween.TweensById(tweensIdIn);

        foreach (Tween tween in tweens)
        {
            tween.Restart();

            // The subscription happens on completion, so a blocker press during the in animation
            // does not close this bubble.
            tween.OnComplete(SetCloseButtonUninteractable);
        }
        bubbleIsOpened = true;
        infoIcon.sprite = infoSpriteOpened;
    }

    private void StartOutAnimations()
    {
        if(string.IsNullOrEmpty(tweensIdOut))
        {
            return;
        }
        List<Tween> tweens = DOTween.TweensById(tweensIdOut);

        foreach (Tween tween in tweens)
        {
            tween.Restart();

            tween.OnComplete(SetCloseButtonInteractable);
        }
        bubbleIsOpened = false;
        infoIcon.sprite = infoSpriteClosed;
    }

    private void SetCloseButtonInteractable()
    {
        EventBus.Instance.RemoveListener<ShopChannel.ShopBlockerPressed>(this, CloseInfoBubble);
        EventBus.Instance.Publish(new ShopChannel.BalanceInfoBubbleOpened(false));
    }

    private void SetCloseButtonUninteractable()
    {
        EventBus.Instance.AddListener<ShopChannel.ShopBlockerPressed>(this, CloseInfoBubble);
        EventBus.Instance.Publish(new ShopChannel.BalanceInfoBubbleOpened(true));
    }

    public void OnPointerClick(PointerEventData eventData)
    {
       eventTrigger.Trigger();
    }

    protected void AtTouch()
    {
        if (bubbleIsOpened)
        {
            // The second flag is true for clicks and false on the deselect path below.
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(false, true));
            StartOutAnimations();
        }
        else
        {
            EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked(true, true));
            // Carries the shop model, currency and optional other modal set by SetComponents;
            // these stay null or default until that method is called.
            EventBus.Instance.Publish(new ShopChannel.CurrencyInfoBubbleOpened(this.shopModel, this.currencyName, this.otherModal));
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

    void OnDestroy()
    {
        // Drops the ShopBlockerPressed subscription if the object is destroyed while the bubble is
        // open.
        EventBus.Instance.RemoveAllListeners(this);
    }

   
}
