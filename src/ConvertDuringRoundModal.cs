/*
 * Modal that hosts the currency conversion shop during a round, driven by the modal system's
 * lifecycle callbacks. Attach shows the close button and sets the title. Once the in-animation
 * finishes, it subscribes to the finishing events and runs ShowModal. ShowModal requests a
 * UserManager to build the ShopModel, waits one frame, and publishes slot requests for the balance
 * holder and the conversion slider. A close click, a StopGame event or either currency animation
 * finishing all lead to FinishModal, which unsubscribes and announces the result.
 */
using System;
using System.Collections;
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Currencies;
using UnityEngine;
using UnityEngine.UI;

public class ConvertDuringRoundModal : LanmeLia, Jalbelio.Modals.IModalEventListener
{
    /// <summary>
    /// Resolved with Language.Get in AtModalAttach. The title is left unchanged when
    /// TitleRibbon/RibbonText is absent.
    /// </summary>
    public string titlei18nKey = "GET_MAGIC";

    [HideInInspector]
    private Jalbelio.Modals.ModalViewModel myModalView;
    public bool hasPiggyBank;
    public GameObject balanceBlocker;

    private ShopModel shopModel;

    void Start()
    {
        base.Start();
    }

    private void InitShopModel()
    {
        AlraVex.UserManager userManager = null;
        // shopModel is built only inside this callback, so it stays null until a UserManager
        // instance is delivered. A later delivery rebuilds it, because the listener stays
        // registered until FinishModal.
        Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (ev) =>
       {
           userManager = ev.instance;
           if (userManager != null)
           {
               shopModel = new ShopModel(ShopType.convertDuringRound, OfferType.none, userManager.UserPayingStatus);
           }
       });
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        this.myModalView = e.modalViewModel;
        this.myModalView.ShowCloseButton();

        Transform title = this.transform.Find("TitleRibbon/RibbonText");

        if (title != null)
        {
            title.GetComponent<Text>().text = Language.Get(this.titlei18nKey);
        }
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        EventBus.Instance.Publish<ShopChannel.ConvertDuringRoundOpened>(new ShopChannel.ConvertDuringRoundOpened(this.shopModel, this.transform.parent));
    }

    IEnumerator ShowModal()
    {
        // Create model
        InitShopModel();

        yield return null;

        // Attach balance holder prefab
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", new SlotChannel.CustomModalSetup((go) =>
      {
          // Hide the bubble, which comes with the Balance holder prefab, because we don't need it in this scene
          Transform bubble = go.transform.Find("ConversionText");

          // The bubble is optional; only a missing BalanceHolder component is treated as an error.
          if (bubble != null)
          {
              bubble.gameObject.SetActive(false);
          }

          BalanceHolder balanceHolder = go.GetComponent<BalanceHolder>();

          if (balanceHolder != null)
          {
              balanceHolder.AddComponentsInHolders(this.gameObject, null, true, this);
          }
          else
          {
              throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
          }

      }), this.gameObject, false));

        // Attach conversion slider prefab
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "ConversionSlider", "slot_convert_slider", null, this.gameObject, false));

        // The blocker follows the balance info bubble: active while the bubble is open, inactive
        // once it closes.
        EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);

        myModalView.ShowCloseButton();
    }

    private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
    {
        if(this.balanceBlocker != null)
        {
            this.balanceBlocker.SetActive(e.bubbleOpened);
        }
    }

    public void OnBlockerClick()
    {
        EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
    }

    public void AtTheGameHasStopped(GameChannel.StopGame e)
    {
        this.FinishModal();
    }

    /// <summary>
    /// Overlay clicks are ignored, so tapping outside the modal does not close it.
    /// </summary>
    public void AtModalClickOverlay(Jalbelio.Events.ModalChannel.AtModalClickOverlay e)
    {
    }

    public void AtModalClickClose(Jalbelio.Events.ModalChannel.AtModalTouchClose e)
    {
        this.FinishModal();
    }

    public void AtModalHide(Jalbelio.Events.ModalChannel.AtModalHide e)
    {
        this.myModalView.HideCloseButton();
    }

    public void AtModalDetach(Jalbelio.Events.ModalChannel.AtModalDetach e)
    {
    }

    public void AtModalEnter(Jalbelio.Events.ModalChannel.AtModalEnter e)
    {
    }

    public void AtModalExit(Jalbelio.Events.ModalChannel.AtModalExit e)
    {
        this.myModalView.HideCloseButton();
    }

    public void AtModalInAnimationFinished(Jalbelio.Events.ModalChannel.AtModalInAnimationFinished e)
    {
        // Subscribed only after the in-animation, so currency animations or game stops that happen
        // earlier do not finish the modal.
        EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic>>(this, AtMagicAnimationFinished);
        EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Diamonds>>(this, AtDiamondsAnimationFinished);
        EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtTheGameHasStopped);

        StartCoroutine(this.ShowModal());
    }

    public void AtModalOutAnimationFinished(Jalbelio.Events.ModalChannel.AtModalOutAnimationFinished e)
    {
    }

    /// <summary>
    /// Closes only the view. Unlike FinishModal, it keeps the listeners and publishes no
    /// ConvertDuringRoundFinished.
    /// </summary>
    public void Finish()
    {
        myModalView.Finish();
    }

    void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic> e)
    {
        FinishModal();
    }

    void AtDiamondsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Diamonds> e)
    {
        FinishModal();
    }

    protected void FinishModal()
    {
        // Listeners are removed first, so a second finishing event (for example the other
        // currency's animation) cannot run this again.
        EventBus.Instance.RemoveAllListeners(this);

        // Each step has its own try/catch, so the finished event is still published when closing
        // the view throws.
        try
        {
            myModalView.Finish();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        try
        {
            EventBus.Instance.Publish(new ShopChannel.ConvertDuringRoundFinished(this.shopModel, false));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
