/*
 * Base magic button. Clicks pass through a throttle to AtTouch, which publishes a MagicActionEvent
 * on the board's bus and then clears canPressButton until a state or shop event sets it again.
 * Global listeners for shop modals and shop currency use are added from Init when
 * addListenersAtStart is true. Board listeners are added only after AttachToBoardBus supplies the
 * view model. RemoveListeners drops both sets and detaches the board.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using AlraVex;

public class MagicButtonBase : LanmeLia, IPointerClickHandler
{
    protected SolitaireBoardKlondikeVM boardViewModel;
    public Button myButton;
    public bool addListenersAtStart = true;
    public bool shouldSetButtonInteractable;
    private bool _canPressButton;
    private ThrottleCallback clickTrigger;
    /// <summary>
    /// Setting the value also copies it to myButton.interactable, but only when
    /// shouldSetButtonInteractable is on and the button exists and is active.
    /// </summary>
    public bool canPressButton {
        get {
            return _canPressButton;
        }
        set {
            if(shouldSetButtonInteractable && myButton != null && myButton.IsActive()) {
                Debug.LogError("myButton.interactable: " + value);
                myButton.interactable = value;
            }
            _canPressButton = value;
        }
    }

    void Start()
    {
        base.Start();
        Init();
    }

    protected virtual float GetClickThrottleTime() {
        return 1;
    }

    protected virtual void Init()
    {
        // The throttle time comes from GetClickThrottleTime, 1 by default, so subclasses change it
        // by overriding.
        clickTrigger = new ThrottleCallback(() => {
            AtTouch();       
        }, "MagicButtonClickThrottle");
        clickTrigger.throttleTime = GetClickThrottleTime();

        if (myButton == null)
        {
            // Falls back to a Button on the same GameObject when none is assigned.
            myButton = GetComponent<Button>();
        }
        if (addListenersAtStart)
        {
            AddListeners();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        clickTrigger.Trigger();
    }

    protected virtual void AtTouch()
    {
        // Each guard returns early, checked in order: missing board or model, then powerupBlockers
        // above zero, then autoWinRunning.
        if (boardViewModel == null || boardViewModel.getModel() == null)
        {
            Logger.Warn("Game is not running but Magic is pressed.");
            return;
        }
        if (boardViewModel.getModel().powerupBlockers > 0)
        {
            Logger.Info("Ignored magic touch because powerupBlockers");
            return;
        }
        if (boardViewModel.getModel().autoWinRunning)
        {
            Logger.Info("Ignored magic touch because auto win is running");
            return;
        }
        if (canPressButton)
        {
            try {
                boardViewModel.getModel().myBus.Publish<BoardChannel.MagicActionEvent>(
                        new BoardChannel.MagicActionEvent());
                // Cleared only after Publish returns normally; if publishing throws, the exception
                // is logged and the button stays pressable.
                canPressButton = false;
            } catch(Exception e) {
                Debug.LogException(e);
            }
        }
    }

    public virtual void AttachToBoardBus(SolitaireBoardKlondikeVM myBoardView)
    {
        boardViewModel = myBoardView;
        AddBoardListeners();
    }

    protected virtual void AddListeners()
    {
        EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, (ShopChannel.ShopModalOpened ev) => {
            UpdateCanPress(false);
        });
        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, (ShopChannel.ShopModalFinished ev) => {
            UpdateCanPress(true);
        });
        EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundOpened>(this, (ShopChannel.ConvertDuringRoundOpened ev) => {
            UpdateCanPress(false);
        });
        EventBus.Instance.AddListener<ShopChannel.ConvertDuringRoundFinished>(this, (ShopChannel.ConvertDuringRoundFinished ev) => {
            UpdateCanPress(true);
        });
        // A shop purchase using magic goes through the same AtTouch guards as a click, but it does
        // not pass through the click throttle.
        EventBus.Instance.AddListener<ShopChannel.UseCurrencyInShop<Currency.Magic>>(this, (ShopChannel.UseCurrencyInShop<Currency.Magic> e) =>
        {
            AtTouch();
        });
    }

    protected virtual void AddBoardListeners()
    {
        // Needs boardViewModel and its model to be set; AttachToBoardBus assigns them before
        // calling this.
        boardViewModel.getModel().myBus.AddListener<BoardChannel.MagicStateEvent>(this, AtMagicStateEvent);
        boardViewModel.getModel().myBus.AddListener<BoardChannel.WhichCardWillMoveWithMagic>(this, AtWhichCardWillMoveWithMagic);
    }

    protected virtual void AtMagicStateEvent(BoardChannel.MagicStateEvent ev)
    {
        if(ev.state == MagicPowerUp.MagicState.Enabled)
        {
            canPressButton = true;
        }
        else
        {
            canPressButton = false;
        }
    }

    protected virtual void AtWhichCardWillMoveWithMagic(BoardChannel.WhichCardWillMoveWithMagic e)
    {
        boardViewModel.getModel().myBus.Publish<BoardChannel.MoveCardWithMagic>(new BoardChannel.MoveCardWithMagic(e.cardToMoveWithMagic, e.fromPile, e.cardsuit, e.source, null));
    }

    protected virtual void UpdateCanPress(bool canPress)
    {
        canPressButton = canPress;
    }

    /// <summary>
    /// boardViewModel is nulled at the end, so AtTouch ignores touches until the button is attached
    /// to a board again.
    /// </summary>
    protected void RemoveListeners() {
        EventBus.Instance.RemoveAllListeners(this);

        canPressButton = false;

        if (boardViewModel != null)
        {
            boardViewModel.getModel().myBus.RemoveAllListeners(this);
            boardViewModel = null;
        }
    }

    public void ResetGlobalListeners()
    {
        // Removing first stops repeated calls from registering the global handlers twice.
        EventBus.Instance.RemoveAllListeners(this);
        AddListeners();
    }
}
